/*
 * Production mode workflow controller. Its task list starts with health checks and production
 * order and material scans and ends with a checklist, and new-device checks start at the
 * production order scan. DEL mode leaves out the TC-GEN.02 block and the component, equipment,
 * setup and equipment control tasks. Reset clears the whole shared data context along with the
 * quality data and the device.
 */
using System.Collections.Generic;
using Tool.TestCenter.Core;

namespace Tool.TestCenter.Workflow;

public class ProductionWorkflowController : TestCenterWorkflowControllerBase
{
    public ProductionWorkflowController()
    {
    }

    /// <summary>
    /// A new array is built on every read, so changes a caller makes to it are not kept.
    /// </summary>
    public static string[] NonDeliveryTestblockIds => new[] { "TC-GEN.02", "CheckComponents", "EquipmentList", "CreateEquipmentControl" };

    public override TestCenterApplicationMode ApplicationMode => TestCenterApplicationMode.Production;

    public override void InitializeTaskListSpecial(TestCenterTestMode testMode)
    {
        var taskNames = new List<string>()
        {
            "EnvironmentHealthCheckCases",
            "ScanProductionOrderId",
            "ScanMaterialNumberId",
        };

        // Unknown is not DEL, so an Unknown run gets mode selection plus the full non-DEL task
        // set.
        if (testMode is TestCenterTestMode.Unknown)
        {
            taskNames.Add("SelectTestMode");
        }

        if (testMode is not TestCenterTestMode.DEL)
        {
            taskNames.Add("TC-GEN.02");
        }

        taskNames.AddRange(new []
        {
            "ScanTypePlateId",
            "CheckProtocolProgress",
            "ScanPersonnelNumber",
            "FindAndAppendTestCases",
        });

        if (testMode is not TestCenterTestMode.DEL)
        {
            taskNames.AddRange(new[]
            {
                "CheckComponents",
                "EquipmentList",
                "TestSetup",
                "CreateEquipmentControl"
            });
        }

        taskNames.Add("CheckList");
        AddTasksByName(taskNames);
    }

    public override string GetNextTestBlockTaskId()
    {
        if (DataContext.TestMode != TestCenterTestMode.Unknown)
        {
            return "TC-GEN.02";
        }

        return "SelectTestMode";

    }

    public override string GetStartCheckNewDeviceTaskId()
    {
        return "ScanProductionOrderId";
    }

    public override void OnResetData()
    {
        ResetQualityDataStore();
        IsAdditionalProfileCalibrationRequested = false;
        CollectedVersionInfos.Reset();
        DataContext.SpectrometerDevice?.DeInit();
        // Runs after the device is de-initialized. ClearData leaves the device reference in the
        // context.
        DataContext.ClearData();
    }
}
