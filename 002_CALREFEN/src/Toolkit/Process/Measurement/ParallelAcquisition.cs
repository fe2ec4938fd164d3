using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Measurement
{
    /// <summary>
    /// Class used to parallelize the scanning process.
    /// The class also provides exception handling.
    /// </summary>
    public class ParallelAcquisition : IDisposable
    {
        /// <summary>
        /// Secondary constructor offering more specific functionality.
        /// </summary>
        /// <param name="measurementUnits">The units on which to operate.</param>
        public ParallelAcquisition(IEnumerable<IMeasurementUnit> measurementUnits)
        {
            // The list is materialized once so the count checks and the preparation see the same
            // units, even for a lazily evaluated sequence.
            var enumerable = measurementUnits.ToList();
            if (enumerable.Count < 1)
            {
                throw new ArgumentException(
                    $"This class supports a minimum of one unit! You specified {enumerable.Count} in parameter {nameof(measurementUnits)}!",
                    nameof(measurementUnits));
            }

            // The upper bound of 20 units is enforced here only; the rest of the class sizes its
            // arrays from the unit count.
            if (enumerable.Count > 20)
            {
                throw new ArgumentException(
                    $"This class supports a maximum of 20 units! You specified {enumerable.Count} in parameter {nameof(measurementUnits)}!",
                    nameof(measurementUnits));
            }

            // Initialization
            PrepareParallelAcquisition(enumerable);
        }

        private readonly object _startStopLock = new object();
        private readonly object _resultLock = new object();
        private int _round;
        private ChannelScan[] _results;
        private AutoResetEvent[] _triggers;
        private CancellationTokenSource _cancellationToken;
        private readonly ManualResetEvent _readingComplete = new ManualResetEvent(false);
        private ManualResetEvent[] _taskSpawnedWaitHandles;
        private Exception[] _exceptions;
        private Task[] _tasks;
        private IMeasurementUnit[] _units;
        private ManualResetEvent[] _acquisitionFinished;

        /// <summary>
        /// Allocates one trigger, finished flag, result slot, spawn flag, exception slot and task
        /// per unit, all sharing the same index, then starts one long-running reader task per unit.
        /// </summary>
        private void PrepareParallelAcquisition(IEnumerable<IMeasurementUnit> measurementUnits)
        {
            lock (_startStopLock)
            {
                _units = measurementUnits.ToArray();
                _triggers = new AutoResetEvent[_units.Length];
                _acquisitionFinished = new ManualResetEvent[_units.Length];
                _results = new ChannelScan[_units.Length];
                _taskSpawnedWaitHandles = new ManualResetEvent[_units.Length];
                _exceptions = new Exception[_units.Length];
                _tasks = new Task[_units.Length];

                for (var i = 0; i < _units.Length; i++)
                {
                    _acquisitionFinished[i] = new ManualResetEvent(false);
                    _taskSpawnedWaitHandles[i] = new ManualResetEvent(false);
                    _triggers[i] = new AutoResetEvent(false);
                }

                try
                {
                    _cancellationToken = new CancellationTokenSource();
                    var st = Stopwatch.StartNew();

                    for (var i = 0; i < _tasks.Length; i++)
                    {
                        // Copies the loop variable so each task captures its own index instead of
                        // the shared counter.
                        var index = i;
                        _tasks[i] = Task.Factory.StartNew(() =>
                        {
                            SynchronizedRead(_units[index], _triggers[index], _results, index, _cancellationToken.Token);
                        }, TaskCreationOptions.LongRunning);
                    }

                    // Spins until every reader task has signalled that it reached its loop, so
                    // Acquire never fires triggers before a reader waits on them.
                    while (!_taskSpawnedWaitHandles.All(mre => mre.WaitOne(0)))
                    {
                        if (st.Elapsed > TimeSpan.FromSeconds(30))
                        {
                            throw new TimeoutException("Could not create measurement tasks within timeout!");
                        }
                    }
                }
                catch (Exception)
                {
                    // Clearing the token source marks the instance as unprepared, so a later
                    // Acquire throws InvalidOperationException instead of waiting on readers that
                    // never started.
                    _cancellationToken = null;
                    throw;
                }
            }
        }

        /// <summary>
        ///     Method to be invoked to initiate the parallel acquisition.
        /// </summary>
        /// <returns>
        ///     An array of Channel Scans whose length is the same as the
        ///     IMeasurementUnit inputs. Position i in the array will be the scanData for the
        ///     ith IMeasurementUnit that was passed in.
        /// </returns>
        /// <exception cref="InvalidOperationException">The method PrepareParallelAcquisition() has not been called before!</exception>
        /// <exception cref="AggregateException">One or more measurement units have thrown exceptions while reading!</exception>
        public ChannelScan[] Acquire()
        {
            // A timeout of -1 ms is the infinite wait for WaitOne.
            return Acquire(TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Fires all triggers at once and blocks until every unit has reported, or until the
        /// timeout elapses.
        /// </summary>
        public ChannelScan[] Acquire(TimeSpan timeout)
        {
            lock (_startStopLock)
            {
                try
                {
                    if (_cancellationToken == null)
                    {
                        throw new InvalidOperationException(
                            $"Parallel measurement has not been prepared. Please call {nameof(PrepareParallelAcquisition)}() before using this method!");
                    }

                    // Both completion signals are reset before any trigger is set; otherwise a
                    // signal left from the previous round would let this call return at once.
                    lock (_resultLock)
                    {
                        _round++;
                    }

                    _readingComplete.Reset();

                    foreach (var f in _acquisitionFinished)
                    {
                        f.Reset();
                    }

                    foreach (var t in _triggers)
                    {
                        t.Set();
                    }

                    if (!_readingComplete.WaitOne(timeout))
                    {
                        ThrowTimeoutException();
                    }

                    // Any per-unit failure fails the whole acquisition, even when the other units
                    // delivered data.
                    if (_exceptions.Any(e => e != null))
                    {
                        throw new AggregateException(_exceptions.Where(e => e != null));
                    }

                    // A copy is returned because the readers write into the shared result array
                    // again on the next round.
                    var toReturn = new ChannelScan[_results.Length];
                    Array.Copy(_results, toReturn, _results.Length);

                    return toReturn; // Return a copy. The Length of the result is the same as the number of measurement units. The cells contain the values of the measurements for each unit.
                }
                finally
                {
                    // Exceptions are cleared on every exit path so a failure is reported once and
                    // not carried into the next acquisition.
                    if (_exceptions != null)
                    {
                        for (var i = 0; i < _exceptions.Length; i++)
                        {
                            _exceptions[i] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names only the units whose finished flag is still unset; the list can be empty if a unit
        /// finished just after the wait timed out.
        /// </summary>
        private void ThrowTimeoutException()
        {
            var unitsWithTimeout = new List<string>();

            for (int i = 0; i < _results.Length; i++)
            {
                if (!_acquisitionFinished[i].WaitOne(0))
                {
                    unitsWithTimeout.Add(_units[i].Name);
                }
            }

            throw new TimeoutException(
                $"Measurement timed out for measurement unit(s): {String.Join(",", unitsWithTimeout)}");
        }

        /// <summary>
        /// Internal Method to abort the parallel acquisition.
        /// </summary>
        private void StopAcquisitionInternal()
        {
            lock (_startStopLock)
            {
                try
                {
                    if (_cancellationToken == null)
                    {
                        return;
                    }

                    // Cancel before setting the triggers so each woken reader sees the
                    // cancellation and leaves its loop instead of measuring again.
                    _cancellationToken.Cancel();

                    foreach (var t in _triggers)
                    {
                        t.Set();
                    }

                    // Taken under the result lock so a reader that is storing its result does not
                    // interleave with this assignment; readers still hold their own reference to
                    // the array.
                    lock (_resultLock)
                    {
                        _results = null;
                    }
                }
                finally
                {
                    _units = null;
                    _exceptions = null;
                    _triggers = null;
                    _cancellationToken = null;
                }
            }
        }

        /// <summary>
        /// Wrapping method for synchronizing reads over multiple threads.
        /// </summary>
        /// <param name="unit">The unit to be read from the hardware.</param>
        /// <param name="trigger">The trigger handle.</param>
        /// <param name="results">The array to store the result in.</param>
        /// <param name="index">The target position for the input value in <see cref="results"/>.</param>
        /// <param name="cancellationToken"></param>
        private void SynchronizedRead(IMeasurementUnit unit, AutoResetEvent trigger, ChannelScan[] results,
            int index, CancellationToken cancellationToken)
        {
            // Each pass first signals that it is ready, then waits for exactly one trigger; the
            // AutoResetEvent releases one measurement per Set.
            var stop = new Stopwatch();
            while (!cancellationToken.IsCancellationRequested)
            {
                ChannelScan channelScan = null;
                var round = -1;

                try
                {
                    _taskSpawnedWaitHandles[index].Set();
                    trigger.WaitOne();
                    round = Volatile.Read(ref _round);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (unit.IsInitialized)
                    {
                        stop.Restart();
                        Logger.Trace(nameof(ParallelAcquisition), $"Starting measurement for {unit.Name}");
                        // Three retries per trigger; the out value is discarded.
                        channelScan = unit.ReadWithRetries(true, out _, 3);
                        stop.Stop();
                        Logger.Trace(nameof(ParallelAcquisition), $"Finished measurement for {unit.Name} after {stop.ElapsedMilliseconds}ms");
                    }
                    else
                    {
                        Logger.Trace(nameof(ParallelAcquisition), $"Skipping measurement for {unit.Name} because it is not initialized!");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error while reading unit \"" + unit.Name + "\": " + ex.GetWellFormatedExceptionTree());
                    // The exception is stored rather than rethrown, so the reader loop survives
                    // and Acquire reports it on the calling thread.
                    lock (_resultLock)
                    {
                        if (round == _round)
                            _exceptions[index] = ex;
                    }
                    // Rethrow exception would be wrong here, because we do not want to cancel main thread
                }
                finally
                {
                    // Setting the unit's flag and checking every flag happen under one lock, so
                    // exactly the last unit to finish sees all flags set.
                    lock (_resultLock)
                    {
                        // A reader finishing after its round has ended reports nothing into the next
                        // round.
                        if (round == _round)
                        {
                            _acquisitionFinished[index].Set();

                            // A unit that was skipped or failed stores null in its slot.
                            if (results != null)
                            {
                                results[index] = channelScan;
                            }

                            if (_acquisitionFinished.All(mre => mre.WaitOne(0)))
                            {
                                _readingComplete.Set(); // Notify Acquire() that reading is finished. It can return now.
                            }

                            Logger.Trace(nameof(ParallelAcquisition), "Finished all measurements!");
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            StopAcquisitionInternal();
        }

        /// <summary>
        /// The finalizer only cancels the readers and drops references; the wait handles are not
        /// closed here.
        /// </summary>
        ~ParallelAcquisition()
        {
            Dispose();
        }
    }
}
