/*
 * Gives the workflow controller its delivery-test behaviour. It reports delivery test as its mode
 * and offers no follow-on test block. It starts each new-device check at the production order
 * scan, forces the DEL test mode before the base class returns the current test block, and builds
 * a fixed task list.
 */
using System.Collections.Generic;
using Tool.TestCenter.Core;

namespace Tool.TestCenter.Workflow
{
    public class DeliveryTestWorkflowController : TestCenterWorkflowControllerBase
    {
        public DeliveryTestWorkflowController()
        {
        }

        public override TestCenterApplicationMode ApplicationMode
        {
            get
            {
                return TestCenterApplicationMode.DeliveryTest;
            }
        }

        public override string GetNextTestBlockTaskId()
        {
            return string.Empty;
        }

        public override bool IsNextTestBlockAvailable()
        {
            return false;
        }

        public override string GetStartCheckNewDeviceTaskId()
        {
            return Constants.ScanProductionOrderId;
        }

        public override Tests.ProtocolCheck.TestBlockInfo GetCurrentTestBlock()
        {
            // The mode is set before the base call, so the base sees DEL whatever mode was set
            // earlier.
            DataContext.TestMode = TestCenterTestMode.DEL;
            return base.GetCurrentTestBlock();
        }

        public override void OnResetData()
        {
            // Clears quality data, version info, the extra profile calibration request and the
            // data context, so the next device does not inherit these values.
            ResetQualityDataStore();
            CollectedVersionInfos.Reset();

            IsAdditionalProfileCalibrationRequested = false;
            DataContext.ClearData();
        }

        public override void InitializeTaskListSpecial(TestCenterTestMode testMode)
        {
            List<string> taskList = new List<string>()
                {
                    Constants.EnvironmentHealthCheckCases,
                    Constants.ScanProductionOrderId,
                    Constants.ScanMaterialNumberId,
                };

            // With mode None, SelectTestMode lands fourth, between ScanMaterialNumberId and
            // ScanTypePlateId; with any other mode it is left out.
            if (testMode == TestCenterTestMode.None)
            {
                taskList.Add(Constants.SelectTestMode);
            }
            taskList.AddRange(new[]
                {
                    Constants.ScanTypePlateId,
                    Constants.CheckProtocolProgress,
                    Constants.ScanPersonnelNumber,
                    Constants.FindAndAppendTestCases, //MLIMECT-1671 FYI This is very important to turn to true!!! Test executions will works not correctly !!! Very bad retests and else TP Checks problems!
                    Constants.CheckList
                });


            AddTasksByName(taskList, false);
        }
    }
}
