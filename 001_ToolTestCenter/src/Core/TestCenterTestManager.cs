/*
 * Acts as the process-wide hub for TestCenter start-up and configuration: a lazily created
 * singleton holds the parsed TestCenter.ini data, the test-spec sheet reader and one workflow
 * controller per application mode. PrepareConfiguration drives a fixed start-up sequence,
 * reporting localized progress through a callback: resolve the local config directory, load the
 * equipment application controller, claim an instance slot, copy the global config tree once
 * across instances, load and merge the ini files, initialise the production task service outside
 * field-service mode, then read the test spec. Steps that touch shared files take a global mutex
 * from MultiInstanceHelper and release it in finally blocks. Most getters read TcIniData and
 * otherwise fall back to defaults under a per-user app-data TestCenter folder, creating
 * directories on demand. InstallUpdateStarted compares an update setup program with a local copy
 * and with the running program, and launches it when versions or sizes differ.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tool.TestCenter.AppController.Composable;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.Excel;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;
using CALREFEN.Exceptions;
using CALREFEN.Common.Constants;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.IO.INI;
using CALREFEN.Toolkit;
using CALREFEN.Common;
using CALREFEN.Babel;
using Tool.TestCenter.ViewModel;

namespace Tool.TestCenter.Core
{
    /// <summary>
    /// This class provides logic and information for all view models.
    /// </summary>
    public class TestCenterTestManager
    {
        // Instance
        private static TestCenterTestManager _instance;

        // Private Fields
        private DeliveryTestWorkflowController _deliveryTestWorkflowController;
        /// <summary>
        /// Each workflow controller is created on first access through its protected property, and
        /// GetWorkflowController hands out the one that matches ApplicationMode.
        /// </summary>
        private FieldServiceWorkflowController _fieldServiceWorkflowController;
        private ProductionWorkflowController _productionWorkflowController;

        /// <summary>
        /// Relative names below the app-data TestCenter folder: GetDirOrDefaultDir puts Log and
        /// ResultData directly under it, and Config, Backup and LastUpdate under an extra
        /// major.minor version folder.
        /// </summary>
        private const string _defaultLogDir = "Log";
        private const string _defaultConfigDirLocal = "Config";
        private const string _defaultResultDirLocal = "ResultData";
        private const string _defaultBackupDirLocal = "Backup";
        private const string _defaultLastUpdateDirLocal = "LastUpdate";
        /// <summary>
        /// Caches the major.minor string from GetApplicationVersionForDirectoryNames and stays null
        /// until the first call.
        /// </summary>
        private string _version;
        /// <summary>
        /// TestCenter.ini is the local ini in the local config directory; LoadTestCenterIni merges
        /// TestCenter_all.ini, read from the same directory, into it.
        /// </summary>
        private const string _fileNameTestCenterIni = "TestCenter.ini";
        private const string _fileNameTestCenterAllIni = "TestCenter_all.ini";

        /// <summary>
        /// Backing field for TestSpecDataProviderPathFull; null means the path is derived again on
        /// the next read.
        /// </summary>
        private string _testSpecDataProviderPathFull;

        /// <summary>
        /// The path to TestCenter testspec file with basic system configuration data to be used.
        /// </summary>
        public string TestSpecDataProviderPathFull
        {
            // On first read the path comes from the ini through GetLocalTestSpecPathFull and is
            // then cached, so later ini changes are not seen; assigning null through the setter
            // forces a fresh computation.
            get { return _testSpecDataProviderPathFull ?? (_testSpecDataProviderPathFull = GetLocalTestSpecPathFull()); }
            set { _testSpecDataProviderPathFull = value; }
        }

        /// <summary>Configuration (TestCenter.ini) data used for TestCenter configurability. Read-only</summary>
        public TestCenterConfigIniData TcIniData { get; private set; }

        // Private Fields

        private TestCenterApplicationMode? _applicationMode;

        /// <summary>
        /// Holds the local config directory once it is computed or set through SetConfigDirLocal;
        /// an empty string returned on failure is cached as well.
        /// </summary>
        private string _configDirLocal;

        /// <summary>
        /// Holds the region data provider which results of reading the testspec file
        /// </summary>
        private readonly TestCenterExcelSheetManager _testSpecDataExcelSheetManager = new TestCenterExcelSheetManager();

        public TestCenterTestManager()
        {
            // -1 is passed unchanged to App.MultiInstance.PrepareSlotHandling unless a caller sets
            // another index before PrepareConfiguration.
            PreferredSlotIndex = -1;
        }

        /// <summary>
        /// Returns the singleton instance of this object.
        /// </summary>
        public static TestCenterTestManager Instance

        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new TestCenterTestManager();
                            // Starts with a new, empty configuration container that
                            // LoadTestCenterIni fills later.
                            _instance.TcIniData = new TestCenterConfigIniData();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Created lazily without locking, on the first request for this mode's controller.
        /// </summary>
        protected DeliveryTestWorkflowController DeliveryTestWorkflowController
        {
            get
            {
                return _deliveryTestWorkflowController ?? (_deliveryTestWorkflowController = new DeliveryTestWorkflowController());
            }
        }

        protected FieldServiceWorkflowController FieldServiceWorkflowController
        {
            get
            {
                return _fieldServiceWorkflowController ?? (_fieldServiceWorkflowController = new FieldServiceWorkflowController());
            }
        }

        protected ProductionWorkflowController ProductionWorkflowController
        {
            get
            {
                return _productionWorkflowController ?? (_productionWorkflowController = new ProductionWorkflowController());
            }
        }

        /// <summary>
        /// Slot index handed to the multi-instance slot handling during PrepareConfiguration.
        /// </summary>
        public int PreferredSlotIndex { get; set; }

        /// <summary>
        /// Returns the current Application mode read from the connfiguration file (app.config).
        /// Must be  set to either "FieldService" or "DeliveryTest" or "Production".
        /// </summary>
        public TestCenterApplicationMode ApplicationMode
        {
            get
            {
                // The mode is resolved once and cached, so both the setter and an earlier
                // successful read skip the lookup below.
                if (_applicationMode != null)
                    return _applicationMode.Value;

                // The application settings give the starting value, which a machine-specific entry
                // in TestCenter.ini can replace.
                string appMode = TestCenterApplicationSettings.GetApplicationMode();
                LogInfo($"ApplicationMode used from app config='{appMode}'");

                // Before LoadTestCenterIni has run, only the app config decides; because the
                // result is cached, a read that early fixes the mode for the rest of the process
                // unless the setter is used.
                if (TcIniData.IsInitialized)
                {
                    var old = appMode;
                    // The app-config value is passed as the second argument, and the log line
                    // below is written only when the returned value differs from it.
                    appMode = TcIniData.GetApplicationModeByMachineName(Environment.MachineName, appMode);
                    if (appMode != old)
                        LogInfo($"ApplicationMode overwritten with value found in TestCenter.ini for MachineName={Environment.MachineName} => '{appMode}'");
                }

                // Matching is exact and case-sensitive against the enum names: 'Production'
                // matches, 'production' throws 'Invalid application mode', and an empty or
                // whitespace value throws 'Unknown application mode'. Nothing is cached when an
                // exception is thrown, so the next read tries again.
                if (string.IsNullOrWhiteSpace(appMode))
                    throw new Exception("Unknown application mode");
                else if (appMode.Equals(TestCenterApplicationMode.FieldService.ToString()))
                    _applicationMode = TestCenterApplicationMode.FieldService;
                else if (appMode.Equals(TestCenterApplicationMode.DeliveryTest.ToString()))
                    _applicationMode = TestCenterApplicationMode.DeliveryTest;
                else if (appMode.Equals(TestCenterApplicationMode.Production.ToString()))
                    _applicationMode = TestCenterApplicationMode.Production;
                else
                    throw new Exception($"Invalid application mode: '{appMode}'");                

                return _applicationMode.Value;
            }
            // After a set, reads return this value without consulting the app config or the ini.
            set { _applicationMode = value; }
        }

        /// <summary>
        /// Returns the local testspec w. system configuration data valid only for TestCenter testspecs
        /// </summary>
        /// <returns>Returns an ITestSpecProvider on success or NULL else.</returns>
        public ITestSpecDataProvider GetTestSpecDataProvider()
        {
            // The sheets are re-read only when nothing has been read yet, or when the configured
            // path differs case-insensitively from the one last read; otherwise the cached manager
            // is returned without touching the disk.
            if (_testSpecDataExcelSheetManager.Path2ExcelSheet == null ||
                (TestSpecDataProviderPathFull != null &&
                string.Compare(_testSpecDataExcelSheetManager.Path2ExcelSheet, TestSpecDataProviderPathFull, StringComparison.InvariantCultureIgnoreCase) != 0))
            {
                string pathTestSpec = TestSpecDataProviderPathFull;
                // A missing file returns null and leaves any previously read sheets in place, so a
                // later call with a valid path reads again.
                if (!File.Exists(pathTestSpec))
                {
                    LogError($"Testspec file not found: {pathTestSpec}");
                    return null;
                }

                _testSpecDataExcelSheetManager.ReadSheets(pathTestSpec);
            }

            // The sheet manager itself serves as the returned ITestSpecDataProvider.
            return _testSpecDataExcelSheetManager;
        }

        public TestCenterWorkflowControllerBase GetWorkflowController()
        {
            try
            {
                // Reading ApplicationMode throws for an empty or unknown mode; the catch logs the
                // message and the method returns null, so callers must handle null.
                switch (ApplicationMode)
                {
                    case TestCenterApplicationMode.FieldService: return FieldServiceWorkflowController;
                    case TestCenterApplicationMode.DeliveryTest: return DeliveryTestWorkflowController;
                    case TestCenterApplicationMode.Production: return ProductionWorkflowController;
                }
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }

            // Also reached if the mode is an enum value that none of the cases handles.
            return null;
        }

        #region PrepareConfiguration

        /// <summary>
        /// This method copies necessary files from network [ConfigDir-Directory] to local directory.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PrepareConfiguration(Action<string, int, bool> actionPrepare)
        {
            // delayMillis yields briefly after progress updates so the caller can process them,
            // and progressPercent keeps the last reported value so the catch block can report an
            // error at that position.
            int delayMillis = 1;
            int progressPercent = 5;
            try
            {
                actionPrepare("ViewStartUpPrepareConfigData_CheckLocalPath".Localize(), progressPercent, false);
                await Task.Delay(delayMillis);

                // GetDirOrDefaultDir returns an empty string when the directory cannot be created,
                // and that ends start-up here.
                if (GetConfigDirLocal() == "")
                {
                    actionPrepare("ViewStartUpPrepareConfigData_CheckLocalPath_Error".Localize(), progressPercent, false);
                    return false;
                }

                progressPercent = 10;
                actionPrepare("ViewStartUpPrepareConfigData_InitializeApplicationController".Localize(), progressPercent, false);
                // true makes the controller load and Init run under the global mutex; on failure
                // the error text is sent with true as the third callback argument and stays
                // visible for two seconds before false is returned.
                if (!TryInitializeApplicationController(true))
                {
                    actionPrepare("ViewStartUpPrepareConfigData_InitializeApplicationController_Error".Localize(), progressPercent, true);
                    await Task.Delay(2000);
                    return false;
                }

                await Task.Delay(delayMillis);

                bool useMutex = true;

                // Runs after the application controller is loaded, because slot handling receives
                // that controller.
                App.MultiInstance.PrepareSlotHandling(TestCenterApplicationController, PreferredSlotIndex);

                // When no further instance is allowed, the main view is told to exit with a
                // message that includes MaxInstanceCounter, and start-up stops without a progress
                // callback.
                if (!App.MultiInstance.TryIncrementInstanceCounter(useMutex))
                {
                    MainViewModel.Instance.MainViewForceExitMessage = string.Format(
                        "ViewStartUpPrepareConfigData_TooManyInstances_Error{0}".Localize(),
                        App.MultiInstance.MaxInstanceCounter);
                    MainViewModel.Instance.MainViewForceExit = true;
                    return false;
                }

                // If TcIniData is not yet initialised, GetSuppressCopyConfigDirGlobal returns
                // false, so on a first start the copy is attempted unless another instance has
                // already marked the configuration as copied.
                bool suppressCopy = GetSuppressCopyConfigDirGlobal();
                if (!suppressCopy && !App.MultiInstance.GetConfigAlreadyCopied(useMutex))
                {
                    progressPercent = 30;
                    actionPrepare("ViewStartUpPrepareConfigData_CheckStartUpPath".Localize(), progressPercent, false);
                    await Task.Delay(delayMillis);

                    // A missing global directory only logs a warning, and start-up continues with
                    // whatever files are already local.
                    if (CheckStartUpPath())
                    {
                        progressPercent = 40;
                        string srcDir = GetConfigDirGlobal();
                        string dstDir = GetConfigDirLocal();
                        // Copy progress is spread between 40 and 90 percent.
                        var resultCopy = CopyFromStartUpDirToLocal(actionPrepare, srcDir, dstDir, progressPercent, 90, delayMillis, useMutex);
                        await resultCopy;

                        // The task has already been awaited, so reading Result does not block.
                        if (!resultCopy.Result)
                        {
                            actionPrepare("ViewStartUpPrepareConfigData_CopyFile_Error".Localize(), progressPercent, true);
                            return false;
                        }
                    }
                    else
                    {
                        LogWarn("ViewStartUpPrepareConfigData_CheckStartUpPath_Error".Localize());
                    }
                }
                // The flag is also set when copying was suppressed or the global directory was
                // missing, so other instances skip the copy as well.
                App.MultiInstance.SetConfigAlreadyCopied(true, useMutex);

                progressPercent = 50;
                actionPrepare("ViewStartUpPrepareConfigData_LoadTestCenterIni".Localize(), progressPercent, false);
                await Task.Delay(delayMillis);

                // forceReload is true so the freshly copied ini is read; the TestCenter_all.ini
                // merge runs only when copying is not suppressed, judged by the value taken before
                // this reload.
                if (!LoadTestCenterIni(useMutex, true, !suppressCopy))
                {
                    actionPrepare("ViewStartUpPrepareConfigData_UpdateTestCenterIni_Error".Localize(), progressPercent, true);
                    return false;
                }

                // This is the method's first read of ApplicationMode, coming after the ini is
                // loaded so a machine-name entry can apply; a read made earlier elsewhere would
                // already have cached the mode.
                LogInfo($"ApplicationMode = {ApplicationMode}");

                if (ApplicationMode != TestCenterApplicationMode.FieldService)
                {
                    progressPercent = 80;
                    actionPrepare("ViewStartUpPrepareConfigData_LoadProductionDataBase".Localize(), progressPercent, false);

                    // Progress stays at 80 for the test-spec step below, while in field-service
                    // mode it stays at 50.
                    TcCenterTaskBase.ProductionTaskServiceInstance.Init(GetBackupDirLocal(), suppressCopy, useMutex);
                }

                actionPrepare("ViewStartUpPrepareConfigData_LoadTestSpec".Localize(), progressPercent, false);
                // The return value is ignored: a missing test spec is only logged, and start-up
                // still reports finished.
                GetTestSpecDataProvider();

                actionPrepare("ViewStartUpPrepareConfigData_Finished".Localize(), 100, false);
                await Task.Delay(delayMillis);
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and reported through the callback; if the callback
                // itself throws, that is swallowed so false is still returned.
                LogError(e.Message);
                try
                {
                    actionPrepare(e.Message, progressPercent, false);
                }
                catch (Exception)
                {
                }

                return false;
            }
        }

        /// <summary>
        /// Controller which shall be used (test equipment not specified)
        /// </summary>
        public virtual ITestCenterApplicationController TestCenterApplicationController { get; protected set; }

        private bool TryInitializeApplicationController(bool useMutex)
        {
            var tcAppManager = new TestCenterApplicationManager();
            try
            {
                // Cleared first so the outcome reflects only this attempt.
                TestCenterApplicationController = null;
                // With useMutex set, registration, loading and Init all run while the global mutex
                // is held, and the finally block releases it even when loading throws.
                Mutex globalMutex = useMutex ? MultiInstanceHelper.GetMutex() : null;
                try
                {
                    tcAppManager.RegisterSpecificApplication(App.ApplicationInfo);
                    string possibleError;
                    TestCenterApplicationController =
                        tcAppManager.LoadTestEquipmentOscx(out possibleError);
                    if (TestCenterApplicationController == null)
                    {
                        // When no equipment controller loads, only the error text is logged and a
                        // plain TestCenterApplicationController is used, so workflows can still
                        // run.
                        LogWarn(possibleError);
                        // Dummy controller for workflow tests w/o all tasks defined !
                        TestCenterApplicationController = new TestCenterApplicationController();
                    }

                    TestCenterApplicationController.Init();
                }
                finally
                {
                    MultiInstanceHelper.ReleaseMutex(globalMutex);
                }
            }
            catch (Exception e)
            {
                LogWarn(e.Message);
                // After an exception the result depends on tcAppManager.Root: true when it is
                // null, false otherwise.
                return tcAppManager.Root == null;
            }

            // The fallback above guarantees a controller at this point, so a run that completes
            // Init returns true.
            return TestCenterApplicationController != null;
        }

        /// <summary>
        /// recursive copy from network [ConfigDir-Directory] to local directory.
        /// </summary>
        /// <param name="actionPrepare"></param>
        /// <param name="srcDir"></param>
        /// <param name="dstDir"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="delay"></param>
        /// <param name="useMutex"></param>
        /// <returns>true if success, false else</returns>
        private async Task<bool> CopyFromStartUpDirToLocal(Action<string, int, bool> actionPrepare, string srcDir, string dstDir, int min, int max, int delay, bool useMutex)
        {
            // copy all subfiles
            int range = max - min;
            try
            {
                // The files of this directory are copied under the global mutex. The copied flag
                // is checked again inside the lock without taking the mutex a second time, so an
                // instance that finds the copy already done by another skips its own.
                Mutex globalMutex = useMutex ? MultiInstanceHelper.GetMutex() : null;
                try
                {
                    if (App.MultiInstance.GetConfigAlreadyCopied(false))
                    {
                        // nothing to copy
                        return true;
                    }

                    var directoryInfo = new DirectoryInfo(srcDir);
                    var files = directoryInfo.GetFiles();
                    // The per-file progress step is an integer share of the range. For example, a
                    // range of 50 over 7 files gives 7, so file n reports min + 7 × n and the
                    // seventh file reports 89. With more files than the range the step is 0 and
                    // progress stays at min, and each subdirectory starts again from min.
                    var stepCopy = files.Length == 0 ? 1 : range / files.Length;
                    var count = 1;
                    foreach (FileInfo file in files)
                    {
                        if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            string dstName = Path.Combine(dstDir, file.Name);
                            var copyText = new LocalizableText("ViewStartUpPrepareConfigData_CopyFile {0} {1} {2}", new object[] { file.Name, count, files.Length });
                            actionPrepare(copyText.Localize(), min + (stepCopy * count), false);
                            // An existing target has read-only cleared so that CopyTo with
                            // overwrite set to true can replace it.
                            if (CalrefenFile.Exists(dstName))
                            {
                                CalrefenFile.SetIsReadOnly(dstName, false);
                            }

                            file.CopyTo(dstName, true);
                            count++;
                        }
                    }
                }
                finally
                {
                    MultiInstanceHelper.ReleaseMutex(globalMutex);
                }

                // Subdirectories are walked after the mutex is released, and each recursive call
                // takes the mutex again for its own files. Hidden subdirectories are skipped, just
                // as hidden files are.
                var directory = new DirectoryInfo(srcDir);
                var directories = directory.GetDirectories();

                foreach (DirectoryInfo subdir in directories)
                {
                    if ((subdir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        string destSubDir = Path.Combine(dstDir, subdir.Name);
                        if (!Directory.Exists(destSubDir))
                        {
                            Directory.CreateDirectory(destSubDir);
                        }
                        // The recursive result is not checked: a subdirectory's IOException is
                        // logged inside that call, and this level still returns true.
                        await CopyFromStartUpDirToLocal(actionPrepare, subdir.FullName, destSubDir, min, max, delay, useMutex);
                    }
                }

                return true;
            }
            catch (IOException e)
            {
                // Only IOException is caught here; other exceptions propagate to the catch in
                // PrepareConfiguration.
                LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// check startup path ..not empty, ... exist ?
        /// </summary>
        /// <returns>true if exist</returns>
        private bool CheckStartUpPath()
        {
            // Uses the same global directory that PrepareConfiguration copies from, so the
            // existence test and the copy agree.
            string srcDir = GetConfigDirGlobal();
            LogInfo("TestCenter StartUp Path=" + srcDir);
            if (!Directory.Exists(srcDir))
            {
                LogError("TestCenter StartUp Path=" + srcDir + " not found.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Load tester configuration and start up initialization
        /// </summary>
        /// <returns>true if success</returns>
        internal bool LoadTestCenterIni(bool useMutex, bool forceReload, bool updateWithIniAll)
        {
            // Loading, creating defaults and merging all happen under the global mutex, so no
            // other instance using that mutex reads or writes TestCenter.ini in between; the
            // finally block releases it on every path.
            Mutex globalMutex = useMutex ? MultiInstanceHelper.GetMutex() : null;
            try
            {
                string pathTestCenterIni = GetLocalIniPathFull();
                // Without forceReload an already initialised ini stays in memory. With it, the
                // file is re-read when present; if the file is missing, the previous in-memory
                // data is kept.
                if (forceReload || !TcIniData.IsInitialized)
                {
                    if (CalrefenFile.Exists(pathTestCenterIni))
                    {
                        TcIniData.IniData = new FileIniDataParser().LoadFile(pathTestCenterIni);
                    }
                    else
                    {
                        LogWarn($"Missing file '{pathTestCenterIni}'");
                    }
                }

                // If nothing could be loaded, a default ini is built from the fallback getters and
                // saved as UTF-8, so the next start finds a file.
                if (!TcIniData.IsInitialized)
                {
                    TcIniData.IniData = new IniData();

                    TcIniData.TestSpecMinVersion = 1;
                    TcIniData.ResultLocalDir = GetResultDirLocal();
                    TcIniData.ConfigDirGlobal = GetConfigDirGlobal();

                    TcIniData.PersonnelNumberUri = GetPersonnelNumberUri();
                    TcIniData.ProductionOrdersUri = GetProductionOrdersUri();
                    TcIniData.EquipmentBaseDataUri = GetEquipmentBaseDataUri();
                    TcIniData.MaterialDataUri = GetMaterialDataUri();

                    TcIniData.SuppressCopyConfigDirGlobal = GetSuppressCopyConfigDirGlobal();
                    TcIniData.SuppressPrinterCheck = TcIniData.SuppressPrinterCheck;
                    TcIniData.AutoUpdate = TcIniData.AutoUpdate;

                    // Takes the name from GetLocalTestSpecPathFull, which falls back to its
                    // built-in file name when the ini gives none.
                    TcIniData.TestSpecFileNameWithoutPath = Path.GetFileName(GetLocalTestSpecPathFull());

                    new FileIniDataParser().SaveFile(pathTestCenterIni, TcIniData.IniData, Encoding.UTF8);
                }

                // TestCenter_all.ini is read from the local config directory, and a missing file
                // only logs a warning.
                if (updateWithIniAll)
                {
                    string pathTestCenterAllIni = Path.Combine(GetConfigDirLocal(), _fileNameTestCenterAllIni);
                    if (!CalrefenFile.Exists(pathTestCenterAllIni))
                    {
                        LogWarn($"Missing file '{pathTestCenterAllIni}'");
                    }
                    else
                    {
                        IniData iniDataAll = new FileIniDataParser().LoadFile(pathTestCenterAllIni);
                        IniData iniDataActual = TcIniData.IniData;

                        foreach (SectionData section in iniDataAll.Sections)
                        {
                            if (!iniDataActual.Sections.ContainsSection(section.SectionName))
                            {
                                iniDataActual.Sections.AddSection(section.SectionName);
                            }
                            foreach (var key in section.Keys)
                            {
                                // Every key from TestCenter_all.ini overwrites the local value,
                                // except AutoUpdate, SuppressCopyConfigDir and
                                // SuppressPrinterCheck in section General (names compared
                                // case-insensitively), which keep their local values. For example,
                                // General/AutoUpdate is kept, but an AutoUpdate key in any other
                                // section is copied. Missing sections are added first.
                                if ((string.Compare(section.SectionName, "General", StringComparison.InvariantCultureIgnoreCase) != 0) ||
                                    ((string.Compare(key.KeyName, "AutoUpdate", StringComparison.InvariantCultureIgnoreCase) != 0) &&
                                    (string.Compare(key.KeyName, "SuppressCopyConfigDir", StringComparison.InvariantCultureIgnoreCase) != 0) &&
                                    (string.Compare(key.KeyName, "SuppressPrinterCheck", StringComparison.InvariantCultureIgnoreCase) != 0)))
                                {
                                    string val = iniDataAll[section.SectionName][key.KeyName];
                                    KeyData keyDataNew = new KeyData(key.KeyName);  // create new needed to remove comments internally
                                    keyDataNew.Value = val;
                                    iniDataActual[section.SectionName].SetKeyData(keyDataNew);
                                }
                            }
                        }

                        // The merged data is written back, so the local file keeps the shared
                        // values even on later starts that skip the merge.
                        new FileIniDataParser().SaveFile(pathTestCenterIni, TcIniData.IniData);
                    }
                }

                return true;
            }
            catch (IOException e)
            {
                LogError(e.Message);
                return false;
            }
            finally
            {
                MultiInstanceHelper.ReleaseMutex(globalMutex);
            }
        }

        public bool InstallUpdateStarted()
        {
            // Loads without forcing a re-read, so ini data already in memory is used as is; with
            // the mutex flag set, the load waits for other instances.
            LoadTestCenterIni(true, false, false);
            // An AutoUpdate value of false in the ini ends the check before the update path is
            // examined.
            if (!TcIniData.AutoUpdate)
            {
                LogInfo("Automatic update of program disabled.");
                // parameter in ini file overwrites automatic update
                return false;
            }

            string pathAuto = TcIniData.AutoUpdatePath;
            if (string.IsNullOrWhiteSpace(pathAuto) || !Directory.Exists(pathAuto))
            {
                LogWarn($"Path for automatic updates '{pathAuto}' is not accessible or does not exist");
                return false;
            }

            // search TestCenter(Setup).exe in pathAuto
            string searchFilePattern = "TestCenter*.exe";   // ={"TestCenter(Setup).exe", "TestCenter 1.1.0 Setup.exe", ...}
            DirectoryInfo srcDirInfo = new DirectoryInfo(pathAuto);
            // Exactly one match is needed: several matches only log a warning and no update runs,
            // and none logs a warning as well.
            FileInfo[] files = srcDirInfo.GetFiles(searchFilePattern);  // good for multiple entries
            if (files.Length > 1)
            {
                LogWarn($"Setup program for automatic update not unique ({Path.Combine(pathAuto, searchFilePattern)})");

            }
            else if (files.Length == 1)
            {
                try
                {
                    FileInfo file = files[0];
                    string setupSrcPath = file.FullName;
                    string setupSrcName = file.Name;
                    string pathLastUpdate = GetLastUpdateDirLocal();
                    string setupDestPath = Path.Combine(pathLastUpdate, setupSrcName);
                    FileVersionInfo fviSrc = FileVersionInfo.GetVersionInfo(setupSrcPath);
                    // if the local path for last update not exists or version differs
                    bool updateFilesProcessed = CalrefenFile.Exists(setupDestPath) == false;
                    // check, if program must be launched
                    bool mustLaunch = false;

                    // if a setup program exists, we must compare it
                    if (!updateFilesProcessed)
                    {
                        LogInfo($"Setup program '{setupDestPath}' already exists locally.");

                        FileVersionInfo fviDest = FileVersionInfo.GetVersionInfo(setupDestPath);
                        // The local copy counts as outdated when its file version or product
                        // version string differs case-insensitively from the update program's.
                        updateFilesProcessed = String.Compare(fviDest.FileVersion, fviSrc.FileVersion, StringComparison.InvariantCultureIgnoreCase) != 0 ||
                            String.Compare(fviDest.ProductVersion, fviSrc.ProductVersion, StringComparison.InvariantCultureIgnoreCase) != 0;
                        if (!updateFilesProcessed)
                        {
                            // check the file sizes of the existing and the new installation program
                            FileInfo fiExist = new FileInfo(setupDestPath);
                            // When versions are equal, a size difference both refreshes the local
                            // copy and forces a launch, because the comparison with the running
                            // program further down would otherwise find nothing to do.
                            updateFilesProcessed = fiExist.Length != file.Length;
                            mustLaunch = updateFilesProcessed; // launch setup program, since versions are unchanged but differ in file sizes
                            if (updateFilesProcessed)
                            {
                                LogInfo($"Local and update setup program have the same version ({fviDest.ProductVersion}) but different sizes ({fiExist.Length} != {file.Length}).");
                            }
                        }
                        else
                        {
                            LogInfo($"Version of local setup program ({fviDest.ProductVersion}) differs from update version ({fviSrc.ProductVersion}).");
                        }
                    }

                    if (updateFilesProcessed)
                    {
                        DirectoryInfo di = new DirectoryInfo(pathLastUpdate);
                        // The whole LastUpdate directory is removed and the entire update
                        // directory is copied in recursively, not only the setup program.
                        // GetLastUpdateDirLocal has created the directory, so the delete has
                        // something to remove, and CopyDirectory creates it again.
                        di.Delete(true);//delete directory with all subdirectories and files
                        CopyDirectory(pathAuto, pathLastUpdate, "*.*", true);
                        LogInfo($"Setup program '{setupSrcName}' copied from '{pathAuto}'to '{pathLastUpdate}'.");
                    }

                    if (!mustLaunch)
                    {
                        // check the file and product version of the currently running program
                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(
                            Assembly.GetExecutingAssembly().Location);
                        string versionRunning =
                            $"{fvi.FileMajorPart}.{fvi.FileMinorPart}.{fvi.FileBuildPart}.{fvi.FilePrivatePart}";
                        mustLaunch = String.Compare(versionRunning, fviSrc.FileVersion, StringComparison.InvariantCultureIgnoreCase) != 0;
                        if (mustLaunch)
                        {
                            LogInfo($"File version of setup program ({fviSrc.FileVersion}) differs from current program version ({versionRunning}).");
                        }
                        else
                        {
                            mustLaunch =
                                String.Compare(fviSrc.ProductVersion, fvi.ProductVersion, StringComparison.InvariantCultureIgnoreCase) != 0;
                            if (mustLaunch)
                            {
                                LogInfo($"Product version of setup program ({fviSrc.ProductVersion}) differs from current program version ({fvi.ProductVersion}).");
                            }
                        }
                    }

                    if (mustLaunch)
                    {
                        var startInfo = new ProcessStartInfo(setupDestPath);
                        startInfo.UseShellExecute = false;
                        // The arguments go to the setup program as written, including an
                        // Update.log path in the application log directory; with UseShellExecute
                        // false the program is started directly, with LastUpdate as its working
                        // directory.
                        startInfo.Arguments = "/i // /passive /l* \"" + Path.Combine(GetApplicationLogDir(), "Update.log") + "\" LAUNCH_EXE=1";
                        startInfo.WorkingDirectory = pathLastUpdate;
                        if (Process.Start(startInfo) != null)
                        {
                            LogInfo($"Run: \"{setupDestPath}\" {startInfo.Arguments}");
                            // true tells the caller that an update process was started.
                            return true;
                        }

                        // Falls through to the final false when Process.Start returns no process.
                        LogError($"Error starting: \"{setupDestPath}\" {startInfo.Arguments}");
                    }
                    else
                    {
                        LogInfo($"Update with '{setupDestPath}'not necessary (version {fviSrc.ProductVersion} is already installed).");
                    }
                }
                catch (Exception e)
                {
                    LogError(e.Message);
                }
            }
            else
            {
                LogWarn($"Did not find any setup program ('{searchFilePattern}') in '{pathAuto}'.");
            }

            // false covers every path that starts no setup process, including errors logged in the
            // catch.
            return false;
        }
        #endregion PrepareConfiguration

        #region Public Functions

        /// <summary>
        /// Copies the files that match fileMask and, when recursive is set, every subdirectory,
        /// since subdirectory names are not filtered by the mask. CopyTo without overwrite throws
        /// if a target file already exists, and InstallUpdateStarted avoids this by deleting the
        /// target directory first.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destinationDir, string fileMask, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles(fileMask))
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                file.CopyTo(targetFilePath);
                // remove readonly, to ensure we can delete it later
                if (file.Attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    // Only the copy loses its ReadOnly attribute; the source file keeps it.
                    File.SetAttributes( targetFilePath, File.GetAttributes(targetFilePath)& ~FileAttributes.ReadOnly );
                }
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, fileMask, true);
                }
            }
        }

        #endregion Public Functions


        public string GetApplicationVersionForDirectoryNames()
        {
            if (_version == null)
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(
                    (Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(typeof(CALREFEN.Framework))).Location);
                _version = $"{fvi.FileMajorPart}.{fvi.FileMinorPart}";
            }

            return _version;
        }

        public int GetTestSpecMinVersion()
        {
            if (!TcIniData.IsInitialized)
                return 0;
            // Returns 0 before the ini is loaded; otherwise the stored value is converted with
            // Convert.ToInt32.
            return Convert.ToInt32(TcIniData.TestSpecMinVersion);
        }

        public bool GetSuppressCopyConfigDirGlobal()
        {
            // false until the ini is loaded, which is what lets the first start copy the global
            // configuration.
            return TcIniData.IsInitialized && TcIniData.SuppressCopyConfigDirGlobal;
        }

        public string GetResultDirGlobal()
        {
            // Returned exactly as stored in the ini, possibly null, with no default value and no
            // directory creation, unlike the local variants.
            return TcIniData.ResultGlobalDir;
        }

        public string GetResultDirLocal()
        {
            // ResultLocalDir from the ini takes precedence; otherwise the unversioned default
            // under app data is used. The directory is created if it is missing.
            return GetDirOrDefaultDir(TcIniData.ResultLocalDir, _defaultResultDirLocal, false);
        }

        public string GetChecklistDirGlobal()
        {
            // Taken from the ini as is, possibly null.
            return TcIniData.CheckListDir;
        }

        public string GetConfigDirGlobal()
        {
            // The ini value takes precedence; otherwise the default from the settings is used,
            // with the version folder appended.
            return TcIniData.ConfigDirGlobal ?? GetDefaultConfigDirGlobal();
        }

        /// <summary>
        /// Returns the local config directory (TestCenter\Config folder in the local user path)
        /// </summary>
        /// <returns></returns>
        public string GetConfigDirLocal()
        {
            // Always the versioned default under app data unless SetConfigDirLocal has been
            // called; the ini cannot change it, because TestCenter.ini is itself located in this
            // directory.
            return _configDirLocal ?? (_configDirLocal = GetDirOrDefaultDir(null, _defaultConfigDirLocal, true));
        }

        /// <summary>
        /// Sets the local Config directory without reading from settings or ini file
        /// </summary>
        /// <param name="configDirLocal"></param>
        public void SetConfigDirLocal(string configDirLocal)
        {
            // Also moves the local ini and test-spec paths, which are built from this directory;
            // the directory is not created here.
            _configDirLocal = configDirLocal;
        }

        public string GetBackupDirLocal()
        {
            return GetDirOrDefaultDir(null, _defaultBackupDirLocal, true);
        }

        public string GetLastUpdateDirLocal()
        {
            return GetDirOrDefaultDir(null, _defaultLastUpdateDirLocal, true);
        }

        public string GetLocalIniPathFull()
        {
            return Path.Combine(GetConfigDirLocal(), _fileNameTestCenterIni);
        }

        public string GetDefaultConfigDirGlobal()
        {
            // The settings value, or otherwise a built-in share path, with the major.minor version
            // folder appended.
            return Path.Combine(TestCenterApplicationSettings.GetConfigDirGlobal() ?? $@"\\configserver.example\share\Quality Data\Software\TestCenter_Config",
                GetApplicationVersionForDirectoryNames());
        }

        /// <summary>
        /// A non-empty fullPath is used as given; otherwise the path is
        /// TestCenter\&lt;major.minor&gt;\&lt;name&gt; or TestCenter\&lt;name&gt; under the
        /// app-data folder. A missing directory is created, and any failure is logged and returns
        /// an empty string, which PrepareConfiguration checks for.
        /// </summary>
        public string GetDirOrDefaultDir(string fullPath, string defaultPathRelative, bool withVersionDir)
        {
            try
            {
                string dirBasePath;

                if (!string.IsNullOrEmpty(fullPath))
                {
                    dirBasePath = fullPath;
                }
                else
                {
                    if (withVersionDir)
                    {
                        dirBasePath = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "TestCenter",
                            GetApplicationVersionForDirectoryNames(), defaultPathRelative);
                    }
                    else
                    {
                        dirBasePath = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "TestCenter",
                            defaultPathRelative);
                    }
                }

                if (!Directory.Exists(dirBasePath))
                    Directory.CreateDirectory(dirBasePath);
                return dirBasePath;
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// The host of the SPC data web services from the application settings, else the quality database host.
        /// </summary>
        private static string SpcDataServiceHost => TestCenterApplicationSettings.GetSpcDataServiceHost() ?? "https://quality-db.example";

        public string GetPersonnelNumberUri()
        {
            // Each service URI comes from the ini when it is set; otherwise it is the SPC service
            // host plus a fixed path.
            return TcIniData.PersonnelNumberUri ??
                            $"{SpcDataServiceHost}/Database/PD_Export_PersonnelNumberByUserName";
        }

        public string GetProductionOrdersUri()
        {
            return TcIniData.ProductionOrdersUri ?? $"{SpcDataServiceHost}/Database/VELTEVIK_SAP_ProductionOrders";
        }

        public string GetEquipmentBaseDataUri()
        {
            return TcIniData.EquipmentBaseDataUri ?? $"{SpcDataServiceHost}/Database/VELTEVIK_SAP_EquipmentData";
        }
        public string GetMaterialDataUri()
        {
            return TcIniData.MaterialDataUri ?? $"{SpcDataServiceHost}/Database/VELTEVIK_SAP_MaterialData";
        }

        public List<string> GetAdminUserNames()
        {
            // Never null: an empty list when the ini has no admin user names.
            return TcIniData.UserNamesList ?? new List<string>();
        }

        public bool HasCurrentUserAdminPrivileges()
        {
            // An empty list gives false. Otherwise the workflow controller's Operator is compared
            // case-insensitively with each name, and which controller is used depends on
            // ApplicationMode.
            List<string> userNames = GetAdminUserNames();
            if (userNames == null)
                return false;
            var workflowController = GetWorkflowController();

            foreach (var name in userNames)
            {
                if (name.Equals(workflowController.Operator, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Get the path to the local testspec file
        /// </summary>
        /// <returns></returns>
        public string GetLocalTestSpecPathFull()
        {
            // The ini's file name is used once IniData exists; if IniData is missing or the name
            // is empty, a built-in file name is used instead, always inside the local config
            // directory.
            string fileNameWithoutPath = TcIniData.IniData != null ? TcIniData.TestSpecFileNameWithoutPath : "";
            if (string.IsNullOrEmpty(fileNameWithoutPath))
            {
                fileNameWithoutPath = "testspecs_2308-196_TestCenter.tcsf";
            }
            return Path.Combine(GetConfigDirLocal(), fileNameWithoutPath);
        }

        public double? GetNotOlderInDaysWarning()
        {
            return TcIniData.NotOlderInDaysWarning;
        }

        public double? GetNotOlderInDaysError()
        {
            return TcIniData.NotOlderInDaysError;
        }

        public bool GetSuppressCheckNotOlderInDays()
        {
            // The age checks are suppressed only when neither a warning limit nor an error limit
            // is configured.
            return (GetNotOlderInDaysWarning() == null) && (GetNotOlderInDaysError() == null);
        }

        /// <summary>
        /// Backup old testspec file und copy the new one
        /// </summary>
        /// <param name="srcTestSpecPathFull">complete path to new testspec file or null, if nothing should be copied</param>
        public void BackupAndCopyTestspec(string srcTestSpecPathFull)
        {
            // A null or empty path means there is nothing to import, and a missing source throws
            // before any ini or file is changed.
            if (string.IsNullOrEmpty(srcTestSpecPathFull))
                return;

            if (!CalrefenFile.Exists(srcTestSpecPathFull))
                throw new FileNotFoundException(srcTestSpecPathFull);

            try
            {
                // The silent import runs before any start step has read TestCenter.ini.
                LoadTestCenterIni(true, false, false);
                // The import goes into the local config directory under the source's own file
                // name.
                var pathTestConfig = GetConfigDirLocal();
                var fileInfoSource = new FileInfo(srcTestSpecPathFull);
                string fileNameWithoutPath = fileInfoSource.Name;
                string pathTestSpecInConfigDir = Path.Combine(pathTestConfig, fileNameWithoutPath);
                LogInfo($"Testspec import from '{srcTestSpecPathFull}' to '{pathTestSpecInConfigDir}' started.");
                if (CalrefenFile.Exists(pathTestSpecInConfigDir))
                {
                    // The import is skipped only when the source is the very file already in the
                    // config directory (paths compared case-insensitively) and the lengths match;
                    // a same-named file from elsewhere is always backed up and replaced.
                    if (string.Compare(srcTestSpecPathFull, pathTestSpecInConfigDir, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        var fileInfoDest = new FileInfo(pathTestSpecInConfigDir);
                        if (fileInfoSource.Length == fileInfoDest.Length)
                        {
                            LogInfo("Testspecs seem to be identical. Import aborted.");
                            return;
                        }
                    }

                    LogInfo("Create backup before import.");

                    // Backups go to a folder named after the current time in yyyyMMdd-HHmmss
                    // format, under the versioned Backup directory.
                    string backupPath = Path.Combine(
                        GetBackupDirLocal(), CalrefenDateTime.Now.ToString("yyyyMMdd-HHmmss"));
                    LogInfo("Backup directory=" + backupPath);
                    if (!Directory.Exists(backupPath))
                    {
                        Directory.CreateDirectory(backupPath);
                    }

                    string pathSpecBackup = Path.Combine(backupPath, fileNameWithoutPath);
                    CalrefenFile.Copy(pathTestSpecInConfigDir, pathSpecBackup);
                    LogInfo($"Backup of testspec '{pathTestSpecInConfigDir}' in '{pathSpecBackup}'");

                    // Read-only is cleared before the delete, so a protected file can still be
                    // removed.
                    CalrefenFile.SetIsReadOnly(pathTestSpecInConfigDir, false);
                    CalrefenFile.Delete(pathTestSpecInConfigDir);
                    LogInfo($"Deleted old testspec '{pathTestSpecInConfigDir}'");
                }

                CalrefenFile.Copy(srcTestSpecPathFull, pathTestSpecInConfigDir);

                // Records the new file name in TestCenter.ini so GetLocalTestSpecPathFull finds it
                // on later starts; this instance's cached TestSpecDataProviderPathFull is not
                // reset.
                TcIniData.TestSpecFileNameWithoutPath = fileNameWithoutPath;
                new FileIniDataParser().SaveFile(GetLocalIniPathFull(), TcIniData.IniData);
                LogInfo("Testspec imported.");

                var suppressCopyConfigDirGlobal = GetSuppressCopyConfigDirGlobal();
                // When config copying is not suppressed, a later start may copy the global
                // directory over the imported file, so a warning is logged under the command-line
                // manager's context.
                if (suppressCopyConfigDirGlobal == false)
                {
                    TcLog4NetWrapper.LogWarn(
                        $"Maybe '{pathTestSpecInConfigDir}' will be overwritten because of 'SuppressCopyConfigDir' is set to 'false' in 'TestCenter.ini'", nameof(TestCenterCommandLineManager));
                }
            }
            catch (Exception e)
            {
                // Exceptions after the existence check are logged and not rethrown.
                LogError(e);
            }
        }

        public void CryptTestspec(string password, string pathToTestspecUncrypted, string pathToTestspecCrypted)
        {
            // Writes a password-protected encrypted zip to pathToTestspecCrypted that contains
            // only the unencrypted test spec.
            CALREFEN.Common.Utility.ZipUtility.CreateEncryptedZipFileFromFileList(pathToTestspecCrypted, password,
                new string[] { pathToTestspecUncrypted });
        }

        public string GetReferenceStandardBlack()
        {
            // Read from the application settings rather than from the ini.
            return TestCenterApplicationSettings.GetFileNameReferenceStandardBlack();
        }

        public bool GetSuppressPrinterCheck()
        {
            // false until the ini is loaded.
            return TcIniData.IsInitialized && TcIniData.SuppressPrinterCheck;
        }

        public bool HwDeviceMustBeSimulated
        {
            get
            {
                // Each simulation flag below is false, and each simulated string is null, until
                // the ini is loaded.
                return TcIniData.IsInitialized && TcIniData.HwDeviceMustBeSimulated;
            }
        }

        public bool FilterChangerMustBeSimulated
        {
            get
            {
                return TcIniData.IsInitialized && TcIniData.FilterChangerMustBeSimulated;
            }
        }

        public bool AteqPressureMustBeSimulated
        {
            get
            {
                return TcIniData.IsInitialized && TcIniData.AteqPressureMustBeSimulated;
            }
        }

        public string HwDeviceOscxConfigSimulated
        {
            get
            {
                if (TcIniData.IsInitialized == false)
                    return null;
                return TcIniData.HwDeviceOscxConfigSimulated;
            }
        }

        public string HwDeviceSapSimulated
        {
            get
            {
                if (TcIniData.IsInitialized == false)
                    return null;
                return TcIniData.HwDeviceSapSimulated;
            }
        }

        /// <summary>
        /// RalsaRo3000ETC: use <equipment>.ini instead of SpectrometerCharacterization.ini
        /// </summary>
        public bool UseEquipmentIni
        {
            get
            {
                return TcIniData.IsInitialized && TcIniData.UseEquipmentIni;
            }
        }

        public string HwDeviceSerialNumberSimulated
        {
            get
            {
                // Falls back to a fixed serial number when the ini is not loaded or has no value.
                if (TcIniData.IsInitialized == false || String.IsNullOrEmpty(TcIniData.HwDeviceSerialNumberSimulated))
                    return "0815";

                return TcIniData.HwDeviceSerialNumberSimulated;
            }
        }

        public string[] GetHwModuleSerialNumberSimulated(string deviceSerial, SpectralMeasurementChannelType channelType)
        {
            // Returns null before the ini is loaded; otherwise the ini lookup by device serial and
            // channel type decides.
            if (TcIniData.IsInitialized == false)
                return null;

            // First try: {HwDeviceSerial}_{ModuleType}
            string[] moduleSerials = TcIniData.GetHwModuleSerialNumberSimulated(deviceSerial, channelType);

            return moduleSerials;
        }

        public string FileNameSimulatedMeasurementData
        {
            get
            {
                if (TcIniData.IsInitialized == false)
                    return null;

                return TcIniData.FileNameSimulatedMeasurementData;
            }
        }

        public string GetApplicationLogDir()
        {
            // Unversioned, so logs such as the Update.log from InstallUpdateStarted stay in one
            // place across versions.
            return GetDirOrDefaultDir(null, _defaultLogDir, false);
        }

        // Logging
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// The log helpers tag messages with the class name unless a context is given.
        /// </summary>
        private static string DefaultContext => nameof(TestCenterTestManager);
        private static void LogInfo(string message, string context = null)
        {
            TcLog4NetWrapper.LogInfo(message, context ?? DefaultContext);
        }

        private static void LogWarn(string message, string context = null)
        {
            TcLog4NetWrapper.LogWarn(message, context ?? DefaultContext);
        }

        private static void LogError(string message, string context = null)
        {
            TcLog4NetWrapper.LogError(message, context ?? DefaultContext);
        }

        private static void LogError(Exception e, string context = null)
        {
            TcLog4NetWrapper.LogError(e, context ?? DefaultContext);
        }
    }
}
