namespace CALREFEN.Common.Acquisition
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Data;
    using Driver;
    using Driver.Exceptions;
    using Composables;
    using Logging;

    /// <summary>
    /// Collects stream scans from one unit until a count, a timeout, a predicate or a unit error
    /// stops it; a fresh token source is made for each run.
    /// </summary>
    public class DataAcquisition
    {
        private readonly List<ChannelScan> _collectedData = new List<ChannelScan>();
        private CancellationTokenSource _internalCancellationTokenSource;
        private uint _numberOfCycles;

        /// <summary>
        /// gets the hardware device to accquire data from
        /// </summary>
        public IMeasurementUnit MeasurementUnit { get; }

        /// <summary>
        /// gets all data that has been accquired
        /// </summary>
        public IReadOnlyCollection<ChannelScan> CollectedData => this._collectedData;

        /// <summary>
        /// gets all errors that occured during the accquisition
        /// </summary>
        public IReadOnlyCollection<Exception> Erros => _accquisitionErrors;

        private readonly List<Exception> _accquisitionErrors = new List<Exception>();

        public DataAcquisition(IMeasurementUnit measurementUnit)
        {
            MeasurementUnit = measurementUnit;
        }

        /// <returns>A task that is running during data accquisition.</returns>
        public Task<DataAcquisition> BeginAcquisition()
            => BeginAcquisition(0, (uint) 1e6, null);

        /// <param name="doAccquire">function that is evaluate before and after every scan, returning false causes the accquisition to be cancelled, set to null to allow any</param>
        /// <param name="timeSpan">cancels the accquisition after the given timespan</param>
        /// <returns>A task that is running during data accquisition.</returns>
        public Task<DataAcquisition> BeginAcquisition(Func<bool> doAccquire, TimeSpan timeSpan)
        {
            var task = BeginAcquisition(0, (uint) 1e6, doAccquire);
            // The timeout starts now, while the task may still be starting.
            this.StopAccquisitionAfter(timeSpan);

            return task;
        }

        /// <param name="intervalMs">interval between accquisitions</param>
        /// <param name="numberOfCycles">number of cycles, set to 0 to accquire infinitly</param>
        /// <param name="doAccquire">function that is evaluate before and after every scan, returning false causes the accquisition to be cancelled, set to null to allow any</param>
        /// <returns>A task that is running during data accquisition.</returns>
        public Task<DataAcquisition> BeginAcquisition(uint intervalMs, uint numberOfCycles, Func<bool> doAccquire)
        {
            // The token is also passed to the Task; if it is cancelled before the task starts, the
            // body never runs and the task is cancelled.
            _internalCancellationTokenSource = new CancellationTokenSource();
            var task = new Task<DataAcquisition>(
                () =>
                {
                    try
                    {
                        this._numberOfCycles = numberOfCycles;
                        this._collectedData.Clear();
                        // The interval and cycle count reach only units that stream in hardware;
                        // otherwise the interval is not applied here.
                        if (this.MeasurementUnit.IsStreamModeAcceleratedByHardware)
                        {
                            this.MeasurementUnit.StreamIntervalMs = intervalMs;
                            this.MeasurementUnit.StreamCycleCount = numberOfCycles;
                        }

                        this.MeasurementUnit.ErrorEvent += OnError;
                        this.MeasurementUnit.DataReadEvent += OnData;

                        this.MeasurementUnit.StartReading(CALREFEN.Composables.ReadMode.Stream);

                        if (doAccquire == null)
                        {
                            // With no predicate, this blocks until a stop, an error, the count
                            // being reached or a timeout cancels the token.
                            this._internalCancellationTokenSource.Token.WaitHandle.WaitOne();
                        }
                        else
                        {
                            while (doAccquire())
                            {
                                // Waits one millisecond per poll, so the predicate is checked
                                // about once a millisecond and a cancel is seen quickly.
                                if (_internalCancellationTokenSource.Token.WaitHandle.WaitOne(1))
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        // Handlers are removed before StopReading, so late data and errors are no
                        // longer recorded.
                        this.MeasurementUnit.DataReadEvent -= OnData;
                        this.MeasurementUnit.ErrorEvent -= OnError;
                        //catching all exceptions for stop accquisition 
                        //because do we really want stop to throw an exception here?
                        try
                        {
                            // Stop failures are only logged, so that the task still returns its
                            // collected data.
                            this.MeasurementUnit.StopReading();
                        }
                        catch (Exception exception)
                        {
                            Logger.Error("SingleStreamAccquisition", $"Error while stopping accquisition: {exception.Message}");
                            //we ignore the exception and continue
                        }
                    }

                    return this;
                },
                _internalCancellationTokenSource.Token);

            task.Start();
            return task;
        }

        private void OnError(IComposable sender, DataServiceException error)
        {
            this._accquisitionErrors.Add(error);
            // Any unit error ends the run; errors are collected, not thrown.
            _internalCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// cancels the accquisition after the given timespan
        /// </summary>
        /// <param name="timespan"></param>
        public void StopAccquisitionAfter(TimeSpan timespan)
        {
            this._internalCancellationTokenSource.CancelAfter(timespan);
        }

        /// <summary>
        /// Stops this accquisition
        /// </summary>
        public void StopAccquisition()
        {
            // Data is unsubscribed at once so that no scans arrive after the count is reached.
            this.MeasurementUnit.DataReadEvent -= OnData;
            _internalCancellationTokenSource.Cancel();
        }

        private void OnData(IComposable sender, ChannelScan data)
        {
            // Scans are appended from the unit's event thread without locking.
            this._collectedData.Add(data);

            // Zero cycles means no limit; equality stops only once, when exactly that count is
            // reached.
            if (this._collectedData.Count == this._numberOfCycles && this._numberOfCycles > 0)
            {
                this.StopAccquisition();
            }
        }

        /// <param name="measurementUnit"></param>
        public static Task<DataAcquisition> BeginAcquisition(IMeasurementUnit measurementUnit)
        {
            return new DataAcquisition(measurementUnit).BeginAcquisition();
        }

        /// <param name="measurementUnit"></param>
        /// <param name="intervalMs">interval between accquisitions</param>
        /// <param name="numberOfCycles">number of cycles, set to 0 to accquire infinite</param>
        /// <param name="doAccquire">function that is evaluate before and after every scan, returning false causes the accquisition to be cancelled, set to null to allow any</param>
        public static Task<DataAcquisition> BeginAcquisition(IMeasurementUnit measurementUnit, uint intervalMs,
            uint numberOfCycles, Func<bool> doAccquire)
        {
            return new DataAcquisition(measurementUnit).BeginAcquisition(intervalMs, numberOfCycles, doAccquire);
        }

        /// <param name="measurementUnit"></param>
        /// <param name="intervalMs">interval between accquisitions</param>
        /// <param name="numberOfCycles">number of cycles, set to 0 to accquire infinite</param>
        /// <param name="doAccquire">function that is evaluate before and after every scan, returning false causes the accquisition to be cancelled, set to null to allow any</param>
        /// <param name="timespan">cancels the accquisition after the given timespan</param>
        public static Task<DataAcquisition> BeginAcquisition(IMeasurementUnit measurementUnit, uint intervalMs,
            uint numberOfCycles, Func<bool> doAccquire, TimeSpan timespan)
        {
            var dataacquisition = new DataAcquisition(measurementUnit);
            var task = dataacquisition.BeginAcquisition(intervalMs, numberOfCycles, doAccquire);
            dataacquisition.StopAccquisitionAfter(timespan);

            return task;
        }
    }
}
