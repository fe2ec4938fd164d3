/*
 * Runs a streaming read on a measurement unit inside a background task, collecting each scan from
 * DataReadEvent and each error from ErrorEvent. A run ends when the cycle count is reached, an
 * error arrives, StopAccquisition is called, a timeout fires or the doAccquire predicate returns
 * false. Every BeginAcquisition overload leads to the instance method that takes an interval, a
 * cycle count and a predicate. Each call creates a new cancellation source and clears the
 * collected scans, but the error list is never cleared.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Acquisition
{
    public class DataAcquisition
    {
        public IMeasurementUnit MeasurementUnit { get; }

        public DataAcquisition(IMeasurementUnit measurementUnit)
        {
            MeasurementUnit = measurementUnit;
        }

        public Task<DataAcquisition> BeginAcquisition()
        {
            // The defaults are no interval, a limit of 1,000,000 cycles and no predicate, so the
            // task waits until it is cancelled or the cycle limit is reached.
            return BeginAcquisition((uint) 0, (uint) 1000000, null);
        }

        public Task<DataAcquisition> BeginAcquisition(Func<bool> doAccquire, TimeSpan timeSpan)
        {
            var futureResult = BeginAcquisition((uint) 0, (uint) 1000000, doAccquire);
            // This must follow BeginAcquisition, because that call replaces the cancellation
            // source the timeout is armed on.
            StopAccquisitionAfter(timeSpan);
            return futureResult;
        }

        public Task<DataAcquisition> BeginAcquisition(uint intervalMs, uint numberOfCycles, Func<bool> doAccquire)
        {
            _internalCancellationTokenSource = new CancellationTokenSource();
            // Because the token is passed to the Task, a cancellation before the delegate starts
            // marks the task Canceled instead of running it.
            var future = new Task<DataAcquisition>(() =>
            {
                // Now we can start the acquisition
                try
                {
                    _numberOfCycles = numberOfCycles;
                    _collectedData.Clear();
                    // The interval and cycle count reach the device only when it accelerates
                    // streaming in hardware; otherwise OnData alone enforces the cycle limit.
                    if (MeasurementUnit.IsStreamModeAcceleratedByHardware)
                    {
                        MeasurementUnit.StreamIntervalMs = intervalMs;
                        MeasurementUnit.StreamCycleCount = numberOfCycles;
                    }

                    // ErrorEvent is unsubscribed when the run ends, together with DataReadEvent.
                    MeasurementUnit.ErrorEvent += OnError;
                    // The handlers are attached before StartReading so that no early scan or error
                    // is missed.
                    MeasurementUnit.DataReadEvent += OnData;
                    MeasurementUnit.StartReading(ReadMode.Stream);

                    if (doAccquire != null)
                    {
                        // Checks the predicate about once per millisecond, and any cancellation
                        // signals the wait handle and breaks the loop.
                        while (doAccquire())
                            if (_internalCancellationTokenSource.Token.WaitHandle.WaitOne(1))
                                break;
                    }
                    else
                        _internalCancellationTokenSource.Token.WaitHandle.WaitOne();
                }
                finally
                {
                    // This block runs even if setup throws, so the handlers are detached and
                    // reading is stopped. A StopReading failure is only logged, so it cannot fault
                    // a normal run or replace an earlier exception.
                    MeasurementUnit.DataReadEvent -= OnData;
                    MeasurementUnit.ErrorEvent -= OnError;
                    try
                    {
                        MeasurementUnit.StopReading();
                    }
                    catch (Exception stopException)
                    {
                        Logger.Error("SingleStreamAccquisition", $"Error while stopping accquisition: {stopException.Message}");
                    }
                }

                return this;
            }, _internalCancellationTokenSource.Token);
            future.Start();
            return future;
        }

        /// <summary>
        /// Records the error, which Erros then exposes, and cancels the source to end the run.
        /// </summary>
        private void OnError(IComposable sender, DataServiceException error)
        {
            _accquisitionErrors.Add(error);
            _internalCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Valid only after BeginAcquisition has created the source, because until then the field
        /// is null.
        /// </summary>
        public void StopAccquisitionAfter(TimeSpan timespan)
        {
            _internalCancellationTokenSource.CancelAfter(timespan);
        }

        public void StopAccquisition()
        {
            // Detaches OnData at once so that no further scans are added while the task winds
            // down.
            MeasurementUnit.DataReadEvent -= OnData;
            _internalCancellationTokenSource.Cancel();
        }

        private void OnData(IComposable sender, ChannelScan data)
        {
            // For example, with numberOfCycles 5 the fifth scan triggers StopAccquisition, while
            // with 0 the check never matches and only cancellation or the predicate ends the run.
            _collectedData.Add(data);
            // If we have reached the number of requested cycles: Stop acquisition
            if (_collectedData.Count == _numberOfCycles && _numberOfCycles > 0)
                StopAccquisition();
        }

        private CancellationTokenSource _internalCancellationTokenSource;
        private uint _numberOfCycles;

        /// <summary>
        /// Reused across runs and cleared at the start of each run.
        /// </summary>
        private readonly System.Collections.Generic.List<ChannelScan> _collectedData = new System.Collections.Generic.List<ChannelScan>();
        private readonly System.Collections.Generic.List<Exception> _accquisitionErrors = new System.Collections.Generic.List<Exception>();

        /// <summary>
        /// Exposes the live list itself, not a copy.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<ChannelScan> CollectedData
        {
            get { return _collectedData; }
        }


        public System.Collections.Generic.IReadOnlyCollection<Exception> Erros
        {
            get { return _accquisitionErrors; }
        }

        public static Task<DataAcquisition> BeginAcquisition(IMeasurementUnit measurementUnit)
        {
            return new DataAcquisition(measurementUnit).BeginAcquisition();
        }

        public static Task<DataAcquisition> BeginAcquisition(IMeasurementUnit measurementUnit, uint intervalMs,
            uint numberOfCycles, Func<bool> doAccquire)
        {
            return
                new DataAcquisition(measurementUnit).BeginAcquisition(intervalMs, numberOfCycles, doAccquire);
        }

        public static Task<DataAcquisition> BeginAcquisition(IMeasurementUnit measurementUnit, uint intervalMs,
            uint numberOfCycles,
            Func<bool> doAccquire,
            TimeSpan timespan)
        {
            var dataAcquisition = new DataAcquisition(measurementUnit);
            var task = dataAcquisition.BeginAcquisition(intervalMs, numberOfCycles, doAccquire);

            // Armed right after the run is started, so the timeout is counted from this point.
            dataAcquisition.StopAccquisitionAfter(timespan);
            return task;
        }
    }
}
