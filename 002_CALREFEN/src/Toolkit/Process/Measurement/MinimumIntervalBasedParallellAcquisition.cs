/*
 * Runs measurements on groups of measurement units in parallel, one cycle per interval, and
 * reports the combined results through events. Units are grouped by their first enabled parent
 * device, and each group gets a MeasurementUnitAcquisitor with its own thread that reads its units
 * one after another when triggered. A single Run thread waits out each interval, triggers the
 * groups that are ready, and waits until they finish or the interval ends. It then gathers scans
 * and errors and raises DataAcquired or AcquisitionError. A group still busy at the end of a cycle
 * is marked overdue and is not triggered again until it finishes, and a group that fails is
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Measurement
{
    public class MinimumIntervalBasedParallellAcquisition
        : IParallellAquisition
    {
        private readonly string _threadsPrefix;
        /// <summary>
        /// Serializes Start, Stop and Abort so that only one Run thread exists at a time.
        /// </summary>
        private readonly object _startStopLock = new object();
        private Thread _runThread;
        private TimeSpan _interval;
        /// <summary>
        /// Time the Run loop waits after the stopwatch's last restart before the next cycle; it is
        /// the initial delay for the first cycle and the interval after that.
        /// </summary>
        private TimeSpan _nextWaitTime;
        /// <summary>
        /// Measures time since the current cycle began; Run creates it on its first pass and
        /// restarts it at each trigger.
        /// </summary>
        private Stopwatch _stopwatch;
        private bool _stopRequested;
        /// <summary>
        /// One entry per parent device. Code that reads or changes this list locks on the list
        /// itself, and Units inside an entry are replaced under a lock on that Units list.
        /// </summary>
        private readonly List<MeasurementUnitAcquisitor> _measurementUnitAcquisitors = new List<MeasurementUnitAcquisitor>();

        public int MaxAllowedSubsequentOverdues { get; set; } = 3;

        public MinimumIntervalBasedParallellAcquisition(string threadsPrefix = "MIBPA")
        {
            _threadsPrefix = threadsPrefix;
        }

        public event DataAcquired DataAcquired;
        public event ParallellAcquisitionError AcquisitionError;

        /// <summary>
        /// Starts with no initial delay, so the first cycle triggers as soon as the Run thread
        /// begins.
        /// </summary>
        public void StartAcquisition(IList<IMeasurementUnit> measurementUnits, TimeSpan interval)
        {
            this.StartAcquisition(measurementUnits, TimeSpan.FromMilliseconds(0), interval);
        }

        public void StartAcquisition(IList<IMeasurementUnit> measurementUnits, TimeSpan initialDelay, TimeSpan interval)
        {
            // Returns without effect if acquisition is already running, so the units and interval
            // passed to a second call are ignored.
            lock (this._startStopLock)
            {
                if (this._runThread is object)
                {
                    return;
                }

                this.AddMeasurementUnits(measurementUnits);
                this._nextWaitTime = initialDelay;
                this._interval = interval;
                this._runThread = new Thread(this.Run)
                {
                    Name = this._threadsPrefix + " Run",
                    Priority = ThreadPriority.Highest,
                };
                this._runThread.Start();
            }
        }

        /// <summary>
        /// Setting _nextWaitTime as well changes the cycle that is already waiting, measured from
        /// the last stopwatch restart; with 300 ms elapsed, a change to 500 ms triggers 200 ms
        /// later, and any value below the elapsed time triggers at once.
        /// </summary>
        public void ChangeInterval(TimeSpan interval)
        {
            this._nextWaitTime = interval;
            this._interval = interval;
        }

        /// <summary>
        /// Deactivates every group that holds any of the given units, so other units on the same
        /// device pause too, then polls every sleepIntervalMs until no deactivated group is still
        /// measuring. The limit is the larger of minWaitTimeMs and timeout times the longest
        /// per-group sum of unit durations; with a group of 2000 ms and 1500 ms units it is 3500 ×
        /// 3 = 10500 ms, above the 10000 default.
        /// </summary>
        public int PauseAcquisition(IList<IMeasurementUnit> measurementUnits, int sleepIntervalMs = 10, int timeout = 3, int minWaitTimeMs = 10000)
        {
            var deactivatedAcquisitors =
                new List<MeasurementUnitAcquisitor>(measurementUnits.Count);

            lock (this._measurementUnitAcquisitors)
            {
                foreach (var acquisitor in
                    this._measurementUnitAcquisitors.Where(x => measurementUnits.Any(y => x.Units.Contains(y))))
                {
                    acquisitor.IsActive = false;
                    deactivatedAcquisitors.Add(acquisitor);
                }
            }

            // No matching group means nothing was running for these units.
            if (!deactivatedAcquisitors.Any())
            {
                return 0;
            }

            var maxWaitTimeMs = Math.Max(minWaitTimeMs, deactivatedAcquisitors.Max(x => x.Units.Sum(y => y.MeasurementDurationMs)) * timeout);
            var stopwatch = Stopwatch.StartNew();
            while (deactivatedAcquisitors.Any(x => x.IsTriggered))
            {
                Thread.Sleep(sleepIntervalMs);

                var pauseTime = stopwatch.Elapsed;
                if (pauseTime.TotalMilliseconds >= maxWaitTimeMs)
                {
                    // When the wait limit is reached, the groups are reactivated and the limit is
                    // returned; a return of 0 means they finished in time or none matched.
                    this.ResumeAcquisition(measurementUnits);
                    return (int) maxWaitTimeMs;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reactivates every group that holds any of the given units; Run triggers them again from
        /// the next cycle.
        /// </summary>
        public void ResumeAcquisition(IList<IMeasurementUnit> measurementUnits)
        {
            lock (this._measurementUnitAcquisitors)
            {
                foreach (var acquisitor in this._measurementUnitAcquisitors.Where(x => measurementUnits.Any(y => x.Units.Contains(y))))
                {
                    acquisitor.IsActive = true;
                }
            }
        }

        public void StopAcquisition()
        {
            lock (this._startStopLock)
            {
                if (this._runThread is null)
                {
                    return;
                }

                // Run checks this flag between its waits, so Join returns once the current cycle
                // has finished or broken off.
                this._stopRequested = true;
                this._runThread.Join();
                this._stopRequested = false;
                this._runThread = null;
                this._stopwatch = null;
                // ToList copies the list because each removal changes it; removing a group also
                // aborts its thread.
                foreach (var measurementUnitAcquisitor in this._measurementUnitAcquisitors.ToList())
                {
                    this.RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                }
            }
        }

        /// <summary>
        /// Unlike StopAcquisition this does not wait for the current cycle, and it tears the groups
        /// down in the same way.
        /// </summary>
        public void AbortAcquisition()
        {
            lock (this._startStopLock)
            {
                if (this._runThread is null)
                {
                    return;
                }

                this._runThread.Abort();
                this._runThread = null;
                this._stopwatch = null;
                foreach (var measurementUnitAcquisitor in this._measurementUnitAcquisitors.ToList())
                {
                    this.RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                }
            }
        }

        public void AddMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            AddMeasurementUnits(new [] { measurementUnit });
        }

        /// <summary>
        /// Units of the same device join that device's existing group, so each device has at most
        /// one acquisitor and one thread.
        /// </summary>
        public void AddMeasurementUnits(IList<IMeasurementUnit> measurementUnits)
        {
            if (!measurementUnits.Any())
            {
                return;
            }

            lock(this._measurementUnitAcquisitors)
            {
                Logger.Trace("MIBPA", $"Adding unit(s): {string.Join(", ", measurementUnits.Select(mu => mu.Name))}...");
                foreach (var units in measurementUnits.GroupBy(GetParentDevice))
                {
                    // Groups handled before this one have already been added when the exception is
                    // thrown.
                    if (units.Key == null)
                    {
                        throw new InvalidOperationException("Measurement unit without parent device detected.");
                    }

                    var unitsList = units.ToList();
                    var acquisitor = this._measurementUnitAcquisitors.FirstOrDefault(x => x.Units.Any(y => GetParentDevice(y) == units.Key));
                    if (acquisitor is null)
                    {
                        this._measurementUnitAcquisitors.Add(new MeasurementUnitAcquisitor(unitsList, this._threadsPrefix));
                    }
                    else
                    {
                        // Merges the old and new units, drops duplicates and sorts them by their
                        // position in the device's MeasurementUnits list, so the read order
                        // follows the device no matter which order the units were added in.
                        var orderedUnits = acquisitor.Units.Concat(unitsList).Distinct().OrderBy(x => units.Key.MeasurementUnits.IndexOf(x)).ToList();
                        // Acquire copies Units under this lock, so a running read never sees the
                        // list half cleared.
                        lock (acquisitor.Units)
                        {
                            acquisitor.Units.Clear();
                            acquisitor.Units.AddRange(orderedUnits);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first enabled IMeasurementDevice among the unit's parents, or null if there is
        /// none, so the grouping can change when devices are enabled or disabled.
        /// </summary>
        private static IMeasurementDevice GetParentDevice(IMeasurementUnit unit) => unit.ParentComponents.Values.OfType<IMeasurementDevice>().FirstOrDefault(x => x.IsEnabled);

        public void RemoveMeasurementUnit(IMeasurementUnit measurementUnit)
        {
            RemoveMeasurementUnits(new [] { measurementUnit });
        }

        public void RemoveMeasurementUnits(IList<IMeasurementUnit> measurementUnits)
        {
            if (!measurementUnits.Any())
            {
                return;
            }

            lock (this._measurementUnitAcquisitors)
            {
                Logger.Trace("MIBPA", $"Removing unit(s): {string.Join(", ", measurementUnits.Select(mu => mu.Name))}...");
                foreach (var unit in measurementUnits)
                {
                    var acquisitor = this._measurementUnitAcquisitors.FirstOrDefault(x => x.Units.Contains(unit));
                    if (acquisitor != null)
                    {
                        lock (acquisitor.Units)
                        {
                            acquisitor.Units.Remove(unit);
                        }

                        // A group left with no units is aborted and dropped so that its thread
                        // does not stay waiting.
                        if (!acquisitor.Units.Any())
                        {
                            this.RemoveMeasurementUnitAcquisitor(acquisitor);
                        }
                    }
                }
            }
        }

        private void RemoveMeasurementUnitAcquisitor(MeasurementUnitAcquisitor acquisitor)
        {
            // The lock is reentrant, so calls from RemoveMeasurementUnits, which already holds it,
            // do not block.
            lock (this._measurementUnitAcquisitors)
            {
                acquisitor.Abort();
                this._measurementUnitAcquisitors.Remove(acquisitor);
            }
        }

        /// <summary>
        /// Reads one device's units on a dedicated thread. Run and this thread share state only
        /// through the flags and Last* properties.
        /// </summary>
        private class MeasurementUnitAcquisitor
        {
            public List<IMeasurementUnit> Units { get; }
            public string Name => string.Join("/", this.Units.Select(x => x.Name));
            /// <summary>
            /// Set only after every unit has been read; Run takes the scans and sets this back to
            /// null so they are reported only once.
            /// </summary>
            public List<ChannelScan> LastScans { get; set; }
            public Exception LastError { get; private set; }
            public IMeasurementUnit LastErrorUnit { get; private set; }
            /// <summary>
            /// True from the trigger until the read loop ends, whether it succeeded, failed or
            /// returned early; Run uses it to tell finished groups from overdue ones.
            /// </summary>
            public bool IsTriggered { get; private set; }
            public bool IsAborted { get; private set; }
            public bool IsActive { get; set; } = true;
            public bool IsOverdue { get; set; }
            public int OverdueCount { get; set; }
            /// <summary>
            /// Cycles the current overdue read has lasted so far; it is set to 1 when the overdue
            /// is detected and reset to 0 when it finishes.
            /// </summary>
            public int OverdueCyclesCount { get; set; }
            public int MaxOverdueCyclesCount { get; set; }

            private readonly Thread _thread;
            private readonly AutoResetEvent _trigger = new AutoResetEvent(false);

            /// <summary>
            /// The thread starts at once and blocks on the trigger, so a new group does no reading
            /// until Run triggers it.
            /// </summary>
            public MeasurementUnitAcquisitor(List<IMeasurementUnit> units, string threadPrefix)
            {
                this.Units = units;
                this._thread = new Thread(this.Acquire)
                {
                    Name = threadPrefix + " " + this.Name,
                    Priority = ThreadPriority.Highest
                };
                this._thread.Start();
            }

            public void Abort()
            {
                if (this._thread.IsAlive)
                {
                    this.IsAborted = true;
                    this._thread.Abort();
                }
            }

            private void Acquire()
            {
                while (!this.IsAborted)
                {
                    // The AutoResetEvent lets one trigger through per wait, so one trigger gives
                    // at most one pass over the units.
                    this._trigger.WaitOne();
                    try
                    {
                        var scans = new List<ChannelScan>();
                        List<IMeasurementUnit> units;
                        lock (this.Units)
                        {
                            units = this.Units.ToList();
                        }
                        // Units are read one after another, so one group's cycle takes about the
                        // sum of its units' measurement times.
                        foreach (var unit in units)
                        {
                            if (this.IsAborted)
                            {
                                return;
                            }
                            try
                            {
                                scans.Add(unit.Read());
                            }
                            catch (Exception ex)
                            {
                                if (!this.IsAborted)
                                {
                                    this.LastError = ex;
                                    this.LastErrorUnit = unit;
                                    return;
                                }
                            }
                        }
                        // Reached only when every unit was read, so partial results of a failed
                        // pass are never published.
                        this.LastScans = scans;
                    }
                    finally
                    {
                        this.IsTriggered = false;
                    }
                }
            }

            /// <summary>
            /// IsTriggered is set before the event is released, so Run sees the group as busy as
            /// soon as this returns.
            /// </summary>
            public void TriggerMeasurement()
            {
                this.IsTriggered = true;
                this._trigger.Set();
            }
        }

        private void Run()
        {
            while (!this._stopRequested)
            {
                try
                {
                    if (this._stopwatch is null)
                    {
                        this._stopwatch = Stopwatch.StartNew();
                    }

                    // Sleeps in 50 ms steps while more than 100 ms remain, then spins with
                    // Sleep(0) for the rest, so the trigger comes close to the target time without
                    // busy waiting for the whole interval.
                    while(!this._stopRequested && (this._nextWaitTime - this._stopwatch.Elapsed).TotalMilliseconds > 100)
                    {
                        Thread.Sleep(50);
                    }
                    while(!this._stopRequested && this._stopwatch.Elapsed < this._nextWaitTime)
                    {
                        Thread.Sleep(0);
                    }
                    if (this._stopRequested)
                    {
                        break;
                    }
                    // The interval is measured from this trigger, so the time spent collecting
                    // results counts toward the next wait.
                    this._stopwatch.Restart();
                    this._nextWaitTime = this._interval;

                    var errors = new Dictionary<IMeasurementUnit, Exception>();
                    var scans = new List<ChannelScan>();

                    MeasurementUnitAcquisitor[] activeUnits;
                    MeasurementUnitAcquisitor[] overdueUnits;
                    lock (this._measurementUnitAcquisitors)
                    {
                        var acquisitors = this._measurementUnitAcquisitors.ToArray();
                        // Groups that are paused or still overdue from an earlier cycle are not
                        // triggered; overdue groups are checked separately below.
                        activeUnits = acquisitors.Where(x => x.IsActive && !x.IsOverdue).ToArray();
                        overdueUnits = acquisitors.Where(x => x.IsOverdue).ToArray();

                        foreach (var unit in activeUnits)
                        {
                            unit.TriggerMeasurement();
                        }
                    }

                    // A short fixed wait, at most 100 ms or half the interval (100 ms for a 1000
                    // ms interval, 30 ms for 60 ms), comes before the spin that ends when the
                    // interval runs out or every triggered group has finished.
                    Thread.Sleep(Math.Min(100, (int) this._nextWaitTime.TotalMilliseconds / 2));
                    while (this._stopwatch.Elapsed < this._nextWaitTime && activeUnits.Any(x => x.IsTriggered))
                    {
                        Thread.Sleep(0);
                    }

                    if (this._stopRequested)
                    {
                        break;
                    }

                    // Each triggered group falls into one case: it failed, it is still running and
                    // becomes overdue, it delivered scans, or it finished with neither.
                    foreach (var measurementUnitAcquisitor in activeUnits.Where(x => !x.IsAborted))
                    {
                        if (measurementUnitAcquisitor.LastError != null)
                        {
                            errors.Add(measurementUnitAcquisitor.LastErrorUnit, measurementUnitAcquisitor.LastError);
                            this.RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                            Logger.Trace(nameof(MinimumIntervalBasedParallellAcquisition),
                                $"Acquiring ChannelScan from unit '{measurementUnitAcquisitor.LastErrorUnit.Name}' caused exception: {measurementUnitAcquisitor.LastError}");
                        }
                        else if (measurementUnitAcquisitor.IsTriggered)
                        {
                            // This group will not be triggered in later cycles until the read it
                            // is still doing finishes.
                            measurementUnitAcquisitor.IsOverdue = true;
                            measurementUnitAcquisitor.OverdueCyclesCount = 1;
                            Logger.Trace("MinimumIntervalBasedParallellcAcquisition",
                                $"Acquiring ChannelScan from unit '{measurementUnitAcquisitor.Name}' overdue (> {this._interval} ms)");
                        }
                        else if (measurementUnitAcquisitor.LastScans != null)
                        {
                            scans.AddRange(measurementUnitAcquisitor.LastScans);
                            measurementUnitAcquisitor.LastScans = null;
                            Logger.Trace(nameof(MinimumIntervalBasedParallellAcquisition), $"Acquired ChannelScan from unit '{measurementUnitAcquisitor.Name}'");
                        }
                        else
                        {
                            Logger.Trace(nameof(MinimumIntervalBasedParallellAcquisition), $"Acquiring ChannelScan from unit '{measurementUnitAcquisitor.Name}' failed: no scan returned.");
                        }
                    }

                    // Overdue groups that finish are collected here and cleared, so they are
                    // triggered again from the next cycle; those still running add one cycle to
                    // their count.
                    foreach (var measurementUnitAcquisitor in overdueUnits.Where(x => !x.IsAborted))
                    {
                        if (measurementUnitAcquisitor.IsTriggered)
                        {
                            measurementUnitAcquisitor.OverdueCyclesCount++;
                        }
                        else
                        {
                            if (measurementUnitAcquisitor.LastError != null)
                            {
                                errors.Add(measurementUnitAcquisitor.LastErrorUnit,
                                    measurementUnitAcquisitor.LastError);
                                this.RemoveMeasurementUnitAcquisitor(measurementUnitAcquisitor);
                                Logger.Trace(nameof(MinimumIntervalBasedParallellAcquisition),
                                    $"Acquiring ChannelScan from overdue unit '{measurementUnitAcquisitor.LastErrorUnit.Name}' caused exception: {measurementUnitAcquisitor.LastError}");
                            }
                            else if (measurementUnitAcquisitor.LastScans != null)
                            {
                                scans.AddRange(measurementUnitAcquisitor.LastScans);
                                measurementUnitAcquisitor.LastScans = null;
                                Logger.Trace(nameof(MinimumIntervalBasedParallellAcquisition), $"Acquired ChannelScan from overdue unit '{measurementUnitAcquisitor.Name}'");
                            }
                            else
                            {
                                Logger.Trace(nameof(MinimumIntervalBasedParallellAcquisition), $"Acquiring ChannelScan from overdue unit '{measurementUnitAcquisitor.Name}' failed: no scan returned.");
                            }
                            measurementUnitAcquisitor.OverdueCount++;
                            // Keeps the longest overdue seen for this group; with an overdue found
                            // in cycle 1 and finished in cycle 4, OverdueCyclesCount reaches 3
                            // before this.
                            measurementUnitAcquisitor.MaxOverdueCyclesCount = Math.Max(measurementUnitAcquisitor.MaxOverdueCyclesCount, measurementUnitAcquisitor.OverdueCyclesCount);
                            measurementUnitAcquisitor.OverdueCyclesCount = 0;
                            measurementUnitAcquisitor.IsOverdue = false;
                        }
                    }

                    // Errors are raised before data, and both events run on the Run thread, so
                    // slow handlers delay the next cycle.
                    if (errors.Any())
                    {
                        this.InvokeAcquisitionError(new ParallellAcquisitionErrorArgs(errors));
                    }

                    if (scans.Any())
                    {
                        this.InvokeDataAcquired(new DataAcquiredArgs(scans.ToArray()));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(nameof(MinimumIntervalBasedParallellAcquisition), ex.ToString());
                }
            }
        }

        private void InvokeDataAcquired(DataAcquiredArgs args) => this.DataAcquired?.Invoke(this, args);

        private void InvokeAcquisitionError(ParallellAcquisitionErrorArgs args) => this.AcquisitionError?.Invoke(this, args);
    }
}
