/*
 * Drives the field service mode on top of the shared workflow controller base. It chooses the task
 * list and the next task ids, and it picks a test mode when none is set. GetCurrentTestBlock tries
 * SRV first and then SAT by writing DataContext.TestMode, so later calls see whichever mode first
 * gave a block. Reset and de-initialize both release the spectrometer device held in the shared
 * data context.
 */
using System.Collections.Generic;
using EvraFen.QualityData.Services;
using Tool.TestCenter.Core;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow;

public class FieldServiceWorkflowController : TestCenterWorkflowControllerBase
{
    private const string Path2ReferenceMeasurementHistory = "ReferenceMeasurementHistory";
    private const string Path2HwConfigsRelative = "FactoryHwConfigs";

    public FieldServiceWorkflowController()
    {
    }

    public override TestCenterApplicationMode ApplicationMode => TestCenterApplicationMode.FieldService;

    public override CALREFEN.Driver.ISpectrometerDevice SpectrometerDevice => DataContext.SpectrometerDevice;

    public override TestBlockInfo GetCurrentTestBlock()
    {
        if (DataContext.TestMode != TestCenterTestMode.Unknown)
        {
            return base.GetCurrentTestBlock();
        }

        // With no mode chosen, SRV is tried before SAT, and the mode that yields a block stays set
        // in DataContext. If neither yields one, the mode goes back to Unknown so the next call
        // tries both again.
        DataContext.TestMode = TestCenterTestMode.SRV;
        var block = base.GetCurrentTestBlock();
        if (block is null)
        {
            DataContext.TestMode = TestCenterTestMode.SAT;
            block = base.GetCurrentTestBlock();
            if (block is null)
            {
                DataContext.TestMode = TestCenterTestMode.Unknown;
            }
        }

        return block;
    }

    public override void InitializeTaskListSpecial(TestCenterTestMode testMode)
    {
        var taskNames = new List<string>()
        {
            "EnvironmentHealthCheckCases",
            "TC-GEN.01",
            "ResetLampCounter"
        };
        if (testMode is TestCenterTestMode.Unknown)
        {
            taskNames.Add("SelectTestMode");
        }

        taskNames.AddRange(new []
        {
            "TC-GEN.02",
            "FindAndAppendTestCases",
        });
        // SAT runs end with the equipment list. Every other mode, Unknown included, ends with
        // hardware device preparation.
        taskNames.Add(testMode == TestCenterTestMode.SAT ? "EquipmentList" : "PrepareHwDevice");
        AddTasksByName(taskNames);
    }

    /// <summary>
    /// Unlike the production controller, this reset does not call DataContext.ClearData. Material,
    /// serial and profile data therefore survive it, and only the quality data, version infos,
    /// device and calibration request flag are reset.
    /// </summary>
    public override void OnResetData()
    {
        ResetQualityDataStore();
        CollectedVersionInfos.Reset();
        DataContext.SpectrometerDevice?.DeInit();
        IsAdditionalProfileCalibrationRequested = false;
    }

    public override void DeInitialize()
    {
        if (DataContext.SpectrometerDevice is { IsInitialized: true })
        {
            DataContext.SpectrometerDevice.DeInit();
        }

        base.DeInitialize();
    }

    public override QualityDataFileService CreateQualityDataService()
    {
        return CreateQualityDataService(true);
    }

    public override string GetNextTestBlockTaskId()
    {
        // Once a mode is known the flow goes straight to the TC-GEN.02 block; otherwise it goes to
        // mode selection first.
        if (DataContext.TestMode != TestCenterTestMode.Unknown)
        {
            return "TC-GEN.02";
        }

        return "SelectTestMode";
    }

    public override string GetStartCheckNewDeviceTaskId()
    {
        return "TC-GEN.01";
    }
}
