/*
 * Gate combining a manual reset event with a cancel flag: ResetBlocking closes it and clears the
 * flag, WaitOne blocks, and Set or ForceCancelRequest opens it. The event stays open until the
 * next ResetBlocking, so every later wait passes at once.
 */
using System.Threading;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.Component
{
    /// <summary>
    /// Implements <see cref="IExecutionControl"/>.
    /// </summary>
    public class ViewModelExecutionControl : IExecutionControl
    {
        private readonly ManualResetEvent _mre = new ManualResetEvent(false);
        private readonly object _lock = new object();
        private bool _forceCancelRequest = false;

        #region Lock Oper Basic Data

        public void ForceCancelRequest()
        {
            lock (_lock)
            {
                _forceCancelRequest = true;
                // Opening the gate under the same lock as the flag lets a released waiter read the
                // flag as already set.
                Set(); // release blocks in case executing
            }
        }

        public bool IsForceCancelRequest()
        {
            lock(_lock)
            {
                return _forceCancelRequest;
            }
        }

        public void ResetBlocking()
        {
            lock (_lock)
            {
                _forceCancelRequest = false;
                // Clears both under one lock so no cancel from a previous run survives into the
                // next.
                _mre.Reset();
            }
        }
        #endregion

        #region Lock Oper ManualResetEvent
        public void Set()
        {
            _mre?.Set();
        }

        public void WaitOne()
        {
            _mre?.WaitOne();
        }

        public void WaitOne(int millisecondsTimeout)
        {
            // The timeout's success value is discarded, so the caller cannot tell a timeout from a
            // release.
            _mre?.WaitOne(millisecondsTimeout);
        }
        #endregion
    }
}
