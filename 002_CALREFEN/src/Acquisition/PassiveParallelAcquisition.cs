/*
 * Runs several measurement units in stream mode and merges their scans into one DataAcquired event
 * per cycle. StartAcquisition subscribes to each unit and starts it. UnitOnDataRead gives every
 * scan a cycle id and queues it per unit, then calls FinishCycle when all units' oldest scans
 * share a cycle or when one unit has queued more than MaxInFrontCount scans. A unit that reports
 * an error is stopped and dropped while the others go on. _startStopLock guards the unit list and
 * _bufferLock guards the queues; StopAcquisition clears the list first, so late scans and errors
 * are discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Acquisition
{
    public class PassiveParallelAcquisition : IParallelAquisition
    {
        /// <summary>
        /// With triggerSlaveUnits set and at least one hardware-triggered unit, software-triggered
        /// units get a message the first time each cycle id arrives. useDeviceCycleCounter takes
        /// hardware units' ids from the scan data instead of counting. While CanUseAcquireData
        /// returns false, incoming scans are dropped.
        /// </summary>
        public PassiveParallelAcquisition(bool triggerSlaveUnits = false, bool useDeviceCycleCounter = true, Func<bool> CanUseAcquireData = null)
        {
            _triggerSlaveUnits = triggerSlaveUnits;
            _useDeviceCycleCounter = useDeviceCycleCounter;
            _canUseAcquireData = CanUseAcquireData;
        }

        /// <summary>
        /// Per-unit count of scans received, starting at 1; it gives the cycle id to units that
        /// don't use the device counter.
        /// </summary>
        private Dictionary<IMeasurementUnit, int> _cycleId = new Dictionary<IMeasurementUnit, int>();
        private List<MeasurementUnitData> _measuringUnits;
        private readonly bool _triggerSlaveUnits;
        private readonly bool _useDeviceCycleCounter;
        /// <summary>
        /// Cycle ids for which the software-triggered units were already sent a trigger; the list
        /// is also the lock for the cycle-id step.
        /// </summary>
        private List<int> _cylcleIdsTriggeredForSlaveDevices = new List<int>();
        private readonly Func<bool> _canUseAcquireData;
        private readonly object _startStopLock = new object();
        private readonly object _bufferLock = new object();
        /// <summary>
        /// How many scans one unit may queue before the oldest waiting cycle is emitted without the
        /// lagging units; it also sizes each queue at start.
        /// </summary>
        public int MaxInFrontCount { get; set; } = 10;
        private bool _hwTriggerMode;

        public event DataAcquired DataAcquired;
        public event ParallelAcquisitionError AcquisitionError;

        public void StartAcquisition(TimeSpan initialDelay, TimeSpan interval, params IMeasurementUnit[] measurementUnits)
        {
            lock (_startStopLock)
            {
                _measuringUnits = new List<MeasurementUnitData>();
                _hwTriggerMode = measurementUnits.Any(mu => mu.TriggerMode == TriggerMode.Hardware);
                _cycleId = new Dictionary<IMeasurementUnit, int>();
                _cylcleIdsTriggeredForSlaveDevices = new List<int>();

                foreach (IMeasurementUnit measurementUnit in measurementUnits)
                {
                    measurementUnit.DataReadEvent += UnitOnDataRead;
                    measurementUnit.ErrorEvent += UnitOnErrorEvent;
                    try
                    {
                        // A unit passed twice makes this Add throw, so the catch undoes the whole
                        // start.
                        _cycleId.Add(measurementUnit, 1);
                        measurementUnit.StartReading(ReadMode.Stream);
                        _measuringUnits.Add(new MeasurementUnitData { Unit = measurementUnit, ScanBuffer = new Queue<ChannelScan>(MaxInFrontCount + 1), ExpectedCycleId = 1 });
                    }
                    catch
                    {
                        // The failing unit is not yet in _measuringUnits, so its handlers are
                        // removed here. StopAcquisition then stops the units started before it,
                        // re-entering the lock this thread already holds.
                        measurementUnit.DataReadEvent -= UnitOnDataRead;
                        measurementUnit.ErrorEvent -= UnitOnErrorEvent;
                        StopAcquisition();
                        throw;
                    }
                }
            }
        }

        private void UnitOnDataRead(IComposable sender, ChannelScan data)
        {
            IMeasurementUnit unit = (IMeasurementUnit)sender;

            // We have to save the MeasurementUnitData object.
            MeasurementUnitData unitData;
            List<MeasurementUnitData> allUnitData;
            lock (_startStopLock)
            {
                // The MeasurementUnitData objects in this copy are shared, so queue changes made
                // through it are seen by every handler.
                allUnitData = _measuringUnits?.ToList();
                unitData = allUnitData?.FirstOrDefault(x => x.Unit == unit);
            }

            if (unitData == null) return;

            if ((_canUseAcquireData != null) && (!_canUseAcquireData()))
            {
                return;
            }

            int cycleId;
            lock (_cylcleIdsTriggeredForSlaveDevices)
            {
                // Example: a hardware unit whose scan carries CycleId 7 gets 7, and without
                // SpectralChannelData or extended info it falls back to the expected id. Other
                // units get 1, 2, 3 from the counter.
                cycleId = unit.TriggerMode == TriggerMode.Hardware && _useDeviceCycleCounter
                    ? data.OfType<SpectralChannelData>().FirstOrDefault()?.Data?.ExtendedInfo?.CycleId ?? unitData.ExpectedCycleId
                    : _cycleId[unit]++;

                // ExpectedCycleId is the last id plus one, so after 5 a repeated 5 or an older 3
                // is dropped, while a jump to 8 is accepted and 6 and 7 never come.
                if (cycleId < unitData.ExpectedCycleId)
                {
                    // duplicate data, currently happens for AryMods ... just drop it
                    return;
                }

                //Looking for a measurement unit with software trigger mode, confirm received hardware trigger and trigger next mu in list
                if (_triggerSlaveUnits && _hwTriggerMode && !_cylcleIdsTriggeredForSlaveDevices.Contains(cycleId))
                {
                    // Only the first scan of each cycle id, from whichever unit, sends the
                    // triggers; the cast throws if a software-triggered unit does not implement
                    // ISubscriptionComponent.
                    _cylcleIdsTriggeredForSlaveDevices.Add(cycleId);
                    IEnumerable<MeasurementUnitData> slaveUnits = allUnitData.Where(md => md.Unit.TriggerMode == TriggerMode.Software);
                    foreach (MeasurementUnitData slaveUnit in slaveUnits)
                    {
                        ((ISubscriptionComponent)slaveUnit.Unit).OnMessage(new SubscriptionMessage
                        {
                            Data = new PositionalChannelData(slaveUnit.Unit.UniqueID, slaveUnit.Unit.Name, null)
                        });
                    }
                }
            }

            lock (_bufferLock)
            {
                unitData.ScanBuffer.Enqueue(data);
                unitData.ScanCycleIds.Enqueue(cycleId);
                // The head id is set only when the queue was empty, so it stays the id of the
                // oldest queued scan.
                if (unitData.ScanBuffer.Count == 1)
                {
                    unitData.FirstBufferedScanCycleId = cycleId;
                }
                unitData.ExpectedCycleId = cycleId + 1;

                // True only when every unit's oldest scan has the same cycle id; any unit with an
                // empty queue holds -1 and blocks this.
                bool finishCycle = allUnitData.All(x => x.FirstBufferedScanCycleId == unitData.FirstBufferedScanCycleId);
                if (finishCycle)
                {
                    FinishCycle(allUnitData, unitData.FirstBufferedScanCycleId);
                    return;
                }

                // Example with units A and B, MaxInFrontCount 10 and B silent: A's eleventh scan
                // makes the count 11, the smallest head id is A's 1, and that scan is emitted
                // alone. Taking the smallest id emits lagging units' older cycles first.
                while (unitData.ScanBuffer.Count > MaxInFrontCount)
                {
                    int minCycleId = allUnitData.Where(x => x.FirstBufferedScanCycleId != -1).Min(x => x.FirstBufferedScanCycleId);
                    FinishCycle(allUnitData, minCycleId);
                }
            }
        }

        private void FinishCycle(List<MeasurementUnitData> measuringUnits, int cycleId)
        {
            List<ChannelScan> scans = new List<ChannelScan>(measuringUnits.Count);
            // Each unit whose oldest scan has this id gives exactly one scan, in list order; the
            // other units are left out of the event.
            foreach (MeasurementUnitData unitData in measuringUnits.Where(x => x.FirstBufferedScanCycleId == cycleId))
            {
                scans.Add(unitData.ScanBuffer.Dequeue());
                unitData.ScanCycleIds.Dequeue();
                // The next head's id is the cycle id assigned when that scan was buffered; -1 when
                // no scans are queued.
                unitData.FirstBufferedScanCycleId = unitData.ScanCycleIds.Count > 0 ? unitData.ScanCycleIds.Peek() : -1;
            }

            // Subscribers run while both locks are held, so a slow handler holds up scans from
            // every unit.
            lock (_startStopLock)
            {
                if (_measuringUnits == null) return;
                DataAcquired?.Invoke(this, new DataAcquiredArgs(scans.ToArray()));
            }
        }

        private void UnitOnErrorEvent(IComposable sender, DataServiceException error)
        {
            IMeasurementUnit unit = (IMeasurementUnit)sender;
            List<MeasurementUnitData> allUnitData;
            lock (_startStopLock)
            {
                allUnitData = _measuringUnits?.ToList();
            }
            MeasurementUnitData unitData = allUnitData?.FirstOrDefault(x => x.Unit == unit);
            if (unitData == null) return;

            // Removing the unit lets later cycles complete from the others; its queued scans go
            // with it.
            SafeStopReading(unitData);

            lock (_startStopLock)
            {
                if (_measuringUnits == null) return;
                AcquisitionError?.Invoke(this, new ParallelAcquisitionErrorArgs(new Dictionary<IMeasurementUnit, Exception>{{ unit, error }}));
            }
        }

        public void StopAcquisition()
        {
            List<MeasurementUnitData> measuringUnits;
            lock (_startStopLock)
            {
                // Clearing the list first makes late scans and errors return early and keeps
                // FinishCycle from raising events; a second call does nothing.
                if (_measuringUnits == null) return;
                measuringUnits = _measuringUnits;
                _measuringUnits = null;
            }

            measuringUnits.ToList().ForEach(SafeStopReadingUnchecked);
        }

        private void SafeStopReading(MeasurementUnitData unitData)
        {
            lock (_startStopLock)
            {
                // The membership check makes sure a unit already removed by an error or a stop is
                // stopped only once.
                if (_measuringUnits == null || !_measuringUnits.Contains(unitData)) return;
                _measuringUnits.Remove(unitData);
            }

            SafeStopReadingUnchecked(unitData);
        }

        private void SafeStopReadingUnchecked(MeasurementUnitData unitData)
        {
            // Handlers are removed before StopReading so no more scans arrive; any exception from
            // stopping is ignored.
            unitData.Unit.DataReadEvent -= UnitOnDataRead;
            unitData.Unit.ErrorEvent -= UnitOnErrorEvent;
            try
            {
                unitData.Unit.StopReading();
            }
            catch { }
        }

        /// <summary>
        /// ScanBuffer and ScanCycleIds are parallel queues, holding one id per queued scan.
        /// </summary>
        private class MeasurementUnitData
        {
            public IMeasurementUnit Unit { get; set; }
            public Queue<ChannelScan> ScanBuffer { get; set; }
            public Queue<int> ScanCycleIds { get; } = new Queue<int>();
            public int ExpectedCycleId { get; set; }
            /// <summary>
            /// -1 means the buffer is empty.
            /// </summary>
            public int FirstBufferedScanCycleId { get; set; } = -1;
        }
    }
}
