/*
 * Shared base for workflow tasks. The constructor takes the database identifier from the task's
 * TaskName attribute. InitializeDataContext stores the context and runs InitializeProperties,
 * which calls the overridable InitializeParameters hook and prepares filter-changer settings for
 * the current test block. Subclasses implement ExecuteOperations and may override the protocol
 * initial test data hook. Logging contexts, localization keys, result-file prefixes and
 * quality-data-store saving come from helpers that reach the workflow controller through
 * TestCenterTestManager.Instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math.Film.FFT;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.AppController.Composable;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Core.ProductionDatabase;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow.Tasks
{
    public abstract class TcCenterTaskBase : ITcTask
    {
        public abstract TcTaskResult ExecuteOperations();

        public string Description => DatabaseIdentifier.ToLocalizableText().ToString();
        public bool UsedAsDeveloperTask { get; set; } = false;
        /// <summary>
        /// Fetched from the workflow controller on every access; null when there is no manager or
        /// controller.
        /// </summary>
        public TcQualityDataStore TcQualityDataStore => GetWorkflowController()?.TcQualityDataStore;
        public bool NavigateForwardWithDelay { get; set; } = false;
        protected GeneralDataContext DataContext { get; set; }

        #region Public properties

        /// <summary>
        /// Execution control object for task execution
        /// The Wpf GUI process task execution and control using <see cref="TaskExecutionControl"/>.
        /// </summary>
        public virtual IExecutionControl TaskExecutionControl { get; protected set; } = new ExecutionControl();

        #endregion Public properties

        protected TcCenterTaskBase()
        {
            // Reads attributes of the runtime type, so a subclass's TaskName applies. Inherited
            // attributes are included, but only the exact TaskNameAttribute type matches, and the
            // first one found wins.
            DatabaseIdentifier = GetType().GetCustomAttributes(true)
                .Where(a => a.GetType() == typeof(TaskNameAttribute))
                .Select(a => a as TaskNameAttribute)
                .FirstOrDefault()?.Name;

            if (string.IsNullOrEmpty(DatabaseIdentifier))
            {
                // Here DefaultContext falls back to the type name, because no identifier was
                // found.
                LogWarn($"No DatabaseIdentifier found for task: {GetType()}");
            }
        }

        public virtual void OnResetData()
        {
            LogInfo($"Reset results");
        }

        public static void ResetTestResults(ITestData testData)
        {
            // Only Value is cleared, and only on double and string results; other result types
            // keep their values.
            if (testData == null) return;

            foreach (var testResult in testData.TestResultsList)
            {
                if (testResult is DoubleTestResult doubleTestResult)
                {
                    doubleTestResult.Value = null;
                }

                if (testResult is StringTestResult stringTestResult)
                {
                    stringTestResult.Value = null;
                }
            }
        }

        /// <summary>
        /// Protected so that subclasses can record entries; nothing in this base class adds to it.
        /// </summary>
        protected List<string> _loggedParameters = new List<string>();

        /// <summary>
        /// Resets the list of already logged parameters of the task.
        /// This is necessary if the task parameters are reset.
        /// </summary>
        public void ResetLoggedParameters()
        {
            _loggedParameters.Clear();
        }

        #region Public Methods
        /// <summary>
        /// Provides data access to the application controller.
        /// </summary>
        public ITestCenterApplicationController TestCenterApplicationController { get; set; }

        /// <summary>
        /// Falls back to 0 when no application controller is assigned.
        /// </summary>
        protected int RequiredFilterChangers => TestCenterApplicationController?.FilterChangerManager.RequiredFilterChanger() ?? 0;
        public virtual ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // The base hook returns null, so the list overload adds nothing unless a subclass
            // supplies test data.
            return null;
        }

        public virtual void TryGetProtocolInitialTestData(TestBlockInfo testBlock, List<ITestData> listTestData)
        {
            var testData = TryGetProtocolInitialTestData(testBlock);
            // Skips null and any object the list already Contains, so repeated calls add the same
            // test data once.
            if (testData != null && !listTestData.Contains(testData))
            {
                listTestData.Add(testData);
            }
        }

        public void InitializeDataContext(GeneralDataContext dataContext)
        {
            DataContext = dataContext;
            // The bool result of InitializeProperties is discarded here.
            InitializeProperties();
        }
        
        protected virtual bool InitializeProperties()
        {
            TestBlockInfo testBlockInfo = DataContext.GetCurrentTestBlock();

            // Without a current block, neither parameters nor filter-changer settings are
            // prepared.
            if (testBlockInfo == null)
                return false;

            string specName = testBlockInfo.SpecName;

            // Runs even when specName is null or empty. The result only chooses the log level
            // below: info when a name exists or initialization succeeded, a warning otherwise.
            bool succes = InitializeParameters(specName);

            if (!string.IsNullOrEmpty(specName))
            {
                LogInfo("Used TestSpec name=" + specName);
            }
            else if (succes)
            {
                LogInfo($"Unknown TestSpec name for test block {testBlockInfo.TestBlockIdFull}");
            }
            else
            {
                LogWarn($"Unknown TestSpec name for test block {testBlockInfo.TestBlockIdFull}");
            }

            // Runs whether or not parameter initialization succeeded.
            TestCenterApplicationController?.FilterChangerManager.PrepareFilterChangerSettingsForReference(testBlockInfo);

            return succes;
        }

        /// <summary>
        /// Initialize complex parameters of spec data or other data provider if the task has complex parameters in spec or config data.
        /// </summary>
        /// <returns></returns>
        public virtual bool InitializeParameters(string specName)
        {
            return true;
        }

        /// <summary>
        /// Returns the error message that belongs to the error with the number errorNo.
        /// </summary>
        /// <param name="errorNo"></param>
        /// <returns></returns>
        public virtual LocalizableText GetLocalizableErrorMsg(TcTaskErrorNumber errorNo)
        {
            // The key is "Error" plus the enum name, e.g. NoProfilesFoundInTestSpec gives
            // ErrorNoProfilesFoundInTestSpec.
            return $"Error{errorNo}".ToLocalizableText();
        }

        public virtual string GetLocalizedActionMsg(TcTaskCurrentAction currentAction)
        {
            // Localizes the key that GetActionMsg builds. The lazy variants build the same
            // Action-prefixed key but defer localization, one of them adding extra info.
            return GetActionMsg(currentAction).Localize();
        }
        public virtual string GetActionMsg(TcTaskCurrentAction currentAction)
        {
            return "Action" + currentAction.ToString();
        }
        public virtual LazyLocalizationString GetLazyLocalizedActionMsg(TcTaskCurrentAction currentAction)
        {
            return new LazyLocalizationString(new LocalizableText($"Action{currentAction}"));
        }

        public virtual LazyLocalizationString GetLazyLocalizedActionMsg(TcTaskCurrentAction currentAction, string info)
        {
            return new LazyLocalizationString(new LocalizableText($"Action{currentAction}", info));
        }

        public void LogInfo(string message, string context = null)
        {
            // All four log methods use DefaultContext when no context is passed.
            if (context == null)
                context = DefaultContext;

            TcLog4NetWrapper.LogInfo(message, context);
        }

        public void LogWarn(string message, string context = null)
        {
            if (context == null)
                context = DefaultContext;

            TcLog4NetWrapper.LogWarn(message, context);
        }

        public void LogError(string message, string context = null)
        {
            if (context == null)
                context = DefaultContext;

            TcLog4NetWrapper.LogError(message, context);
        }

        public void LogError(System.Exception e, string context = null)
        {
            if (context == null)
                context = DefaultContext;
            TcLog4NetWrapper.LogError(e, context);
        }

        /// <summary>
        /// The type name is used when no TaskName attribute supplied an identifier.
        /// </summary>
        string DefaultContext => DatabaseIdentifier ?? GetType().Name;

        public string DatabaseIdentifier { get; protected set; }

        protected string GetReferencingServiceName()
        {
            // E.g. a task named CheckList yields CheckList_MeasurementExternalReference.
            return DatabaseIdentifier + "_MeasurementExternalReference";
        }
        #endregion Public Methods

        #region static filed
        /// <summary>
        /// Static, so every task shares one instance.
        /// </summary>
        public static readonly ProductionTaskService ProductionTaskServiceInstance = new ProductionTaskService();
        #endregion static filed

        #region Complete Test Completion

        /// <summary>
        /// Attempts to save the <see cref="TcQualityDataStore"/>.
        /// </summary>
        /// <param name="qualityDataStore"></param>
        /// <returns></returns>
        public static bool SaveQualityDataStore(IQualityDataStore qualityDataStore)
        {
            TestCenterWorkflowControllerBase workflowController = TestCenterTestManager.Instance?.GetWorkflowController();
            // False when there is no manager instance or controller; otherwise the controller's
            // own save result.
            return workflowController != null && workflowController.SaveQualityDataStore(qualityDataStore);
        }       
        #endregion Complete Test Completion

        #region Utility Methods       

        public string GetSetupValueAsString(string key)
        {
            // Null when no data context has been set.
            return DataContext?.GetSetupValueAsString(key);
        }

        public string GetParameterValueAsString(string key)
        {
            return DataContext?.GetParameterValueAsString(key);
        }
        public string GetEquipmentPathFromTestblock()
        {
            string configExternalReference = GetSetupValueAsString("ConfigXML");
            if (string.IsNullOrEmpty(configExternalReference))
                return null;

            // The setup value is combined with the local config directory; Path.Combine returns it
            // unchanged if it is already rooted.
            return Path.Combine(TestCenterTestManager.Instance.GetConfigDirLocal(), configExternalReference);
        }

        protected static TestCenterWorkflowControllerBase GetWorkflowController()
        {
            return TestCenterTestManager.Instance?.GetWorkflowController();
        }

        /// <summary>
        /// Result folder of the current device, as the workflow controller names it.
        /// </summary>
        protected static string GetHwDeviceDependentResultDir()
        {
            return GetWorkflowController()?.GetHwDeviceDependentResultDir();
        }

        public static double[] ShrinkY(double[] srcX, double startX, double endX, double[] srcY)
        {
            double[] ret = null;
            // Only the Y output of ShrinkInputRange for the startX to endX range is returned; the
            // X output is discarded.
            CalrefenFft.ShrinkInputRange(srcX, srcY, startX, endX, out _, out ret);
            return ret;
        }
        
        public string GetResultFilenameNamePrefix(System.DateTime dateTime)
        {
            // Without a serial number no prefix can be built.
            if (DataContext?.SerialNumber == null)
                return null;

            return GetResultFilenameNamePrefix(DataContext.SerialNumber.GetValueMinLength6(), dateTime, DataContext.ActiveDeviceProfile);
        }
        public static string GetResultFilenameNamePrefix(string deviceSerial, System.DateTime dateTime, string profile)
        {
            string serialNumber = SerialNumberModel.GetValueMinLength6(deviceSerial);
            string profileStr = string.IsNullOrEmpty(profile) ? "" : profile + "_";

            // The result has the form serial_profile_yyyyMMdd-HHmmss, or serial_yyyyMMdd-HHmmss
            // when the profile is empty. The serial passes through GetValueMinLength6.
            return $"{serialNumber}_{profileStr}{dateTime:yyyyMMdd-HHmmss}";
        }

        public static bool HasFailedResult(TcQualityDataStore qds)
        {
            if (qds == null)
                return false;

            // True if any result in any test data has Failed status; a null store gives false.
            return qds.TestDataList.Any(testData => testData.TestResultsList.Any(testResult => testResult.Status == TestStatus.Failed));
        }
        #endregion Utility Methods
    }
}
