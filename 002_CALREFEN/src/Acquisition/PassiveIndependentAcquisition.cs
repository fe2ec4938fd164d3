/*
 * Runs measurement units in stream mode and forwards their data and errors through its own events.
 * One long-running worker drains a queue of actions. Unit callbacks, removals, pauses and resumes
 * are all queued, so they touch the unit lists and raise events on that single worker thread.
 * Pause and resume block the caller until their queued task has run. Starting a unit saves its
 * current parameters and writes streaming settings, and stopping it restores the saved ones.
 * StartAcquisition must run first, because the other members use the lists, queue and token it
 * creates, and StopAcquisition nulls them again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;

namespace CALREFEN.Acquisition;

public class PassiveIndependentAcquisition : IAdvancedParallelAquisition
{
    public string Name { get; }
    private List<IMeasurementUnit> _measuringUnits;
    private List<IMeasurementUnit> _pausedMeasuringUnits;
    /// <summary>
    /// Parameters each unit had before it was started, restored by SafeStopReading.
    /// </summary>
    private Dictionary<IMeasurementUnit, UnitParameter> _oldUnitParameter;
    private TimeSpan _interval;
    private bool _useRawParameters;
    private uint _rawStreamCycleCount;
    private uint _rawStreamIntervalMs;
    private Task _task;
    private Thread _taskThread;
    private CancellationTokenSource _cts;
    private BlockingCollection<Action> _queue;
    private readonly Action<IList<UnitParameter>> _onUnitParametersChanged;

    public PassiveIndependentAcquisition(string name, Action<IList<UnitParameter>> onUnitParametersChanged = null)
    {
        Name = name;
        _onUnitParametersChanged = onUnitParametersChanged;
    }

    public event DataAcquired DataAcquired;
    public event ParallelAcquisitionError AcquisitionError;

    /// <summary>
    /// The first TimeSpan is ignored; only the interval drives the unit settings.
    /// </summary>
    public void StartAcquisition(TimeSpan _, TimeSpan interval, params IMeasurementUnit[] measurementUnits)
    {
        StartAcquisition(interval, false, 0, 0, measurementUnits);
    }

    public void StartAcquisitionRaw(uint streamCycleCount, uint streamIntervalMs, params IMeasurementUnit[] measurementUnits)
    {
        // Raw mode passes the stream cycle count and interval to each unit unchanged, and the
        // interval field stays zero.
        StartAcquisition(TimeSpan.Zero, true, streamCycleCount, streamIntervalMs, measurementUnits);
    }

    private void StartAcquisition(TimeSpan interval, bool useRawParameters, uint streamCycleCount, uint streamIntervalMs, params IMeasurementUnit[] measurementUnits)
    {
        _measuringUnits = new List<IMeasurementUnit>();
        _pausedMeasuringUnits = new List<IMeasurementUnit>();
        _oldUnitParameter = new Dictionary<IMeasurementUnit, UnitParameter>();

        _interval = interval;
        _useRawParameters = useRawParameters;
        _rawStreamCycleCount = streamCycleCount;
        _rawStreamIntervalMs = streamIntervalMs;
        _queue = new BlockingCollection<Action>();
        _cts = new CancellationTokenSource();

        foreach (var unit in measurementUnits)
        {
            // Units start on the calling thread before the worker runs, so no queued work can
            // touch the lists yet.
            SafeStartReading(unit);
        }

        // The worker starts after the units, but the queue already exists, so events the units
        // raise meanwhile wait in it.
        _task = Task.Factory.StartNew(Process, _cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);

        // Reads parameters back after configuration, so the callback sees the values the units
        // applied.
        _onUnitParametersChanged?.Invoke(measurementUnits.Select(x => x.GetUnitParameter()).ToList());
    }

    public void StopAcquisition()
    {
        _cts.Cancel();

        // Skips the wait when the stop runs on the worker itself, for example from a queued
        // action, because the worker cannot wait for its own task.
        if (!ReferenceEquals(_taskThread, Thread.CurrentThread))
            _task.Wait();

        _taskThread = null;
        _cts = null;
        _queue = null;

        // Iterates a snapshot because SafeStopReading removes each unit from _measuringUnits.
        _measuringUnits.ToList().ForEach(x => SafeStopReading(x));

        _measuringUnits = null;
        _pausedMeasuringUnits = null;
        _oldUnitParameter = null;
        _interval = default(TimeSpan);
        _useRawParameters = false;
        _rawStreamCycleCount = 0;
        _rawStreamIntervalMs = 0;
    }

    public void RemoveMeasurementUnits(params IMeasurementUnit[] measurementUnits)
    {
        // Queued and not awaited; before start or after stop the queue is null and the call does
        // nothing.
        _queue?.Add(() =>
        {
            measurementUnits.ToList().ForEach(x => SafeStopReading(x));
        });
    }

    public int PauseAcquisition(params IMeasurementUnit[] measurementUnits)
    {
        // Only units that SafeStopReading actually removed, meaning those still measuring, enter
        // the paused list. The method returns 0 in every case.
        var pauseTask = new Task(() => _pausedMeasuringUnits.AddRange(measurementUnits.ToList().Where(SafeStopReading)), _cts.Token);
        // The task runs on the worker thread while the caller blocks in Wait until it finishes, or
        // directly when already called on the worker. If the queue is already null, nothing would run it.
        if (ReferenceEquals(_taskThread, Thread.CurrentThread))
            pauseTask.RunSynchronously();
        else
            _queue?.Add(pauseTask.RunSynchronously);

        pauseTask.Wait();

        return 0;
    }

    public void ResumeAcquisition(params IMeasurementUnit[] measurementUnits)
    {
        var resumeTask = new Task(() =>
        {
            // Units not in the paused list are ignored; each resumed unit is restarted with
            // freshly tuned parameters and leaves the paused list.
            measurementUnits.Where(_pausedMeasuringUnits.Contains).ToList().ForEach(x =>
                {
                    SafeStartReading(x);
                    _pausedMeasuringUnits.Remove(x);
                }
            );
            // Reports the parameters of all units measuring now, not only the resumed ones.
            _onUnitParametersChanged?.Invoke(_measuringUnits.Select(x => x.GetUnitParameter()).ToList());
        }, _cts.Token);
        if (ReferenceEquals(_taskThread, Thread.CurrentThread))
            resumeTask.RunSynchronously();
        else
            _queue?.Add(resumeTask.RunSynchronously);
        resumeTask.Wait();
    }

    private void Process()
    {
        // Holds the token source locally because StopAcquisition nulls _cts while this loop may
        // still be ending.
        var token = _cts;
        //Save the thread in which the task is running so that StopAcquisition does not cause a deadlock
        _taskThread = Thread.CurrentThread;
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Take blocks until an action arrives; cancellation makes it throw
                // OperationCanceledException, which ends the loop below.
                var task = _queue?.Take(token.Token);
                try
                {
                    task?.Invoke();
                }
                catch (Exception e)
                {
                    // A failing action is logged and the loop continues with the next one.
                    Logger.Error($"Queued acquisition action failed: {e}");
                }
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
           //Expected: operation was canceled
        }
        catch
        {
        }
        finally
        {
            token.Dispose();
        }
    }

    private void UnitOnDataRead(IComposable sender, ChannelScan data)
    {
        // Raised later on the worker thread, with one scan per event.
        _queue?.Add(() =>
        {
            var unit = (IMeasurementUnit)sender;

            DataAcquired?.Invoke(this, new DataAcquiredArgs(new[] { data }));
        });
    }

    private void UnitOnErrorEvent(IComposable sender, DataServiceException error)
    {
        _queue?.Add(() =>
        {
            var unit = (IMeasurementUnit)sender;
            // The failing unit is stopped and its old parameters restored before subscribers hear
            // of the error.
            SafeStopReading(unit);
            AcquisitionError?.Invoke(this, new ParallelAcquisitionErrorArgs(new Dictionary<IMeasurementUnit, Exception> { { unit, error } }));
        });
    }

    private void SafeStartReading(IMeasurementUnit unit)
    {
        // Registered before anything can throw, so the catch can undo the registration through
        // SafeStopReading.
        _measuringUnits.Add(unit);
        unit.DataReadEvent += UnitOnDataRead;
        unit.ErrorEvent += UnitOnErrorEvent;
        try
        {
            _oldUnitParameter.Add(unit, unit.GetUnitParameter());
            var parameter = unit.GetUnitParameter();
            // The interval is rounded to whole milliseconds, with 10 ms held back from the
            // measurement limit. For example, 1000 ms gives a limit of 990; 10 ms or less gives 0,
            // which keeps averages at 1.
            var interval = (uint)System.Math.Round(_interval.TotalMilliseconds);
            var maxMeasurementDuration = interval > 10 ? interval - 10 : 0;

            if (_useRawParameters)
            {
                parameter.StreamCycleCount = _rawStreamCycleCount;
                parameter.StreamIntervalMs = _rawStreamIntervalMs;
            }
            else if (parameter is GarmerioSpectralUnitParameter osup)
            {
                // Set All to Average 1 to reduce measurement duration to minimim
                void SetAvg(uint avg)
                {
                    osup.SampleMeasurementAverages = osup.SampleMeasurementAverages.Select(x => avg).ToArray();
                    osup.ModuleParameters.ForEach(x => x.Average.Value = avg);
                    unit.SetUnitParameter(osup);
                    // Re-reads the parameters after each write because the measurement duration is
                    // taken from what the unit reports.
                    parameter = osup = (GarmerioSpectralUnitParameter)unit.GetUnitParameter();
                }

                double PropagateMeasurementDurationMs(uint avg)
                {
                    var oldMeasurementDuration = osup.MeasurementDurationMs;
                    SetAvg(avg);
                    // Returns int.MaxValue when the duration did not change, which stops the
                    // search below.
                    return oldMeasurementDuration != osup.MeasurementDurationMs ? osup.MeasurementDurationMs : int.MaxValue;
                }

                // Increase average until we get close to the interval
                uint avg = 1;
                SetAvg(avg);
                // Probes avg+1 on each pass. With durations of 300, 600, 900 and 1200 ms for
                // averages 1 to 4 and a 990 ms limit, probes 2 and 3 pass, probe 4 fails, and avg
                // ends at 3.
                while (PropagateMeasurementDurationMs(avg + 1) < maxMeasurementDuration)
                {
                    avg++;
                }
                // The last probe left avg+1 applied, so the chosen average is written back.
                SetAvg(avg);

                osup.StreamIntervalMs = interval;
            }
            else if (parameter is GarmerioResistanceUnitParameter oop)
            {
                oop.StreamIntervalMs = interval;
            }
            else
            {
                // Parameters of any other type are neither configured nor started.
                Logger.Error($"Unsupported unit parameter type: {parameter.GetType()}");
                return;
            }

            unit.SetUnitParameter(parameter);

            unit.ApplyParameter();
            unit.StartReading(ReadMode.Stream);
        }
        catch (Exception)
        {
            // Any failure removes the unit and its handlers and restores the saved parameters.
            SafeStopReading(unit);
        }
    }

    private bool SafeStopReading(IMeasurementUnit unit)
    {
        // Returns false for units not being tracked, so a second stop returns without touching the
        // unit, and PauseAcquisition can filter on the result.
        if (!_measuringUnits.Remove(unit))
            return false;

        unit.DataReadEvent -= UnitOnDataRead;
        unit.ErrorEvent -= UnitOnErrorEvent;

        var parameter = _oldUnitParameter[unit];
        _oldUnitParameter.Remove(unit);

        // An exception here does not propagate, so callers that stop several units in a loop reach
        // all of them.
        try
        {
            unit.StopReading();
            unit.SetUnitParameter(parameter);
        }
        catch
        {
            //At this moment we do not care about any exceptions!
        }

        return true;
    }
}
