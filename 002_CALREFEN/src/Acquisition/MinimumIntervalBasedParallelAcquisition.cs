/*
 * Runs periodic parallel reads of measurement units. A single run thread waits out each cycle and
 * triggers one worker per enabled parent device. It then waits until the workers finish or the
 * interval ends, collects their scans and errors, and raises AcquisitionError and DataAcquired on
 * that thread. Each worker reads its units one after another on its own long-running task, woken
 * by an AutoResetEvent. A worker that is still busy when a cycle ends is marked overdue and is not
 * triggered again until its result has been collected in a later cycle. The worker list is guarded
 * by locking on the list itself, and start and stop are guarded by a separate lock.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;
using CALREFEN.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CALREFEN.Acquisition
{
    public class MinimumIntervalBasedParallelAcquisition : IAdvancedParallelAquisition
    {
        /// <summary>
        /// Used to name the run thread; the default gives "MIBPA Run".
        /// </summary>
        private readonly string _threadsPrefix;
        /// <summary>
        /// Holds one acquisitor per parent device. It is changed from caller threads and read by
        /// the run thread, so every access locks on this list.
        /// </summary>
        private readonly List<MeasurementUnitAcquisitor> _measurementUnitAcquisitors = new List<MeasurementUnitAcquisitor>();

        /// <summary>
        /// Non-null while a run is active: StartAcquisition returns early if it is set, and
        /// StopAcquisition returns early if it is null.
        /// </summary>
        private Thread _runThread;
        private TimeSpan _interval;
        /// <summary>
        /// Deadline measured on _stopwatch for the next trigger. It starts as the initial delay and
        /// is reset to _interval at each trigger.
        /// </summary>
        private TimeSpan _nextWaitTime;
        /// <summary>
        /// Created lazily by Run and restarted at each trigger. Stop and Abort set it to null, so
        /// the next run starts a fresh one.
        /// </summary>
        private Stopwatch _stopwatch;

        private readonly object _startStopLock = new object();

        /// <summary>
        /// Polled by every wait loop in Run. Stop sets it and clears it again after the run thread
        /// has ended.
        /// </summary>
        private bool _stopRequested;

        public int MaxAllowedSubsequentOverdues { get; set; } = 3;

        public event DataAcquired DataAcquired;

        public event ParallelAcquisitionError AcquisitionError;

        public MinimumIntervalBasedParallelAcquisition(string threadsPrefix = "MIBPA")
        {
            this._threadsPrefix = threadsPrefix;
        }

        public void StartAcquisition(IList<IMeasurementUnit> measurementUnits, TimeSpan interval)
        {
            // Starts with no initial delay.
            StartAcquisition(TimeSpan.FromMilliseconds(0.0), interval, measurementUnits.ToArray());
        }

        public void StartAcquisition(TimeSpan initialDelay, TimeSpan interval, params IMeasurementUnit[] measurementUnits)
        {
            // A call made while a run is active is ignored entirely, including its units, because
            // the return comes before AddMeasurementUnits.
            lock (_startStopLock)
            {
                if (_runThread != null) return;

                // Units are registered before the thread starts, so the first cycle already sees
                // them.
                AddMeasurementUnits(measurementUnits);

                // Example: an initialDelay of 2 s with an interval of 500 ms triggers about 2 s
                // after Run starts, then every 500 ms.
                _nextWaitTime = initialDelay;

                _interval = interval;

                _runThread = new Thread(Run)
                {
                    Name = _threadsPrefix + " Run"
                };

                _runThread.Start();
            }
        }

        public void ChangeInterval(TimeSpan interval)
        {
            // The deadline is measured from the last trigger, so the change also applies to the
            // cycle already running. With 300 ms elapsed and a change from 1000 to 500 ms, the
            // next trigger comes at 500 ms.
            this._nextWaitTime = interval;
            this._interval = interval;
        }

        public int PauseAcquisition(params IMeasurementUnit[] measurementUnits)
        {
            // Pausing works per acquisitor, so pausing one unit also pauses the other units of the
            // same device.
            var units = new List<MeasurementUnitAcquisitor>(measurementUnits.Length);

            lock (_measurementUnitAcquisitors)
            {
                foreach (var acquisitor in _measurementUnitAcquisitors.Where(x => measurementUnits.Any(y => x.Units.Contains(y))))
                {
                    acquisitor.IsActive = false;
                    units.Add(acquisitor);
                }
            }

            if (!units.Any())
            {
                return 0;
            }

            // Timeout is three times the longest summed measurement duration, but at least 10 s.
            // Example: units summing 5000 ms give 15000 ms, and units summing 2000 ms give 10000
            // ms.
            var maxWaitTime = System.Math.Max(
                10000.0,
                units.Max(x => x.Units.Sum(y => y.MeasurementDurationMs)) * 3.0);

            var stopwatch = Stopwatch.StartNew();

            do
            {
                // Returns 0 as soon as no paused worker is mid-read, which includes the case where
                // none was triggered at all.
                if (units.All(x => !x.IsTriggered))
                {
                    return 0;
                }

                Thread.Sleep(10);
            }
            while (stopwatch.Elapsed.TotalMilliseconds < maxWaitTime);

            // The timeout was reached while a read was still running, so the pause is undone and a
            // nonzero value is returned.
            ResumeAcquisition(measurementUnits);

            return (int)maxWaitTime;
        }

        public void ResumeAcquisition(params IMeasurementUnit[] measurementUnits)
        {
            lock (_measurementUnitAcquisitors)
            {
                // Like pausing, this reactivates whole acquisitors that contain any of the given
                // units.
                foreach (var acquisitor in _measurementUnitAcquisitors.Where(x => measurementUnits.Any(y => x.Units.Contains(y))))
                {
                    acquisitor.IsActive = true;
                }
            }
        }

        public void StopAcquisition()
        {
            lock (_startStopLock)
            {
                if (_runThread == null) return;

                _stopRequested = true;
                // Stop sets each worker's event, so idle workers leave WaitOne and end their
                // tasks.
                _measurementUnitAcquisitors.ForEach(x => x.Stop());

                // Stop can be called from an event handler running on the run thread, and joining
                // that thread from itself would never return.
                if (Thread.CurrentThread != _runThread)
                {
                    _runThread.Join();
                }

                _stopRequested = false;
                _runThread = null;
                _stopwatch = null;

                // All acquisitors are dropped, so a later start must pass its units again.
                foreach (var measurementUnitAcquisitor in _measurementUnitAcquisitors.ToList())
                {
                    RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                }
            }
        }

        public void AbortAcquisition()
        {
            lock (_startStopLock)
            {
                // Interrupt only takes effect once the run thread blocks in Sleep. Run then
                // catches ThreadInterruptedException and leaves its loop. This method does not
                // wait for that to happen.
                _runThread?.Interrupt();
                _runThread = null;
                _stopwatch = null;

                //Since we killed the measurement thread via Thread.Interrupt() we must check if for all measurement unit acquisitors an acquisition is running.
                //  If so we need to kill it immediatly.
                foreach (var measurementUnitAcquisitor in _measurementUnitAcquisitors.ToList())
                {
                    RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                }
            }
        }

        public void AddMeasurementUnits(IList<IMeasurementUnit> measurementUnits)
        {
            if (!measurementUnits.Any())
            {
                return;
            }

            lock (_measurementUnitAcquisitors)
            {
                Logger.Trace("MIBPA", "Adding unit(s): " + string.Join(", ", measurementUnits.Select(mu => mu.Name)) + "...");

                // Units are grouped by their first enabled parent device. If a unit has none, an
                // InvalidOperationException is thrown, and groups already handled stay added.
                foreach (var units in measurementUnits.GroupBy(GetParentDevice))
                {
                    if (units.Key == null)
                    {
                        throw new InvalidOperationException("Measurement unit without parent device detected.");
                    }

                    var unitsList = units.ToList();
                    // New units join the acquisitor that already reads their device. Otherwise a
                    // new worker is created for the group.
                    var acquisitor = _measurementUnitAcquisitors.FirstOrDefault(x => x.Units.Any(y => GetParentDevice(y) == units.Key));

                    if (acquisitor == null)
                    {
                        // A new acquisitor keeps the caller's unit order; only merged lists are
                        // re-sorted.
                        _measurementUnitAcquisitors.Add(new MeasurementUnitAcquisitor(unitsList));
                    }
                    else
                    {
                        // Merges, drops duplicates and orders by the device's MeasurementUnits
                        // list. Example: the device lists [A,B,C], the acquisitor holds [C], and
                        // adding A gives [A,C]. A unit missing from that list has index -1 and
                        // sorts first.
                        var newAcquisitorUnits = acquisitor.Units.Concat(unitsList).Distinct().OrderBy(x => units.Key.MeasurementUnits.IndexOf(x)).ToList();

                        // The list is swapped under its own lock, so the worker's snapshot never
                        // sees it half-cleared.
                        lock (acquisitor.Units)
                        {
                            acquisitor.Units.Clear();
                            acquisitor.Units.AddRange(newAcquisitorUnits);
                        }
                    }
                }

            }
        }

        private static IMeasurementDevice GetParentDevice(IMeasurementUnit unit)
        {
            // Returns null when no parent device is enabled, so disabling a device changes how its
            // units are grouped.
            return unit.ParentComponents.Values.OfType<IMeasurementDevice>().FirstOrDefault(x => x.IsEnabled);
        }

        public void RemoveMeasurementUnits(params IMeasurementUnit[] measurementUnits)
        {
            if (!measurementUnits.Any())
            {
                return;
            }

            lock (_measurementUnitAcquisitors)
            {
                Logger.Trace("MIBPA", "Removing unit(s): " + string.Join(", ", measurementUnits.Select(mu => mu.Name)) + "...");

                foreach (var unit in measurementUnits)
                {
                    // A unit that belongs to no acquisitor is ignored.
                    var acquisitor = _measurementUnitAcquisitors.FirstOrDefault(x => x.Units.Contains(unit));
                    if (acquisitor != null)
                    {
                        lock (acquisitor.Units)
                        {
                            acquisitor.Units.Remove(unit);
                        }

                        // An acquisitor left with no units is stopped and dropped.
                        if (!acquisitor.Units.Any())
                        {
                            RemoveMeasurementUnitAcquisitor(acquisitor);
                        }
                    }
                }
            }
        }

        private void RemoveMeasurementUnitAcquisitor(MeasurementUnitAcquisitor acquisitor)
        {
            // The caller may already hold this lock; Monitor locks are re-entrant.
            lock (_measurementUnitAcquisitors)
            {
                acquisitor.Stop();
                _measurementUnitAcquisitors.Remove(acquisitor);
            }
        }

        private void Run()
        {
            while (!_stopRequested)
            {
                try
                {
                    if (_stopwatch == null)
                    {
                        _stopwatch = Stopwatch.StartNew();
                    }

                    // Sleeps coarsely in 50 ms steps until the deadline is at most 100 ms away. It
                    // then spins with Sleep(0) for tighter timing.
                    while (!_stopRequested && (_nextWaitTime - _stopwatch.Elapsed).TotalMilliseconds > 100.0)
                    {
                        Thread.Sleep(50);
                    }

                    while (!_stopRequested && _stopwatch.Elapsed < _nextWaitTime)
                    {
                        Thread.Sleep(0);
                    }

                    if (_stopRequested)
                    {
                        break;
                    }

                    // Restarting here measures each cycle from trigger to trigger, so triggers are
                    // at least _interval apart. Handlers that run late can push later triggers
                    // back, but never earlier.
                    _stopwatch.Restart();
                    _nextWaitTime = _interval;

                    var exceptionByUnit = new Dictionary<IMeasurementUnit, Exception>();
                    var resultBuffer = new List<ChannelScan>();

                    MeasurementUnitAcquisitor[] activeAcquisitors;
                    MeasurementUnitAcquisitor[] overdueAcquisitors;

                    lock (_measurementUnitAcquisitors)
                    {
                        var list = _measurementUnitAcquisitors.ToArray();

                        // Overdue workers are not retriggered even when active. A paused worker is
                        // not triggered, but if it is overdue its late result is still collected.
                        activeAcquisitors = list.Where(x => x.IsActive && !x.IsOverdue).ToArray();
                        overdueAcquisitors = list.Where(x => x.IsOverdue).ToArray();

                        foreach (var acquisitor in activeAcquisitors)
                        {
                            acquisitor.TriggerMeasurement();
                        }
                    }

                    // Example: an interval of 500 ms sleeps 100 ms, and an interval of 80 ms
                    // sleeps 40 ms. Below 2 ms the integer division yields 0.
                    Thread.Sleep(System.Math.Min(100, (int)_nextWaitTime.TotalMilliseconds / 2));

                    // Uses the same deadline as the next trigger, so collection happens just
                    // before the next cycle begins.
                    while (_stopwatch.Elapsed < _nextWaitTime && activeAcquisitors.Any(x => x.IsTriggered))
                    {
                        Thread.Sleep(0);
                    }

                    if (_stopRequested) break;

                    // Stopped workers are skipped. The checks run in this order: error, then still
                    // busy, then scans, then nothing returned.
                    foreach (var measurementUnitAcquisitor in activeAcquisitors.Where(x => !x.IsStopped))
                    {
                        if (measurementUnitAcquisitor.LastError != null)
                        {
                            exceptionByUnit.Add(measurementUnitAcquisitor.LastErrorUnit, measurementUnitAcquisitor.LastError);
                            // A worker that reports an error has already ended its task, so it is
                            // removed here; its units must be added again to be read.
                            RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                            Logger.Trace("MinimumIntervalBasedParallelAcquisition", $"Acquiring ChannelScan from unit '{measurementUnitAcquisitor.LastErrorUnit.Name}' caused exception: {measurementUnitAcquisitor.LastError}");
                        }
                        else if (measurementUnitAcquisitor.IsTriggered)
                        {
                            measurementUnitAcquisitor.IsOverdue = true;
                            // Counts the first missed cycle; the overdue loop below adds one per
                            // further missed cycle.
                            measurementUnitAcquisitor.OverdueCyclesCount = 1;
                            Logger.Trace("MinimumIntervalBasedParallelcAcquisition", $"Acquiring ChannelScan from unit '{measurementUnitAcquisitor.Name}' overdue (> {_interval} ms)");
                        }
                        else if (measurementUnitAcquisitor.LastScans != null)
                        {
                            resultBuffer.AddRange(measurementUnitAcquisitor.LastScans);
                            measurementUnitAcquisitor.LastScans = null;
                            Logger.Trace("MinimumIntervalBasedParallelAcquisition", $"Acquired ChannelScan from unit '{measurementUnitAcquisitor.Name}'");
                        }
                        else
                        {
                            Logger.Trace("MinimumIntervalBasedParallelAcquisition", $"Acquiring ChannelScan from unit '{measurementUnitAcquisitor.Name}' failed: no scan returned.");
                        }
                    }

                    // Example: a worker misses cycle n (count 1) and is still busy at n+1 (count
                    // 2). At n+2 its scans are collected, OverdueCount grows by one,
                    // MaxOverdueCyclesCount becomes at least 2, and it can be triggered again from
                    // n+3.
                    foreach (var measurementUnitAcquisitor in overdueAcquisitors.Where(x => !x.IsStopped))
                    {
                        if (measurementUnitAcquisitor.IsTriggered)
                        {
                            measurementUnitAcquisitor.OverdueCyclesCount++;
                        }
                        else
                        {
                            if (measurementUnitAcquisitor.LastError != null)
                            {
                                exceptionByUnit.Add(measurementUnitAcquisitor.LastErrorUnit, measurementUnitAcquisitor.LastError);
                                RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                                Logger.Trace("MinimumIntervalBasedParallelAcquisition", $"Acquiring ChannelScan from overdue unit '{measurementUnitAcquisitor.LastErrorUnit.Name}' caused exception: {measurementUnitAcquisitor.LastError}");
                            }
                            else if (measurementUnitAcquisitor.LastScans != null)
                            {
                                resultBuffer.AddRange(measurementUnitAcquisitor.LastScans);
                                measurementUnitAcquisitor.LastScans = null;
                                Logger.Trace("MinimumIntervalBasedParallelAcquisition", $"Acquired ChannelScan from overdue unit '{measurementUnitAcquisitor.Name}'");
                            }
                            else
                            {
                                Logger.Trace("MinimumIntervalBasedParallelAcquisition", $"Acquiring ChannelScan from overdue unit '{measurementUnitAcquisitor.Name}' failed: no scan returned.");
                            }

                            measurementUnitAcquisitor.OverdueCount++;
                            measurementUnitAcquisitor.MaxOverdueCyclesCount = System.Math.Max(measurementUnitAcquisitor.MaxOverdueCyclesCount, measurementUnitAcquisitor.OverdueCyclesCount);
                            measurementUnitAcquisitor.OverdueCyclesCount = 0;
                            measurementUnitAcquisitor.IsOverdue = false;
                        }
                    }

                    // Errors are raised before data, and both are raised on this thread.
                    if (exceptionByUnit.Any())
                    {
                        InvokeAcquisitionError(new ParallelAcquisitionErrorArgs(exceptionByUnit));
                    }

                    if (resultBuffer.Any())
                    {
                        InvokeDataAcquired(new DataAcquiredArgs(resultBuffer.ToArray()));
                    }
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
                catch (Exception e)
                {
                    // Any other exception, including one thrown by an event handler, is logged and
                    // the loop continues with the next cycle.
                    Logger.Error("MinimumIntervalBasedParallelAcquisition", e.ToString());
                }
            }
        }

        private void InvokeDataAcquired(DataAcquiredArgs args)
        {
            // Handlers run synchronously on the run thread. If one runs past the deadline, the
            // next trigger fires immediately.
            DataAcquired?.Invoke(this, args);
        }

        private void InvokeAcquisitionError(ParallelAcquisitionErrorArgs args)
        {
            foreach (var x in args.ExceptionByUnit)
            {
                // Each unit's full exception tree is logged before subscribers are notified.
                Logger.Error("MinimumIntervalBasedParallellAcquisition", $"Error during measurement for {x.Key}: {x.Value.GetWellFormatedExceptionTree()}");
            }

            AcquisitionError?.Invoke(this, args);
        }

        /// <summary>
        /// Worker for one device's units. It reads all of them once per trigger on its own task and
        /// reports through properties that Run reads and resets.
        /// </summary>
        private class MeasurementUnitAcquisitor
        {
            /// <summary>
            /// Computed once from the initial units, so units merged in later do not change it.
            /// </summary>
            private readonly bool _applyParametersAfterLastScan;

            public List<IMeasurementUnit> Units { get; }
            public string Name => string.Join("/", Units.Select(x => x.Name));

            /// <summary>
            /// Set by the worker after a complete pass and cleared by Run once collected.
            /// </summary>
            public List<ChannelScan> LastScans { get; set; }

            /// <summary>
            /// When set, the worker has returned from Acquire and its task has ended.
            /// </summary>
            public Exception LastError { get; private set; }
            public IMeasurementUnit LastErrorUnit { get; private set; }

            public bool IsActive { get; set; } = true;
            public bool IsTriggered { get; private set; }
            public bool IsStopped { get; private set; }
            public bool IsOverdue { get; set; }
            public int OverdueCount { get; set; }

            public int OverdueCyclesCount { get; set; }
            public int MaxOverdueCyclesCount { get; set; }

            /// <summary>
            /// Each Set wakes a single WaitOne. Both TriggerMeasurement and Stop set it.
            /// </summary>
            private readonly AutoResetEvent _trigger = new AutoResetEvent(false);

            public MeasurementUnitAcquisitor(List<IMeasurementUnit> units)
            {
                this.Units = units;

                var spectralMeasurementUnits = Units.OfType<ISpectralMeasurementUnit>().ToList();
                this._applyParametersAfterLastScan = spectralMeasurementUnits.Count > 1 && spectralMeasurementUnits.All(x => x.IsOfrA10());

                // The task starts here, so the worker is waiting before the first trigger.
                Task.Factory.StartNew(Acquire, TaskCreationOptions.LongRunning);
            }

            public void Stop()
            {
                // Repeated calls do nothing. A read already in progress runs to completion; the
                // stop flag is checked between units.
                if (!IsStopped)
                {
                    IsStopped = true;
                    _trigger.Set();
                }
            }

            private void Acquire()
            {
                try
                {
                    while (!IsStopped)
                    {
                        _trigger.WaitOne();

                        try
                        {
                            var scans = new List<ChannelScan>();
                            List<IMeasurementUnit> units;
                            lock (Units)
                            {
                                // A snapshot is taken under the list's lock, so adding or removing
                                // units does not disturb an ongoing pass.
                                units = Units.ToList();
                            }

                            foreach (var unit in units)
                            {
                                if (IsStopped) return;
                                
                                try
                                {
                                    scans.Add(unit.Read());

                                    // Parameters are applied only after the last unit of the pass
                                    // has been read.
                                    if(ReferenceEquals(unit, units.Last()))
                                    {
                                        CheckApplyParametersAfterLastScan();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error raised after Stop is ignored, and the next loop
                                    // check then returns.
                                    if (!IsStopped)
                                    {
                                        LastError = ex;
                                        LastErrorUnit = unit;
                                        return;
                                    }
                                }
                            }

                            // An empty group yields an empty list rather than null.
                            LastScans = scans;
                        }
                        finally
                        {
                            // Cleared in finally, so Run and PauseAcquisition see the pass as
                            // finished even after an error or a stop.
                            IsTriggered = false;
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // Runs once more when the task ends; any exception it throws is swallowed.
                        CheckApplyParametersAfterLastScan();
                    }
                    catch { }
                }
            }

            public void TriggerMeasurement()
            {
                // Set before the event, so Run sees the worker as busy from the moment of the
                // trigger until the pass ends.
                IsTriggered = true;
                _trigger.Set();
            }

            private void CheckApplyParametersAfterLastScan()
            {
                if(!_applyParametersAfterLastScan)
                {
                    return;
                }

                // Calls ApplyParameter on the first unit of the current list.
                var lastSpectralUnit = Units.First();

                Logger.Trace("MIBPA", "Calling ApplyParameter (to prepare for next scan) on unit: " + lastSpectralUnit.Name);

                lastSpectralUnit.ApplyParameter();
            }
        }
    }
}
