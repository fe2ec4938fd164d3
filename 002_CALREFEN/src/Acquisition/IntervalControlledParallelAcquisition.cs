/*
 * Runs parallel acquisitions repeatedly on a timer. Each tick of an IntervalActionHelper calls
 * ParallelAcquisition.Acquire with the stored timeout, raises DataAcquired and counts the run. It
 * stops once the requested count is reached, and a count of zero runs until stopped. An exception
 * from a tick is raised through AcquisitionError rather than leaving the timer callback. Acquire
 * runs the same path synchronously: it sets a flag so ticks also collect results, starts the timer
 * and waits on a ManualResetEvent with the start/stop lock released, then returns the collected
 * list or rethrows a captured tick error.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CALREFEN.Acquisition
{
    public class IntervalControlledParallelAcquisition : IDisposable
    {
        #region Fields

        private ParallelAcquisition _parallelAcquisition;
        private IntervalActionHelper _intervalTimer;
        private TimeSpan _timeout;
        private uint _numberOfAcquisitions;
        private int _actualNumberOfAcquisitions;

        private List<ChannelScan[]> _results;

        /// <summary>
        /// Upper bound checked by Acquire; it also keeps the int cast of the list capacity in
        /// range.
        /// </summary>
        private uint _maximumSynchronousAcquisitions = 10000u;
        /// <summary>
        /// While true, OnIntervalElapsed stores each result in _results, and on an error it saves
        /// the exception and stops so that Acquire can rethrow it.
        /// </summary>
        private bool _synchronousOperation;
        private Exception _synchronousOperationException;

        private readonly object _startStopLock = new object();
        /// <summary>
        /// Reset at each start and set at each stop; both waiting methods block on it.
        /// </summary>
        private readonly ManualResetEvent _acquisitionFinished = new ManualResetEvent(false);

        #endregion Fields

        #region Constructors

        public IntervalControlledParallelAcquisition(IEnumerable<IMeasurementUnit> measurementUnits)
        {
            _parallelAcquisition = new ParallelAcquisition(measurementUnits);
        }
        #endregion Constructors

        #region Events

        public event DataAcquired DataAcquired;

        public event AcquisitionError AcquisitionError;

        #endregion Events

        #region Methods

        public void BeginAcquisitionWithInterval(TimeSpan interval, uint numberOfAcquisitions = 0)
        {
            // A timeout of -1 ms equals Timeout.InfiniteTimeSpan and is passed on as the
            // per-acquisition timeout.
            BeginAcquisitionWithInterval(interval, TimeSpan.FromMilliseconds(-1), numberOfAcquisitions);
        }

        public void BeginAcquisitionWithInterval(TimeSpan interval, TimeSpan timeout, uint numberOfAcquisitions = 0)
        {
            lock(_startStopLock)
            {
                _timeout = timeout;
                _numberOfAcquisitions = numberOfAcquisitions;
                _actualNumberOfAcquisitions = 0;

                // Reset before the timer is enabled, so a stop from the first tick cannot be
                // cleared afterwards.
                _acquisitionFinished.Reset();
                // The fields set above are read by OnIntervalElapsed, so they must be in place
                // before the timer is enabled.
                _intervalTimer = new IntervalActionHelper(interval, OnIntervalElapsed);
                _intervalTimer.IsEnabled = true;
            }
        }

        public List<ChannelScan[]> Acquire(TimeSpan interval, TimeSpan timeout, uint numberOfAcquisitions)
        {
            lock (_startStopLock)
            {
                try
                {
                    _synchronousOperation = true;
                    // The check runs after the flag is set, so the finally block still clears the
                    // flag on this throw; for example, 10000 passes and 10001 throws before any
                    // timer starts.
                    if (numberOfAcquisitions > _maximumSynchronousAcquisitions)
                        throw new ArgumentException($"The number of synchronous acquisitions must be smaller or equal to {_maximumSynchronousAcquisitions}!", nameof(numberOfAcquisitions));

                    // Preallocated for the expected count; OnIntervalElapsed appends to it while
                    // the flag is set.
                    _results = new List<ChannelScan[]>((int)numberOfAcquisitions);

                    BeginAcquisitionWithInterval(interval, timeout, numberOfAcquisitions);
                    // Waits with the start/stop lock released, so StopAcquisition from another
                    // thread can end this run.
                    Monitor.Exit(_startStopLock);
                    try
                    {
                        WaitUntilAcquisitionComplete();
                    }
                    finally
                    {
                        Monitor.Enter(_startStopLock);
                    }

                    // A tick error in synchronous mode is rethrown here even though it was also
                    // raised as an AcquisitionError event.
                    if (_synchronousOperationException != null)
                        throw _synchronousOperationException;

                    return _results;
                }
                finally
                {
                    // Cleared so that later asynchronous runs neither collect results nor capture
                    // errors.
                    _results = null;
                    _synchronousOperation = false;
                    _synchronousOperationException = null;
                }
            }
        }

        public void WaitUntilAcquisitionComplete()
        {
            WaitUntilAcquisitionComplete(TimeSpan.FromMilliseconds(-1));
        }

        public void WaitUntilAcquisitionComplete(TimeSpan timeout)
        {
            // The WaitOne result is discarded, so the caller cannot tell a timed-out wait from a
            // finished run.
            _acquisitionFinished?.WaitOne(timeout);
        }

        public void StopAcquisition()
        {
            lock (_startStopLock)
            {
                StopAcquisitionInternal();
            }
        }

        private void StopAcquisitionInternal()
        {
            _intervalTimer?.Finish(false); // never wait.. we are maybe in the event handler
            // With the field cleared, a second stop skips the timer and only sets the event again.
            _intervalTimer = null;
            // Releases Acquire and any WaitUntilAcquisitionComplete callers.
            _acquisitionFinished?.Set();
        }

        private void OnIntervalElapsed()
        {
            try
            {
                var result = _parallelAcquisition.Acquire(_timeout);
                DataAcquired?.Invoke(this, new DataAcquiredArgs(result));

                // The count rises only after DataAcquired returns, so an exception from a handler
                // skips the count and is reported as an acquisition error.
                _actualNumberOfAcquisitions++;
                if (_synchronousOperation)
                    _results.Add(result);

                // For example, with a count of 3 the third successful tick stops the timer; a
                // count of 0 never matches, so ticks continue until StopAcquisition.
                if (_numberOfAcquisitions > 0 && _actualNumberOfAcquisitions == _numberOfAcquisitions)
                    StopAcquisitionInternal();
            }
            catch (Exception e)
            {
                // because of Sychronous Operation.... the result will be returned as exception and it will also be raised as event.
                if(_synchronousOperation)
                {
                    _synchronousOperationException = e;
                    StopAcquisitionInternal();
                }

                // In asynchronous mode the timer is not stopped here, so later ticks still run
                // after an error.
                AcquisitionError?.Invoke(this, new AcquisitionErrorArgs(e));
            }
        }

        #region IDisposable

        
        ~IntervalControlledParallelAcquisition()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // Stops the timer before releasing the parallel acquisition that its ticks call into.
            StopAcquisition();
            _parallelAcquisition?.Dispose();
            _parallelAcquisition = null;
        }
        #endregion IDisposable
        #endregion Methods
    }
}
