/*
 * Combines a force-cancel flag with blocking calls that callers reset, set and wait on, with or
 * without a timeout.
 */
namespace Tool.TestCenter.Workflow.Tasks
{
    public interface IExecutionControl
    {
        void ForceCancelRequest();
        bool IsForceCancelRequest();

        void ResetBlocking();
        void Set();
        void WaitOne();
        void WaitOne(int millisecondsTimeout);

    }
}
