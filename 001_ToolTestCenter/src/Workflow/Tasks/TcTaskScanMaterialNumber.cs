/*
 * Looks up material numbers for the test manager's current application mode through the test spec
 * data provider. ExecuteOperations does no work and returns Continue at once.
 */
using System.Collections.Generic;
using CALREFEN.Driver.Spectrometer;
using Tool.TestCenter.Core;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("ScanMaterialNumberId")]
    public class TcTaskScanMaterialNumber : TcTaskDelivery
    {
        #region Construction and Destruction

        #endregion

        #region Methods

        public override TcTaskResult ExecuteOperations()
        {
            return TcTaskResult.Continue;
        }

        public List<string> GetMaterialNumberList()
        {
            return TestCenterTestManager.Instance.
                GetTestSpecDataProvider().
                GetMaterialNumberListByApplicationMode(TestCenterTestManager.Instance.ApplicationMode, true);
        }

        #endregion
    }
}
