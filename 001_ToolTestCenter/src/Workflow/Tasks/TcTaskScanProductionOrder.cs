/*
 * Declares the task ScanProductionOrderId and adds nothing to the behaviour it inherits from
 * TcTaskDelivery.
 */
using CALREFEN.Driver.Spectrometer;
using Tool.TestCenter.Core;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("ScanProductionOrderId")]
    public class TcTaskScanProductionOrder : TcTaskDelivery
    {
    }
}
