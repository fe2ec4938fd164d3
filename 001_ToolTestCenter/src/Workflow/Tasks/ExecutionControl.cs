/*
 * Coordinates pausing and force-cancelling of a task. A manual-reset event, unsignalled at start,
 * blocks waiters until Set is called. A locked flag records a forced cancel, which also releases
 * waiters and cancels the shared token source.
 */
using System.Threading;

namespace Tool.TestCenter.Workflow.Tasks
{
    public class ExecutionControl : IExecutionControl
    {
        private readonly ManualResetEvent _mre = new ManualResetEvent(false);
        bool _forceCancelRequest = false;
        
        /// <summary>
        /// Static, so every instance shares one token source; ForceCancelRequest cancels it when
        /// one is set.
        /// </summary>
        public static CancellationTokenSource Cts { get; set; }

        public void ForceCancelRequest()
        {
            lock (_mre)
            {
                _forceCancelRequest = true;
                Set();
            }
            Cts?.Cancel();
        }

        public bool IsForceCancelRequest()
        {
            lock (_mre)
            {
                return _forceCancelRequest;
            }
        }

        public void ResetBlocking()
        {
            lock (_mre)
            {
                _forceCancelRequest = false;
                _mre.Reset();
            }
        }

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
            _mre?.WaitOne(millisecondsTimeout);
        }
    }
}
