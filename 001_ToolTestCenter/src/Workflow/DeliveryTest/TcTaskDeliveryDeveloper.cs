/*
 * Defines delivery-test tasks found by their TaskName. The example developer task shows a status
 * message, blocks the calling thread for 2000 ms and then continues. The abstract delivery base
 * returns Continue at once from its run.
 */
using System.Threading;
using System.Windows.Controls;
using Tool.TestCenter.Workflow.Tasks;
using UserControl = System.Windows.Controls.UserControl;

namespace Tool.TestCenter.Workflow.DeliveryTest
{

    /// <summary>
    /// This is an example for an developer task
    /// </summary>
    [TaskName("DT-Example.1")]
    public class TcExample1_DeveloperTaskDeliveryTest : TcTaskRegistrar
    {
        public TcExample1_DeveloperTaskDeliveryTest() { }

        public override TcTaskResult ExecuteOperations()
        {
            UILink.ShowStatusMessage("This is a DevelperTask inside DeliveryTest");
            Thread.Sleep(2000);
            return TcTaskResult.Continue;
        }
    }

    public abstract class TcTaskDelivery : TcCenterTaskBase
    {
        public TcTaskDelivery()
        {

        }

        public override TcTaskResult ExecuteOperations()
        {
            return TcTaskResult.Continue;
        }
    }

    /// <summary>
    /// No override here, so running this task returns Continue immediately through TcTaskDelivery.
    /// </summary>
    [TaskName("ScanTypePlateId")]
    public class TcTaskScanTypePlate : TcTaskDelivery
    {
        public TcTaskScanTypePlate()
        {
        }
    }
}
