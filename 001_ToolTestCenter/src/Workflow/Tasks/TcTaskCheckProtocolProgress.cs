/*
 * Registers the inherited TcTaskDelivery behavior under the task name CheckProtocolProgress,
 * adding nothing of its own.
 */
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("CheckProtocolProgress")]
    public class TcTaskCheckProtocolProgress : TcTaskDelivery
    {
        public TcTaskCheckProtocolProgress()
        {
        }
    }
}
