/*
 * Declares the contract for one workflow task and the enums it speaks in. A task receives a
 * GeneralDataContext through InitializeDataContext and clears its state in OnResetData. It runs in
 * ExecuteOperations and reports a TcTaskResult, whose members range from Continue and Retry to
 * several Abort targets. TcTaskCurrentAction names what the task is doing, and
 * GetLocalizedActionMsg turns that into text. TcTaskErrorNumber holds fixed error codes. Each task
 * also exposes an execution control, its application controller and three log levels.
 */
using EvraFen.QualityData;
using CALREFEN.Common;
using CALREFEN.Babel;
using EvraFen;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Core;
using Tool.TestCenter.AppController.Composable;

namespace Tool.TestCenter.Workflow.Tasks
{
    public interface ITcTask
    {
        string DatabaseIdentifier { get; }
        string Description { get; }
        bool UsedAsDeveloperTask { get; set; }
        /// <summary>
        /// Only the getter is public; the setter is declared protected.
        /// </summary>
        bool NavigateForwardWithDelay { get; protected set; }

        void OnResetData();
        void InitializeDataContext(GeneralDataContext dataContext);
        string GetLocalizedActionMsg(TcTaskCurrentAction currentAction);
        TcTaskResult ExecuteOperations();

        IExecutionControl TaskExecutionControl { get; }
        ITestCenterApplicationController TestCenterApplicationController { get; set; }

        void LogError(string msg, string context = null);
        void LogWarn(string msg, string context = null);
        void LogInfo(string msg, string context = null);
    }

    /// <summary>
    /// Unknown is 0, so an unset result is Unknown rather than any outcome. The rest count up from
    /// 1: Continue is 1, Failed is 3 and UnhandledException is 11.
    /// </summary>
    public enum TcTaskResult
    {
        Unknown = 0,
        Continue,
        Retry,
        Failed,
        AbortAndNext,
        AbortAndPrevious,
        AbortAndRestart,
        AbortAndShutdown,
        AbortAndNewDevice,
        AbortAndSummaryPage,
        AbortAndBackToProfileSelection,
        UnhandledException,

        // Other names callers use for the members above.
        Success = Continue,
        /// <summary>
        /// Abort and AbortAndErrorResult both equal Failed (3), so separate case labels for them in
        /// one switch do not compile, and ToString may give any of the three names.
        /// </summary>
        Abort = Failed,
        AbortAndErrorResult = Failed
    }

    /// <summary>
    /// Values are explicit and grouped by range: 100s for hardware setup, 1000s for configuration,
    /// measurement and robot steps, 2000s for references, 3000 and 5000 for the last two. Source
    /// order does not follow the numbers; 1002 and 1003 come after 1006.
    /// </summary>
    public enum TcTaskCurrentAction
    {
        InitializingHwDevice = 100,
        DeInitializingHwDevice = 101,

        CreateFactoryBackup = 1000,
        LoadFactoryConfiguration = 1005,
        LoadAndSaveFactoryConfiguration = 1006,
        DeleteReferencesInProfileAndSetWhiteCertificate = 1002,
        ResetLampCounter = 1003,
        SetActiveProfile = 1010,
        RequestInputWhiteStandard = 1050,
        RequestInputPhotometricStandard = 1051,
        RequestInputBlackStandard = 1052,
        ExecuteMeasurementWhiteStandard = 1055,
        ExecuteMeasurementPhotometricStandard = 1056,
        ExecuteMeasurementBlackStandard = 1057,
        ExecutePhotometricCalculation = 1060,
        ExecutePhotometricCalculationFinished = 1061,
        ExecuteRobotMove = 1070,
        ExecuteRobotMoveWhiteStandard = 1071,
        ExecuteRobotMovePhotometricStandard = 1072,
        ExecuteRobotMoveBlackStandard = 1073,
        FindTestCasesInTestSpec = 1080,
        AppendTestCases = 1081,
        SavingConfigToDevice = 1090,
        SaveConfigToDeviceFinished = 1091,
        DeleteReferencesAndCertificatesInProfile = 2010,
        InitializingReferenceService = 2020,
        ExecutingReferenceService = 2030,
        SetUserShortCut = 2040,
        ExecutingProtocolUpdate = 3000,
        InputRequestIdChecklistStandard = 5000
    }

    /// <summary>
    /// SpectrometerDeviceNotAvailable is 5000, the same number as InputRequestIdChecklistStandard
    /// in the action enum; they are distinct types, so only casting to int mixes them.
    /// </summary>
    public enum TcTaskErrorNumber
    {
        //
        // reserved for system diagnostics within the range of 5000 - 5999
        //

        SpectrometerDeviceNotAvailable = 5000,
        DeviceInfoNotAvailable = 5001,
        CheckProfileCompatibilitySetFailed = 5002,

        GetTestModeFromTestSpec = 5005,

        GetProfilesFromTestSpec = 5010,
        NoProfilesFoundInTestSpec = 5011,
        LoadHwConfigurationFailed = 5012,
        CreateFactoryBackupFailed = 5013,
        SetActiveProfileFailed = 5014,
        DeleteReferencesInProfileAndSetWhiteCertificateFailed = 5015,

        RequestInputWhiteStandardFailed = 5050,
        ExecuteMeasurementWhiteStandardFailed = 5051,
        RequestInputPhotometricStandardFailed = 5055,
        ExecuteMeasurementPhotometricStandardFailed = 5056,
        RequestInputBlackStandardFailed = 5060,
        ExecuteMeasurementBlackStandardFailed = 5061,

        ExecutePhotometricCalculationFailed = 5065,

        SaveConfigToDeviceFailed = 5100,

        FindTestCasesInTestSpecFailed = 5150,
        AppendTestCasesFailed = 5152,

        CreateProtocolInitialFailed = 5155,

        ResetLampCounterFailed = 5200,

        InvalidMeasurement = 5300,
        UnsaveMeasurement = 5301,

        ReferenceMeasurementNotUsed = 5400,

        MaterialNumberNotSet = 5500,

        //
        // reserved for System.Testing within the range of 6000 - 6500
        //

        RobotMovementFailed = 6000
    }
}
