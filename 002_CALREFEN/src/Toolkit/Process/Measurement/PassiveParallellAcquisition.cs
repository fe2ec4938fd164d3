/*
 * Collects streamed scans from several measurement units and groups them by cycle id into sets
 * published through DataAcquired. Each unit's scans queue up separately, and a cycle is published
 * once every tracked unit has that cycle at the front of its queue, or sooner when one unit runs
 * too far ahead. A unit that reports an error is dropped. _startStopLock guards the unit list,
 * where null marks a stopped acquisition, and _bufferLock guards the queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Toolkit.Process.Measurement
{
    public class PassiveParallellAcquisition : IParallellAquisition
    {
        /// <summary>
        /// How many scans one unit may queue before the oldest buffered cycle is published without
        /// the others.
        /// </summary>
        public int MaxInFrontCount { get; set; } = 10;
        public event DataAcquired DataAcquired;
        public event ParallellAcquisitionError AcquisitionError;

        private List<MeasurementUnitData> _measuringUnits;
        private readonly object _startStopLock = new object();
        private readonly object _bufferLock = new object();

        public void StartAcquisition(IList<IMeasurementUnit> measurementUnits, TimeSpan initialDelay, TimeSpan interval)
        {
            lock (_startStopLock)
            {
                _measuringUnits = new List<MeasurementUnitData>();

                foreach (var unit in measurementUnits)
                {
                    unit.DataReadEvent += UnitOnDataRead;
                    unit.ErrorEvent += UnitOnErrorEvent;

                    // If a unit fails to start, its handlers are removed, the units already
                    // started are stopped and the exception propagates.
                    try
                    {
                        unit.StartReading(ReadMode.Stream);
                        _measuringUnits.Add(new MeasurementUnitData
                        {
                            Unit = unit,
                            ScanBuffer = new Queue<ChannelScan>(MaxInFrontCount + 1),
                            ExpectedCycleId = 1,
                        });
                    }
                    catch
                    {
                        unit.DataReadEvent -= UnitOnDataRead;
                        unit.ErrorEvent -= UnitOnErrorEvent;
                        StopAcquisition();
                        throw;
                    }
                }
            }
        }

        private void UnitOnDataRead(IComposable sender, ChannelScan data)
        {
            var unit = (IMeasurementUnit) sender;

            MeasurementUnitData unitData;
            List<MeasurementUnitData> measuringUnits;

            lock (_startStopLock)
            {
                // A copy of the list is used so later removals do not change it mid-callback; the
                // element objects are shared.
                measuringUnits = _measuringUnits?.ToList();
                unitData = measuringUnits?.FirstOrDefault(x => x.Unit == unit);
            }

            if (unitData == null)
            {
                return;
            }

            // A scan without a cycle id takes the expected one; ids below it are dropped, so an
            // older or repeated cycle never re-enters the queue.
            var cycleId = data.OfType<SpectralChannelData>().FirstOrDefault()?.Data?.ExtendedInfo?.CycleId ?? unitData.ExpectedCycleId;
            if (cycleId < unitData.ExpectedCycleId)
            {
                return; // Ignore cycles with the wrong Id
            }

            lock (_bufferLock)
            {
                unitData.ScanBuffer.Enqueue(data);
                unitData.ScanCycleIds.Enqueue(cycleId);

                if (unitData.ScanBuffer.Count == 1)
                {
                    unitData.FirstBufferedScanCycleId = cycleId;
                }

                unitData.ExpectedCycleId = cycleId + 1;

                // check, if ALL units have buffered at least one scan with the same id - if so, try to submit
                if (measuringUnits.All(x => x.FirstBufferedScanCycleId == unitData.FirstBufferedScanCycleId))
                {
                    FinishCycle(measuringUnits, unitData.FirstBufferedScanCycleId);
                    return;
                }

                // A unit with an empty queue reports -1, so the check above fails until every unit
                // has data. Example with MaxInFrontCount 10: unit A has queued cycles 1 to 11
                // while B has none; the count 11 exceeds 10, the smallest front id is 1, and
                // FinishCycle(1) publishes A's scan alone, leaving 10 queued.
                while (unitData.ScanBuffer.Count > MaxInFrontCount)
                {
                    var minCycleId = measuringUnits.Where(x => x.FirstBufferedScanCycleId != -1).Min(x => x.FirstBufferedScanCycleId);
                    FinishCycle(measuringUnits, minCycleId);
                }
            }
        }

        private void FinishCycle(List<MeasurementUnitData> measuringUnits, int cycleId)
        {
            // Only units whose front id matches give a scan, so a forced cycle can hold fewer
            // scans than units, in list order.
            var toReturn = new List<ChannelScan>(measuringUnits.Count);

            foreach (var unit in measuringUnits.Where(x => x.FirstBufferedScanCycleId == cycleId))
            {
                toReturn.Add(unit.ScanBuffer.Dequeue());
                unit.ScanCycleIds.Dequeue();
                unit.FirstBufferedScanCycleId = unit.ScanCycleIds.Count > 0 ? unit.ScanCycleIds.Peek() : -1;
            }

            lock (_startStopLock)
            {
                if (_measuringUnits == null) // Measurement was canceled, no more data callbacks to be returned
                {
                    return;
                }

                // Handlers run while _startStopLock and the caller's _bufferLock are held, so a
                // slow handler delays every unit's callbacks.
                DataAcquired?.Invoke(this, new DataAcquiredArgs(toReturn.ToArray()));
            }
        }

        private void UnitOnErrorEvent(IComposable sender, DataServiceException error)
        {
            var unit = (IMeasurementUnit) sender;

            List<MeasurementUnitData> measuringUnits;

            lock (_startStopLock)
            {
                measuringUnits = _measuringUnits?.ToList();
            }

            var faultyUnitData = measuringUnits?.FirstOrDefault(x => x.Unit == unit);

            if (faultyUnitData == null)
            {
                return;
            }

            // Remove faulty unit from controller to avoid receiving callback events for it
            SafeStopReading(faultyUnitData);

            // SafeStopReading has already removed the unit, so later snapshots exclude it and the
            // others can still complete cycles; the error is raised only if acquisition was not
            // stopped meanwhile.
            lock (_startStopLock)
            {
                if (_measuringUnits == null) // Measurement was canceled, no more data callbacks to be returned
                {
                    return;
                }

                AcquisitionError?.Invoke(this, new ParallellAcquisitionErrorArgs(new Dictionary<IMeasurementUnit, Exception>
                {
                    {unit, error}
                }));
            }
        }

        public void StopAcquisition()
        {
            List<MeasurementUnitData> tmp;

            lock (_startStopLock)
            {
                if (_measuringUnits == null)
                {
                    return;
                }

                // Nulling the list under the lock marks the acquisition stopped so nothing more is
                // published; units are stopped outside the lock, and a second call returns at
                // once.
                tmp = _measuringUnits;
                _measuringUnits = null;
            }

            tmp.ToList().ForEach(SafeStopReadingUnchecked);
        }

        private void SafeStopReading(MeasurementUnitData unitData)
        {
            lock (_startStopLock)
            {
                if (_measuringUnits == null || !_measuringUnits.Contains(unitData))
                {
                    return;
                }

                _measuringUnits.Remove(unitData);
            }

            SafeStopReadingUnchecked(unitData);
        }

        private void SafeStopReadingUnchecked(MeasurementUnitData unitData)
        {
            // Handlers are removed before StopReading so no further callbacks arrive; StopReading
            // errors are ignored so stopping other units continues.
            unitData.Unit.DataReadEvent -= UnitOnDataRead;
            unitData.Unit.ErrorEvent -= UnitOnErrorEvent;
            
            try
            {
                unitData.Unit.StopReading();
            }
            catch
            {
                //Ignore
            }
        }

        private class MeasurementUnitData
        {
            public IMeasurementUnit Unit { get; set; }
            public Queue<ChannelScan> ScanBuffer { get; set; }
            /// <summary>
            /// Holds one id per queued scan, parallel to ScanBuffer; FirstBufferedScanCycleId
            /// mirrors its head, or -1 when empty.
            /// </summary>
            public Queue<int> ScanCycleIds { get; } = new Queue<int>();
            public int ExpectedCycleId { get; set; }
            public int FirstBufferedScanCycleId { get; set; } = -1;
        }
    }
}
