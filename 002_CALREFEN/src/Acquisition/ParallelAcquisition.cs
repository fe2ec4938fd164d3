/*
 * Reads a fixed set of measurement units in lockstep. Each unit gets one long-running task that
 * blocks on its own trigger. Each Acquire call starts a new round, fires every trigger and waits
 * until all units have reported. Readers write into a shared results array by index and set
 * per-unit finished events, and the last one to finish sets the completion event that releases
 * Acquire. A round counter, guarded by the result lock, keeps late readers from a timed-out round
 * out of the next one. Dispose cancels the tasks and clears the shared state, after which Acquire
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;

namespace CALREFEN.Acquisition;

public class ParallelAcquisition : IDisposable
{
    /// <summary>
    /// One slot per unit, filled by the reader task with the same index; Acquire hands out a copy
    /// of it.
    /// </summary>
    private CALREFEN.Common.Data.ChannelScan[] _results;
    private System.Threading.AutoResetEvent[] _triggers;
    private CancellationTokenSource _cancellationToken;
    private ManualResetEvent[] _taskSpawnedWaitHandles;
    private Exception[] _exceptions;
    private Task[] _tasks;
    private IMeasurementUnit[] _units;
    private readonly ManualResetEvent _readingComplete = new ManualResetEvent(false);
    private ManualResetEvent[] _acquisitionFinished;
    private readonly object _startStopLock = new object();
    private readonly object _resultLock = new object();
    /// <summary>
    /// Round number, incremented by Acquire under _resultLock; each reader compares the round it
    /// was triggered in against it before reporting.
    /// </summary>
    private int _round;

    public ParallelAcquisition(IEnumerable<IMeasurementUnit> measurementUnits)
    {
        // Materializes the sequence once so the count checks and the preparation see the same
        // units; an array is used as is.
        var enumerable = measurementUnits as IMeasurementUnit[] ?? measurementUnits.ToArray();
        if (!enumerable.Any())
            throw new ArgumentException($"This class supports a minimum of one unit! You specified {enumerable.Length} in parameter {nameof(measurementUnits)}!", nameof(measurementUnits));
        if (enumerable.Length > 20)
            throw new ArgumentException($"This class supports a maximum of 20 units! You specified {enumerable.Length} in parameter {nameof(measurementUnits)}!", nameof(measurementUnits));
        PrepareParallelAcquisition(enumerable);
    }

    /// <summary>
    /// Allocates one trigger, finished event, result slot, spawn event, exception slot and task per
    /// unit, then starts the tasks and blocks until every one has signalled that it is running.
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
                // A non-null token source is what Acquire and StopAcquisitionInternal treat as the
                // prepared state.
                _cancellationToken = new CancellationTokenSource();
                var sw = Stopwatch.StartNew();
                for (var i = 0; i < _tasks.Length; i++)
                {
                    // Copies the loop variable so each lambda keeps its own index.
                    var x = i;
                    _tasks[i] = Task.Factory.StartNew(() => SynchronizedRead(_units[x], _triggers[x], _results, x, _cancellationToken.Token),
                        TaskCreationOptions.LongRunning);
                }

                // Polls the spawn events without sleeping; after 30 seconds the TimeoutException
                // takes the catch path below.
                while (!_taskSpawnedWaitHandles.All(mre => mre.WaitOne(0)))
                {
                    if (sw.Elapsed > TimeSpan.FromSeconds(30))
                        throw new TimeoutException("Could not create measurement tasks within timeout!");
                }
            }
            catch (Exception)
            {
                // Leaves the instance unprepared, so a later Acquire throws
                // InvalidOperationException and Dispose returns early.
                _cancellationToken = null;
                throw;
            }
        }
    }

    /// <summary>
    /// A timeout of -1 ms makes WaitOne wait without limit.
    /// </summary>
    public ChannelScan[] Acquire() => Acquire(TimeSpan.FromMilliseconds(-1));

    public ChannelScan[] Acquire(TimeSpan timeout)
    {
        lock (_startStopLock)
        {
            try
            {
                if (_cancellationToken == null) throw new InvalidOperationException("Parallel measurement has not been prepared. Please call PrepareParallelAcquisition() before using this method!");

                lock (_resultLock)
                {
                    // Bumped before the triggers fire, so every reader released by this call reads
                    // the new round.
                    _round++;
                }

                // Both kinds of event are reset before triggering; otherwise a completion left
                // from the previous round would release the wait at once.
                _readingComplete.Reset();

                foreach (var finished in _acquisitionFinished)
                {
                    finished.Reset();
                }

                foreach (var afinput in _triggers)
                {
                    afinput.Set();
                }

                // On timeout, the message names every unit whose finished event is still unset.
                if (!_readingComplete.WaitOne(timeout))
                {
                    ThrowTimeoutException();
                }

                // A failure in any reader during this round fails the whole call, bundling every
                // recorded exception.
                if (_exceptions.Any(e => e != null))
                {
                    throw new AggregateException(_exceptions.Where(e => e != null));
                }

                // Returns a copy so the next round, which writes into the same shared array,
                // cannot change what the caller holds. An uninitialized unit is skipped and leaves
                // null in its slot.
                var newResults = new ChannelScan[_results.Length];
                Array.Copy(_results, newResults, _results.Length);

                return newResults;
            }
            finally
            {
                // Clears errors on every exit path, throws included, so they are not reported
                // again in a later round; after Dispose the array is null.
                if (_exceptions != null)
                    for (int i = 0; i < _exceptions.Length; i++)
                    {
                        _exceptions[i] = null;
                    }
            }
        }
    }

    private void ThrowTimeoutException()
    {
        var names = new List<string>();

        for (int i = 0; i < _results.Length; i++)
        {
            if (!_acquisitionFinished[i].WaitOne(0))
            {
                names.Add(_units[i].Name);
            }
        }

        throw new TimeoutException("Measurement timed out for measurement unit(s): " + string.Join(",", names));
    }

    /// <summary>
    /// Cancels first, then sets every trigger so that readers blocked in WaitOne wake, see the
    /// cancellation and return.
    /// </summary>
    private void StopAcquisitionInternal()
    {
        lock (_startStopLock)
        {
            try
            {
                if (_cancellationToken == null)
                    return;

                _cancellationToken.Cancel();

                foreach (var afinput in _triggers)
                {
                    afinput.Set();
                }

                lock (_resultLock)
                {
                    // Nulled under the result lock, the same lock readers take before writing
                    // results.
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
    /// Loop for one unit: it marks itself spawned, waits for a trigger, reads with up to 3 retries,
    /// then reports under the result lock.
    /// </summary>
    private void SynchronizedRead(IMeasurementUnit unit, AutoResetEvent trigger, ChannelScan[] results, int index, CancellationToken cancellationToken)
    {
        var stopWatch = new Stopwatch();

        while (!cancellationToken.IsCancellationRequested)
        {
            ChannelScan data = null;
            // -1 matches no round, so a failure before the round is read reports nothing.
            var round = -1;
            try
            {
                _taskSpawnedWaitHandles[index].Set();

                if (trigger.WaitOne())
                {
                    // Reads the round set by the Acquire call that fired this trigger.
                    round = Volatile.Read(ref _round);

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    if (unit.IsInitialized)
                    {
                        stopWatch.Restart();
                        Logger.Trace(nameof(ParallelAcquisition), $"Starting measurement for {unit.Name}");
                        data = unit.ReadWithRetries(true, out _, 3);
                        stopWatch.Stop();
                        Logger.Trace(nameof(ParallelAcquisition), $"Finished measurement for {unit.Name} after {stopWatch.ElapsedMilliseconds}ms");
                    }
                    else
                    {
                        Logger.Trace(nameof(ParallelAcquisition), $"Skipping measurement for {unit.Name} because it is not initialized!");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error while reading unit \"{unit.Name}\": {e.GetWellFormatedExceptionTree()}");

                lock (_resultLock)
                {
                    // Only errors from the current round are kept; a late failure from a timed-out
                    // round is dropped.
                    if (round == _round)
                        _exceptions[index] = e;
                }
            }
            finally
            {
                lock (_resultLock)
                {
                    // A reader finishing after its round has ended reports nothing into the next
                    // round.
                    if (round == _round)
                    {
                        _acquisitionFinished[index].Set();

                        if (results != null)
                        {
                            results[index] = data;
                        }

                        // The reader that completes the set releases Acquire. With 3 units, for
                        // example, the third to finish sees all three events set.
                        if (_acquisitionFinished.All(mre => mre.WaitOne(0)))
                        {
                            _readingComplete.Set();
                        }

                        Logger.Trace(nameof(ParallelAcquisition), $"Finished all measurements!");
                    }
                }
            }
        }
    }

    public void Dispose() => StopAcquisitionInternal();

    /// <summary>
    /// Finalization also stops the readers if Dispose was never called.
    /// </summary>
    ~ParallelAcquisition()
    {
        Dispose();
    }
}
