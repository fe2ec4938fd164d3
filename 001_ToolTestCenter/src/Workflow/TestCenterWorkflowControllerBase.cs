/*
 * Drives a test-center wizard. It keeps an ordered list of test tasks and a cursor that navigation
 * moves forward and back, and it owns the per-device data context, the quality data record and the
 * service that writes that record. Subclasses supply the mode-specific tasks through
 * InitializeTaskListSpecial, which InitializeTaskList calls after adding an optional
 * slot-selection task and any developer tasks. CreateQualityDataStore builds a TcQualityDataStore
 * from the data context and the current test block, then either saves it at once or queues it
 * until FlushQualityDataStore writes every queued record under a mutex. The result directory, the
 * zip export and the test logger setup all derive from that record and the current test block, so
 * they depend on CreateQualityDataStore having run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.UI.Base;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using EvraFen.QualityData.Services;
using Tool.TestCenter.AppController.Composable;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Navigation;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow
{
    /// <summary>
    /// an implementation of this object should be used in App.xaml.cs
    /// </summary>
    public abstract class TestCenterWorkflowControllerBase
    {
        // Min. hours of Power-On for the Lamp Counter to be reset to 0.
        protected const double ResetLampCounterGreaterThanHoursDefault = 24;

        /// <summary>
        /// Set once in the constructor from the application version and copied into each new
        /// TcQualityDataStore as its DriverVersion.
        /// </summary>
        protected string _driverVersionAndBuildNumber;

        /// <summary>
        /// Last folder name of the path built by GetPath2ReferenceMeasurementHistory.
        /// </summary>
        private const string Path2ReferenceMeasurementHistory = "ReferenceMeasurementHistory";

        /// <summary>
        /// Used by GetDeliveryTestNotOlderInDays when the manager has no configured value, which
        /// gives a zero-length TimeSpan.
        /// </summary>
        private const double NotOlderThanDaysDefault = 0;

        /// <summary>
        /// list of ITcTask.
        /// can be initialized with initial test cases
        /// </summary>
        private readonly List<ITcTask> _tcTasks;

        /// <summary>
        /// Called by InitializeTaskList on an already cleared list, after the slot-selection and
        /// developer tasks were added, so implementations append their tasks after those.
        /// </summary>
        public abstract void InitializeTaskListSpecial(TestCenterTestMode testMode);

        /// <summary>
        /// Called first by ResetAndRequestNewDeviceTaskId, before the start task id is read.
        /// </summary>
        public abstract void OnResetData();

        public abstract string GetNextTestBlockTaskId();

        public abstract string GetStartCheckNewDeviceTaskId();

        /// <summary>
        /// Assigned last in the constructor. InitializeTaskList, AddTasksByName and the
        /// developer-task helpers all create tasks through it, so none of them may run before
        /// construction ends.
        /// </summary>
        public TcTaskFactory TaskFactory { get; private set; }

        protected TestCenterWorkflowControllerBase()
        {
            // The list must exist before ClearTaskList runs, because that call also sets the
            // cursor to -1, meaning no current task.
            _tcTasks = new List<ITcTask>();
            // (re) initialize dependent values (going back from somewhere)
            ClearTaskList();

            _driverVersionAndBuildNumber = "TestCenter V" + App.ApplicationInfo.FullVersion;

            CollectedVersionInfos = new VersionInfos();

            // Operator is set before DataContext because the context's UserShortCut is copied from
            // it.
            Operator = System.Environment.UserName;
            // True only when the Windows user name equals "produser", in any letter case.
            ScanPersonnelNumber = String.Compare(Operator, "produser", StringComparison.InvariantCultureIgnoreCase) == 0;

            DataContext = new GeneralDataContext { UserShortCut = Operator };
            InitializeCentralViewModel();

            TaskFactory = new TcTaskFactory();
        }

        /// <summary>
        /// Creates the central view model and hands its wizard navigation the private
        /// InitializeTaskList overload as a callback, so navigation can rebuild the task list. The
        /// model is then published through the manager singleton.
        /// </summary>
        private void InitializeCentralViewModel()
        {
            var vm = new TestCenterCentralViewModel();
            vm.WizardNavigation = new WizardNavigation(vm.Frame, TcViewModelManager.Instance, this, InitializeTaskList);
            TcViewModelManager.Instance.TestCenterCentralViewModel = vm;
        }

        /// <summary>
        /// Returns false when building the list throws; the error is logged with its stack trace.
        /// </summary>
        private bool InitializeTaskList()
        {
            try
            {
                // An undefined mode is filled from the application controller. If that controller
                // is missing, the mode stays Undefined and is passed on as such.
                if (DataContext.TestMode == TestCenterTestMode.Undefined)
                {
                    DataContext.TestMode = TestCenterTestManager.Instance.TestCenterApplicationController?.TestMode ?? TestCenterTestMode.Undefined;
                }

                InitializeTaskList(DataContext.TestMode);
                // Runs after the list is built. It replaces the logger setup that
                // CreateQualityDataStore made during the developer-task fallback with the
                // null-argument setup.
                ResetTestLogger();
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                LogError(e.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Afterwards SaveQualityDataStore returns false and GetQualityDataDirectory returns null,
        /// until CreateQualityDataStore creates both objects again.
        /// </summary>
        protected void ResetQualityDataStore()
        {
            QualityDataService = null;
            TcQualityDataStore = null;
        }

        public void ResetTestLogger()
        {
            // Same setup call that CreateQualityDataStore makes, but with null directory, store
            // and run name; only the context is kept.
            TcLog4NetWrapper.ConfigTestLogger(null, null,null,DefaultLogContext);
        }

        // non const and computing does not cost to much
        public virtual TestBlockInfo GetCurrentTestBlock()
        {
            // Without a selected profile, a block is returned only when the mode-filtered list
            // holds exactly one; none, two or more give null. With a profile, the first block
            // whose TestBlockIdFull equals the profile's is returned, or null.
            var tbis = DataContext.GetTestBlocksFilteredByTestMode();
            
            if (DataContext.TestSpecProfile == null)
            { 
                if (tbis.Count != 1) return null;

                return tbis[0];
            }
            else
            {
                return tbis.FirstOrDefault(info => info.TestBlockIdFull.Equals(DataContext.TestSpecProfile.TestBlockIdFull));
            }
        }

        public string GetPathToProtocolFile()
        {
            try
            {
                // Null while no service exists. Exceptions from the service are logged and also
                // give null.
                return QualityDataService?.GetPathToProtocolFile(TcQualityDataStore);
            }
            catch (Exception e)
            {
                LogError(e);
                return null;
            }
        }

        public VersionInfos CollectedVersionInfos { get; set; }

        public GeneralDataContext DataContext { get; protected set; }

        public TcQualityDataStore TcQualityDataStore { get; set; }

        protected QualityDataFileService QualityDataService { get; set; }

        // this is the operator
        public string Operator { get; set; }

        /// <summary>
        /// Records created by CreateQualityDataStore with save set to false wait here until
        /// FlushQualityDataStore writes them.
        /// </summary>
        private List<IQualityDataStore> _listUnsavedData = new();

        public bool ScanPersonnelNumber { get; protected set; }

        /// <summary>
        /// Writes the given record at once and drops it from the pending queue if it was queued
        /// there.
        /// </summary>
        public bool SaveQualityDataStore(IQualityDataStore qualityDataStore)
        {
            return SaveQualityDataStoreInternal(qualityDataStore);
        }

        /// <summary>
        /// Writes every queued record and empties the queue. The success flag is discarded.
        /// </summary>
        public void FlushQualityDataStore()
        {
            SaveQualityDataStoreInternal();
        }

        /// <summary>
        /// A null argument selects the flush path. Returns false only when no service exists; in
        /// that case nothing is written and nothing leaves the queue. Writes happen while holding
        /// the mutex obtained from MultiInstanceHelper, which finally releases even when a write
        /// throws. Such an exception then propagates to the caller.
        /// </summary>
        private bool SaveQualityDataStoreInternal(IQualityDataStore qualityDataStore = null)
        {
            if (QualityDataService == null)
            {
                LogWarn("QualityDataService is not initialized (TestCenterWorkflowControllerBase).");
                return false;
            }

            var mtx = MultiInstanceHelper.GetMutex();
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                if (qualityDataStore != null)
                {
                    QualityDataService.SaveQualityDataStore(qualityDataStore);
                    if (_listUnsavedData.Contains(qualityDataStore))
                        _listUnsavedData.Remove(qualityDataStore);
                }
                else
                {
                    foreach (var unsaved in _listUnsavedData)
                    {
                        QualityDataService.SaveQualityDataStore(unsaved);
                    }

                    // Reached only after every queued record was written without an exception;
                    // otherwise the whole queue stays as it was.
                    _listUnsavedData.Clear();
                }

                var ms = stopWatch.ElapsedMilliseconds;
            }
            finally
            {
                MultiInstanceHelper.ReleaseMutex(mtx);
            }

            return true;
        }

        /// <summary>
        /// Used by GetHwDeviceDependentResultDir, where a null result switches to the legacy
        /// directory.
        /// </summary>
        private string GetQualityDataDirectory(IQualityDataStore qualityDataStore)
        {
            if (QualityDataService == null)
            {
                LogError("QualityDataService is not initialized (TestCenterWorkflowControllerBase).");
                return null;
            }

            return QualityDataService.GetQualityDataDirectory(qualityDataStore);
        }

        /// <summary>
        /// Fallback result folder below the local result directory. The helper's second tuple
        /// element is the block's SystemType, so clearName holds a system type. For "M" the path is
        /// result/material/yyyyMM; otherwise it is result/material/serial, using the serial from
        /// GetValueMinLength6. If no block has the active device profile, both parts are empty and
        /// Path.Combine ignores the empty material segment.
        /// </summary>
        private string GetQualityDataDirectoryLegacy()
        {
            (var materialNo, var clearName) = GetMaterialAndClearNameFromTestBlockInfosByProfileName(DataContext.ActiveDeviceProfile);

            string resultDir;
            var now = CalrefenDateTime.Now;
            const string monthFormat = "yyyyMM";
            resultDir = TestCenterTestManager.Instance.GetResultDirLocal();
            if (clearName.Equals("M"))
            {
                resultDir = Path.Combine(resultDir, materialNo, now.ToString(monthFormat));
            }
            else
            {
                resultDir = Path.Combine(resultDir, materialNo, DataContext.SerialNumber.GetValueMinLength6());
            }
            LogInfo($"QualityDataStore not available. Local storing in {resultDir}");
            return resultDir;
        }

        public void SetTestSpecProfiles(List<TestSpecProfile> testSpecProfiles)
        {
            DataContext.TestSpecProfiles = testSpecProfiles;
        }

        /// <summary>
        /// Get the base path to ReferenceMeasurementAdjustmentHistory
        /// </summary>
        public string GetPath2ReferenceMeasurementHistory()
        {
            // Combines the application data folder, "TestCenter" and the history folder name. The
            // directory is not created here.
            var path = Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "TestCenter",
                Path2ReferenceMeasurementHistory);
            return path;
        }

        /// <summary>
        /// Fills the serial and the SAP material number from the device. The SAP number is trimmed
        /// before parsing, and the combined description is the number's Excel-format text.
        /// </summary>
        public void SetDataByDeviceInfo(DeviceHardwareInfo deviceInfo)
        {
            SerialNumberModel snModelFromDevice = new SerialNumberModel(SerialNumberModel.CreateSpcSerialNumberFull(deviceInfo.DeviceSerial));
            DataContext.SerialNumber = snModelFromDevice;
            DataContext.MaterialNumberByProductionOrderFromSap = new MaterialNumberModel(MaterialNumberModel.CreateMaterialNumberFromSpcFormat(deviceInfo.SapNumber.Trim()));
            DataContext.MaterialDescriptionCombinedText = DataContext.MaterialNumberByProductionOrderFromSap.GetSpcNumberExcel();
        }

        public bool IsAdditionalProfileCalibrationRequested { get; set; }

        public void SetSelectedDeviceProfile(TestSpecProfile profile)
        {
            DataContext.TestSpecProfile = profile;
        }

        /// <summary>
        /// A single mode-filtered block always gives false. Example: with two blocks whose profiles
        /// are all marked done or calibrated the result is false; one unfinished profile makes it
        /// true.
        /// </summary>
        public virtual bool IsNextTestBlockAvailable()
        {
            var tbis = DataContext.GetTestBlocksFilteredByTestMode();

            // no other testblockinfo(s) left
            if (tbis.Count <= 1)
                return false;

            // no other profiles left (GUI side). Basically all are done, so there's no penalty.
            if (DataContext.TestSpecProfiles.All(x => x.IsAlreadyDone || x.IsProfileAlreadyCalibrated))
                return false;

            return true;
        }

        /// <summary>
        /// The subclass reset runs before the start task id is fetched.
        /// </summary>
        public virtual string ResetAndRequestNewDeviceTaskId()
        {
            OnResetData();
            return GetStartCheckNewDeviceTaskId();
        }

        public void RequestAdditionalProfileCalibration()
        {
            IsAdditionalProfileCalibrationRequested = true;
        }

        /// <summary>
        /// A null controller is skipped by the ?. operator. A non-null controller must implement
        /// IInitializable, or the cast throws.
        /// </summary>
        public virtual void DeInitialize()
        {
            ((IInitializable) TestCenterTestManager.Instance.TestCenterApplicationController)?.DeInit();
        }

        public abstract TestCenterApplicationMode ApplicationMode { get; }

        /// <summary>
        /// Each log helper falls back to the concrete class name as context, so messages name the
        /// subclass rather than this base.
        /// </summary>
        protected void LogError(string msg, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogError(msg, context);
        }

        protected void LogError(Exception e, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogError(e, context);
        }

        protected void LogWarn(string msg, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogWarn(msg, context);
        }

        protected void LogInfo(string msg, string context = null)
        {
            context ??= DefaultLogContext;
            TcLog4NetWrapper.LogInfo(msg, context);
        }

        protected string DefaultLogContext => GetType().Name;

        /// <summary>
        /// Tries three lookups. If no block's TestBlockIdFull equals the run name, it takes the
        /// profile named like the run. If a block names a profile, it takes that profile. Otherwise
        /// it takes the profile sharing the block's TestBlockIdFull. Null when profiles are missing
        /// or nothing matches.
        /// </summary>
        public TestSpecProfile GetProfileByTestRunName(string testRunName)
        {
            var testBlockInfo = GetTestBlockByTestRunName(testRunName);

            TestSpecProfile profileResult;
            if (testBlockInfo is null)
            {
                profileResult = DataContext.TestSpecProfiles?.FirstOrDefault(info => info.Name.Equals(testRunName));
            }
            else
            {
                if (!string.IsNullOrEmpty(testBlockInfo.Profile))
                {
                    profileResult = DataContext.TestSpecProfiles?.FirstOrDefault(info => info.Name.Equals(testBlockInfo.Profile));
                }
                else
                {
                    profileResult = DataContext.TestSpecProfiles?.FirstOrDefault(info => info.TestBlockIdFull.Equals(testBlockInfo.TestBlockIdFull));
                }
            }

            return profileResult;
        }


        /// <summary>
        /// Configured hours, or 24 when the setting returns null.
        /// </summary>
        public double ResetLampCounterGreaterThanHours => 
            TestCenterApplicationSettings.GetResetLampCounterGreaterThanHours() ?? ResetLampCounterGreaterThanHoursDefault;


        public bool PhotoDisableResultVerification => TestCenterApplicationSettings.GetPhotoDisableResultVerification();

        /// <summary>
        /// Index into the task list, or -1 when no task is current. It changes only through the
        /// cursor helpers, deletion, SetLastTask and ClearTaskList.
        /// </summary>
        public int CurrentTaskCursor { get; private set; }

        public void ClearTaskList()
        {
            _tcTasks.Clear();
            CurrentTaskCursor = -1;
        }

        /// <summary>
        /// Example: with three tasks, a cursor of -1, 0 or 1 has a next task; a cursor of 2 does
        /// not.
        /// </summary>
        public bool  HasNextTask => _tcTasks.Count > 0  && CurrentTaskCursor < _tcTasks.Count-1;

        /// <summary>
        /// Both the first task (cursor 0) and the no-task state (-1) report no previous task.
        /// </summary>
        public bool  HasPreviousTask => _tcTasks.Count > 0 && CurrentTaskCursor > 0;


        /// <summary>
        /// Rejects indexes outside the list and leaves the cursor unchanged, so a -1 from a failed
        /// lookup returns false.
        /// </summary>
        public bool SetTaskCursor(int i)
        {
            if (i < 0 || i >= _tcTasks.Count)
                return false;

            CurrentTaskCursor = i;
            return true;
        }

        private bool IncrementTaskCursor()
        {
            if (!HasNextTask)
                return false;

            CurrentTaskCursor++;
            return true;

        }
        private bool DecrementTaskCursor()
        {
            if (!HasPreviousTask)
                return false;

            CurrentTaskCursor--;
            return true;

        }

        /// <summary>
        /// Null tasks are ignored. With incrementCurrentTask, the cursor moves one step forward, so
        /// it lands on the new task only when it was on the previous last task. Example: the first
        /// task added to an empty list moves the cursor from -1 to 0.
        /// </summary>
        public void AddTcTask(ITcTask tc, bool incrementCurrentTask)
        {
            if (tc == null)
                return;

            _tcTasks.Add(tc);

            if (incrementCurrentTask)
                IncrementTaskCursor();
        }

        /// <summary>
        /// Returns true when the id is absent (nothing to do) or the task was removed. Returns
        /// false when the id is the current task, which is never removed.
        /// </summary>
        public bool  DeleteTcTaskByDatabaseIdentifier(string identifier)
        {
            var pos = GetTaskPosition(identifier);
            if (pos < 0)
                return true;
            // Removing a task before the cursor shifts the cursor back, so CurrentTask stays the
            // same task.
            if (CurrentTask != null && CurrentTask == _tcTasks[pos])
                return false;
            _tcTasks.RemoveAt(pos);
            // Example: with the cursor at 3, removing index 1 moves the cursor to 2, still on the
            // same task.
            if (pos < CurrentTaskCursor)
                CurrentTaskCursor--;
            return true;
        }

        /// <summary>
        /// Ids are compared with string.Equals, which is ordinal and case-sensitive; returns null
        /// when no task matches.
        /// </summary>
        public ITcTask GetTaskByDatabaseIdentifier(string identifier)
        {
            return _tcTasks.FirstOrDefault(t => t.DatabaseIdentifier.Equals(identifier));
        }

        /// <summary>
        /// An unknown id gives position -1, which SetTaskCursor rejects, so the cursor stays where
        /// it was and null is returned.
        /// </summary>
        public ITcTask SetCurrentTaskByDatabaseIdentifier(string identifier)
        {
            var pos = GetTaskPosition(identifier);
            if (SetTaskCursor(pos))
                return CurrentTask;
            return null;
        }

        /// <summary>
        /// Skipping developer tasks starts at the first TcTaskDataProviderSupport whose
        /// UsedAsDeveloperTask is false. For other task types the lifted ! yields null and ?? turns
        /// it into false, so those tasks are never chosen. If nothing qualifies the start falls
        /// back to 0, and an empty list returns false.
        /// </summary>
        public bool SetFirstTask(bool includingDeveloperTasks)
        {
            var start = 0;

            if (!includingDeveloperTasks)
            {
                var firstNonDeveloperTaskIdx = _tcTasks.FindIndex(x => !(x as TcTaskDataProviderSupport)?.UsedAsDeveloperTask ?? false);
                if (firstNonDeveloperTaskIdx >= 0)
                    start = firstNonDeveloperTaskIdx;
            }
            return SetTaskCursor(start);
        }

        /// <summary>
        /// Enumerable.Last throws InvalidOperationException on an empty list.
        /// </summary>
        public string GetLastTaskName()
        {
            return _tcTasks.Last().DatabaseIdentifier;
        }

        /// <summary>
        /// Example: with five tasks the cursor becomes 3, so the next SetCurrentToNextTask lands on
        /// index 4, the last task. With one task the cursor becomes -1 and CurrentTask is null.
        /// </summary>
        public bool SetLastTask()
        {
            var idx = _tcTasks.Count;

            if (idx == 0 || CurrentTaskCursor == idx)
                return false; // there are no tasks or there are NO new tasks to be selected

            CurrentTaskCursor = idx - 2; // I don't know why I need decrement by 2
            return true;
        }


        /// <summary>
        /// Returns -1 when absent; a duplicated id resolves to its first occurrence.
        /// </summary>
        private int GetTaskPosition(string id)
        {
            return _tcTasks.FindIndex(x => x.DatabaseIdentifier.Equals(id));
        }

        /// <summary>
        /// Returns ids from startId through endId inclusive, defaulting to the first and last task.
        /// Example: tasks A, B, C, D with start B and end C give B, C. An unknown start gives an
        /// empty list. An end that is unknown or comes before the start lets the walk run to the
        /// end of the list.
        /// </summary>
        public List<string> GetTaskIdentifiers(string startId = null, string endId = null)
        {
            var result = new List<string>();

            if (_tcTasks.Count == 0)
                return result;


            startId ??= _tcTasks[0].DatabaseIdentifier;

            endId ??= _tcTasks[^1].DatabaseIdentifier;

            for (var i = 0; i < _tcTasks.Count; i++)
            {
                if (_tcTasks[i].DatabaseIdentifier.Equals(startId))
                {
                    for (var j = i; j < _tcTasks.Count; j++)
                    {
                        result.Add(_tcTasks[j].DatabaseIdentifier);

                        if (_tcTasks[j].DatabaseIdentifier.Equals(endId))
                            break;
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gives one description per task in list order via GetLocalizedTaskDescription, so each
        /// missing key also logs a warning.
        /// </summary>
        public ObservableCollection<LazyLocalizationString> GetTaskNames()
        {
            var result = new ObservableCollection<LazyLocalizationString>();

            foreach (var task in _tcTasks)
            {
                var l =  GetLocalizedTaskDescription(task.DatabaseIdentifier);
                                              
                result.Add(l);
            }

            return result;
        }
        
        
        /// <summary>
        /// Indexes directly, relying on the cursor being -1 or within range, which the
        /// cursor-changing members shown here maintain.
        /// </summary>
        public ITcTask CurrentTask => CurrentTaskCursor < 0 ? null : _tcTasks[CurrentTaskCursor];

        /// <summary>
        /// Returns null for any index outside the list, instead of throwing.
        /// </summary>
        public ITcTask GetTaskByCursor(int taskCursor)
        {
            if (taskCursor < 0 || taskCursor >= _tcTasks.Count)
                return null;

            return _tcTasks[taskCursor];
        }

        /// <summary>
        /// Moves forward one task. At the end it returns null and keeps the cursor on the last
        /// task. If the task left behind was a developer task and the new one is not, or there is
        /// no new one, the test logger is reset.
        /// </summary>
        public ITcTask SetCurrentToNextTask()
        {
            var currentTask = CurrentTask;

            var nextTask = IncrementTaskCursor() ? CurrentTask : null;
           
            var previousIsDeveloperTask = (currentTask as TcTaskDataProviderSupport)?.UsedAsDeveloperTask ?? false;
            var nextIsDeveloperTask = (nextTask as TcTaskDataProviderSupport)?.UsedAsDeveloperTask ?? false;

            if (previousIsDeveloperTask && !nextIsDeveloperTask)
            {
                this.ResetTestLogger(); // in case we left a developer task behind
            }

            return nextTask;
        }


        /// <summary>
        /// Returns null at the first task or with no current task. Going back never touches the
        /// logger.
        /// </summary>
        public ITcTask SetCurrentToPreviousTask()
        {
            if (!DecrementTaskCursor())
                return null;
            return CurrentTask;
        }

        /// <summary>
        /// Prefers the GenericView_ key and falls back to the GlobalProgress_ key, the reverse of
        /// GetLocalizedTaskDescription. A lookup that is empty or still contains its own key counts
        /// as missing. Developer task ids are passed unchanged as the localizable text. When the
        /// first key is missing, a warning names it and the GlobalProgress_ key is returned whether
        /// or not it resolves.
        /// </summary>
        public LazyLocalizationString GetCurrentTaskTitle()
        {
            if (CurrentTask == null)
                return null;

            var idbase = CurrentTask.DatabaseIdentifier; 
            if (idbase.Contains("DeveloperTask idx"))
            {
                return new LazyLocalizationString(new LocalizableText(idbase));
            }

            var id1 = $"GenericView_{idbase}";
            var loc1 = id1.Localize();

            if (string.IsNullOrEmpty(loc1) || loc1.Contains(id1))
            {
                var id2 = $"GlobalProgress_{CurrentTask.DatabaseIdentifier}";
                var loc2 = id2.Localize();
                if (!string.IsNullOrEmpty(loc2) && !loc2.Contains(id1))
                {
                    loc1 = loc2;
                }
                LogWarn($"Missing entry in babel file: '{id1}'");

                return new LazyLocalizationString(new LocalizableText(id2));
            }
            else
            {
                return new LazyLocalizationString(new LocalizableText(id1));
            }
        }

        public LazyLocalizationString GetCurrentTaskName()
        {
            if (CurrentTask == null)
                return null;
            return GetLocalizedTaskDescription(CurrentTask.DatabaseIdentifier);
        }

        /// <summary>
        /// Builds the list in this order: the optional slot-selection task, then developer tasks,
        /// then the subclass tasks. Slot selection is added only when more than one instance is
        /// allowed; a missing MultiInstance counts as one. The developer fallback record comes last
        /// because it reads the whole list.
        /// </summary>
        public void InitializeTaskList(TestCenterTestMode testMode)
        {
            ClearTaskList();

            // Add optional select multi instance view at wizard start
            if ((App.MultiInstance?.MaxInstanceCounter ?? 1) > 1)
            {
                // If the factory returns null for this id, the list simply starts without it.
                var multiInstanceTask = TaskFactory.CreateTaskByDbIdentifier("SelectSlotForMultiInstance");
                
                if (multiInstanceTask != null)
                    AddTcTask(multiInstanceTask, false);
            }

            TryInsertDeveloperTasks();

            InitializeTaskListSpecial(testMode);

            FallBackQualityDataStoreForDeveloperTasks();
        }

        /// <summary>
        /// True only when each id produced a new task; an unknown id, or an id given twice, lowers
        /// the count. The summary task is not added on this path.
        /// </summary>
        public bool InitializeTaskListByIds(List<string> databaseIdentifiers)
        {
            ClearTaskList();
            var count = AddTasksByName(databaseIdentifiers, false);
            return count == databaseIdentifiers.Count;
        }

        /// <summary>
        /// Unless disabled, "TC-SUM.01" is appended to the caller's own list before the loop. Ids
        /// already in the task list are skipped without counting, and unknown ids are logged as
        /// errors. Returns the number of tasks added; none of them move the cursor.
        /// </summary>
        public int AddTasksByName(List<string> testCaseNamesFound, bool ensureSummaryTask = true)
        {
            var added = 0;
            if (ensureSummaryTask && !testCaseNamesFound.Contains("TC-SUM.01"))
                testCaseNamesFound.Add("TC-SUM.01");

            foreach (var tcName in testCaseNamesFound)
            {
                if (GetTaskPosition(tcName) >= 0) 
                    continue;

                var task = TaskFactory.CreateTaskByDbIdentifier(tcName);
                if (task != null)
                {
                    AddTcTask(task, false);
                    ++added;
                    var msg = $"Task Id:{tcName} added.";
                    LogInfo(msg);
                }
                else
                {
                    LogError($"Task Id:{tcName} not found in TaskFactory");
                }
            }

            return added;
        }

        /// <summary>
        /// Prefers the GlobalProgress_ key and falls back to GenericView_. A lookup that is empty
        /// or contains its own key counts as missing. The fallback returns the GenericView_ text
        /// even if that key is missing too, after warning about the GlobalProgress_ key.
        /// </summary>
        public LazyLocalizationString GetLocalizedTaskDescription(string dbId)
        {
            if (dbId.Contains("DeveloperTask idx"))
            {
                return new LazyLocalizationString(new LocalizableText(dbId));
            }

            var id2 = $"GlobalProgress_{dbId}";
            var loc1 = id2.Localize();

            if (string.IsNullOrEmpty(loc1) || loc1.Contains(id2))
            {
                var id1 = $"GenericView_{dbId}";
                var loc2 = id1.Localize();
                if (!string.IsNullOrEmpty(loc2) && !loc2.Contains(id2))
                {
                    loc1 = loc2;
                }

                LogWarn($"Missing entry in babel file: '{id2}'");
                return new LazyLocalizationString(new LocalizableText(id1));
            }

            return new LazyLocalizationString(new LocalizableText(id2));
        }

        /**
         * Copy all measurement information to a temp folder and create a zip file which can be handled for support or archiving jobs.
         */
        public virtual bool ExportWorkflowDataToZip(string nameOfZipfileFullPath)
        {
            // Files are copied into a fresh temporary folder and zipped from there; finally
            // removes the folder on both success and failure. Returns false when nothing was
            // collected or any step threw, and the exception is logged. The folder name starts
            // empty, so cleanup is skipped when the copy step never assigned it.
            string tempCopyFolder = string.Empty;
            try
            {
                var fileListToZip = GetFileListForZipArchive();
                var tempCopyFolderFileNameList = CreateTemporaryCopyOfFileList(fileListToZip, out tempCopyFolder);
                if (tempCopyFolderFileNameList.Count == 0)
                    return false;

                CALREFEN.Common.Utility.ZipUtility.CreateZipFileFromFileList(nameOfZipfileFullPath, tempCopyFolderFileNameList);
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                return false;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempCopyFolder) && Directory.Exists(tempCopyFolder))
                {
                    Directory.Delete(tempCopyFolder, true);
                }
            }
            
        }

        /// <summary>
        /// Each call uses a new Guid-named folder and deletes any leftover folder with that name
        /// first. Copies keep only the file name, so the zip is flat. The copied paths are returned
        /// in input order.
        /// </summary>
        private List<string> CreateTemporaryCopyOfFileList(List<string> fileList, out string tempCopyFolder)
        {
            var result = new List<string>();

            tempCopyFolder = TestCenterTestManager.Instance.GetDirOrDefaultDir(null, $"Temp_{Guid.NewGuid().ToString()}", false);
            if (Directory.Exists(tempCopyFolder))
            {
                Directory.Delete(tempCopyFolder, true);
            }
            Directory.CreateDirectory(tempCopyFolder);

            foreach (var file in fileList)
            {
                var sourceFileInfo = new FileInfo(file);
                var tempCopyFile = Path.Combine(tempCopyFolder, sourceFileInfo.Name);
                // The copy's read-only flag is cleared next, so the recursive Directory.Delete in
                // ExportWorkflowDataToZip can remove it; that call fails on read-only files.
                CalrefenFile.Copy(file, tempCopyFile);

                // reset readonly
                CalrefenFile.SetIsReadOnly(tempCopyFile, false);
                result.Add(tempCopyFile);
            }

            return result;
        }

        /// <summary>
        /// Collects the top-level files of the device result folder, plus the local test spec file
        /// when a path exists. A null result folder makes the DirectoryInfo constructor throw,
        /// which the caller turns into false.
        /// </summary>
        private List<string> GetFileListForZipArchive()
        {
            var hwDeviceDir = new DirectoryInfo(GetHwDeviceDependentResultDir());
            var files = hwDeviceDir.GetFiles();

            var result = new List<string>();
            foreach (var file in files)
            {
                result.Add(file.FullName);
            }

            var testSpecFileName = TestCenterTestManager.Instance.GetLocalTestSpecPathFull();
            if (!string.IsNullOrEmpty(testSpecFileName))
                result.Add(testSpecFileName);

            return result;
        }

        /// <summary>
        /// The default uses the global result directory; subclasses can override this choice.
        /// </summary>
        public virtual QualityDataFileService CreateQualityDataService()
        {
            return CreateQualityDataService(false);
        }

        /// <summary>
        /// Always attaches a TestCenterPdfReportGenerator. With local set, the service uses the
        /// local result directory instead of the global one.
        /// </summary>
        protected static QualityDataFileService CreateQualityDataService(bool local)
        {
            var baseDirectory = local
                ? TestCenterTestManager.Instance.GetResultDirLocal()
                : TestCenterTestManager.Instance.GetResultDirGlobal();
            
            var result = new QualityDataFileService()
            {
                BaseDirectory = baseDirectory,
                PdfReportGenerator = new TestCenterPdfReportGenerator()
            };
            return result;
        }

        /// <summary>
        /// Maps a one-letter system type without regard to case. L, O, P and S all map to Module;
        /// null or any other value gives Undefined.
        /// </summary>
        public static DeviceType GetDeviceTypeBySystemType(string systemType)
        {
            return
                string.Equals(systemType, "M", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Motherboard :
                string.Equals(systemType, "C", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Component :
                string.Equals(systemType, "L", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Module :
                string.Equals(systemType, "O", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Module :
                string.Equals(systemType, "P", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Module :
                string.Equals(systemType, "S", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Module :
                string.Equals(systemType, "D", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Sensor :
                string.Equals(systemType, "A", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Accessory :
                string.Equals(systemType, "E", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.Stimulus :
                string.Equals(systemType, "F", StringComparison.InvariantCultureIgnoreCase) ? DeviceType.FilterSensor : DeviceType.Undefined;
        }

        /// <summary>
        /// Builds the record for the current device and test block. Store and service are cleared
        /// first, so any early return leaves neither. A serial of "000000" or an unknown test block
        /// returns false. A block with saving disabled returns true without creating a record. With
        /// testRunName the block is found by TestBlockIdFull; otherwise the data context picks it.
        /// </summary>
        public bool CreateQualityDataStore(List<string> dataBaseIdentifiers, string testRunName = null, bool save = false)
        {
            ResetQualityDataStore();
            ResetTestLogger();

            var serialNumber = DataContext.SerialNumber.GetValueMinLength6();
            if (serialNumber.Equals("000000"))
            {
                LogError("Serial number 000000 not supported. QualityDataStore will not be created.");
                return false;
            }

            TestBlockInfo tbi = string.IsNullOrEmpty(testRunName)
                ? DataContext.GetCurrentTestBlock()
                : GetTestBlockByTestRunName(testRunName);
            if (tbi == null)
            {
                LogError("Unknown testblock information. QualityDataStore will not be created.");
                return false;
            }

            if (tbi.IsDisabled_SaveToQualityDataStore)
            {
                LogInfo($"Creation of {nameof(IQualityDataStore)} will be skipped ProtocolCheck");
                return true;
            }

            var now = CalrefenDateTime.Now;
            var tcqds = new TcQualityDataStore
            {
                Date = now,
                DeviceType = GetDeviceTypeBySystemType(tbi.SystemType),
                ClearName = tbi.ClearName,
                ClearNameDescription = tbi.TestBlockName
            };
            tcqds.ApplicationMode = TestCenterTestManager.Instance.ApplicationMode.ToString();
            tcqds.Computer = System.Environment.MachineName;
            tcqds.Operator = Operator;
            tcqds.DriverVersion = _driverVersionAndBuildNumber;
            tcqds.Order = DataContext.ProductionOrder?.Value;
            tcqds.MaterialNumber = DataContext.MaterialNumberByProductionOrderFromSap.GetSpcNumberExcel();
            tcqds.SerialNumber = serialNumber;
            // Example: material text M1 and short block id ASS give the configuration M1_ASS.
            tcqds.Configuration = tcqds.MaterialNumber + "_" + tbi.TestBlockIdShort;

            var testSpecDataProvider = TestCenterTestManager.Instance.GetTestSpecDataProvider();

            // Prefers the test spec version detected on the device over the one from the provider.
            tcqds.SpecVersion = (this.CollectedVersionInfos.DetectedTestSpecVersion ?? testSpecDataProvider.GetTestSpecVersion()).ToString();

            // Records the device itself as the first component. Its material number falls back to
            // the record's own when no lead material number is set.
            ITestComponent masterDutComponent = new TestComponent
            {
                Identifier = GetProtocolComponentIdentifierBySystemType(tbi.SystemType),
                Name = GetProtocolComponentNameBySystemType(tbi.SystemType),
                MaterialNumber = DataContext.LeadMatNo?.GetSpcNumberExcel() ?? tcqds.MaterialNumber,
                SerialNumber = serialNumber,
                FirmwareVersion = this.CollectedVersionInfos.FirmwareVersion?.ToString() ?? string.Empty,
                ElectronicRevision = this.CollectedVersionInfos.ElectronicRevision?.ToString() ?? string.Empty,
                HardwareRevision = this.CollectedVersionInfos.ProductRevision ?? string.Empty
            };

            tcqds.ComponentsList.Add(masterDutComponent);

            // A null id list means every task. Ids that match no task become null and are dropped
            // by OfType, as are tasks not derived from TcCenterTaskBase. Each remaining task
            // clears its logged parameters and adds its initial data to the record.
            foreach (var task in (dataBaseIdentifiers != null ? dataBaseIdentifiers.Select(GetTaskByDatabaseIdentifier).ToList() : _tcTasks).OfType<TcCenterTaskBase>())
            {
                task.ResetLoggedParameters();
                task.TryGetProtocolInitialTestData(tbi, tcqds.TestDataList);
            }
            
            TcQualityDataStore = tcqds;
            // Store and service must both be set before the logger is configured, because the
            // result directory passed below is resolved through the service.
            QualityDataService = CreateQualityDataService();

            TcLog4NetWrapper.ConfigTestLogger(GetHwDeviceDependentResultDir(), tcqds, testRunName, DefaultLogContext);
            LogInfo($"QualityDataStore created {now:dd.MM.yyyy hh:mm:ss.000}");

            // Saved now, or queued for FlushQualityDataStore.
            if (save)
                SaveQualityDataStore(TcQualityDataStore);
            else
                _listUnsavedData.Add(TcQualityDataStore);

            return true;
        }

        /// <summary>
        /// O and S use the housing identifier; the other listed letters use SerialNumber. Matching
        /// is case-sensitive, unlike GetDeviceTypeBySystemType, so a lowercase letter gives an
        /// empty identifier.
        /// </summary>
        protected static string GetProtocolComponentIdentifierBySystemType(string systemType)
        {
            switch (systemType)
            {
                case "O":
                case "S":
                    return "SN_Housing";
                case "M":
                case "C":
                case "L":
                case "P":
                case "A":
                case "D":
                case "E":
                case "F":
                    return "SerialNumber";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Case-sensitive like the identifier mapping; unknown letters give an empty name.
        /// </summary>
        protected static string GetProtocolComponentNameBySystemType(string systemType)
        {
            switch (systemType)
            {
                case "M":
                    return "OEM spectrometer";
                case "S":
                    return "Spectrometer device";
                case "O":
                    return "Housing";
                case "C":
                case "L":
                case "P":
                case "E":
                    return "Component under test";
                case "D":
                    return "Detector";
                case "A":
                    return "Accessory";
                case "F":
                    return "Filter sensor";
                default:
                    return string.Empty;
            }
        }

        // DriverInterface for Harvest HW
        public virtual ISpectrometerDevice SpectrometerDevice { get; protected set; }

        /// <summary>
        /// Developer tasks are appended without moving the cursor.
        /// </summary>
        protected void TryInsertDeveloperTasks()
        {
            var developerTasks = TaskFactory.GetDeveloperTasks();
            foreach (var devTask in developerTasks)
            {
                AddTcTask(devTask, false);
            }
        }

        /// <summary>
        /// Runs only when the factory has developer tasks. The first task carrying a DeveloperTask
        /// attribute with a test run supplies the run name and seeds the data context; later tasks
        /// only add their ids. Seeding order matters: block infos need the material number,
        /// profiles need the block infos, and the profile lookup needs both. The record then covers
        /// every task in the list.
        /// </summary>
        protected void FallBackQualityDataStoreForDeveloperTasks()
        {
            if (TaskFactory.HasDeveloperTasks() == false)
                return;

            var dataBaseIdentifiers = new List<string>();

            string testRunName = null;
            foreach (var task in _tcTasks)
            {
                dataBaseIdentifiers.Add(task.DatabaseIdentifier);
                if (testRunName == null)
                {
                    // Tasks without the attribute give null, so the search continues with the next
                    // task.
                    testRunName = task.GetType().GetCustomAttributes(true).Where(a => a.GetType() == typeof(DeveloperTask))
                        .Select(a => a as DeveloperTask)?.FirstOrDefault()?.TestRun;
                    if (testRunName != null) // first time
                    {
                        // The material number is the run name up to its first underscore.
                        var materialNumberFromTestRunName = ExtractMaterialNumber(testRunName);
                        
                        DataContext.MaterialNumberByProductionOrderFromSap = new MaterialNumberModel(materialNumberFromTestRunName);
                        DataContext.TestBlockInfos = TryGetTestBlockInfos(DataContext.MaterialNumberByProductionOrderFromSap);
                        DataContext.TestSpecProfiles = TryCreateProfiles(DataContext.TestBlockInfos);
                        this.SetSelectedDeviceProfile(this.GetProfileByTestRunName(testRunName));
                        DataContext.ProductionOrder = new ProductionOrderModel("100123456789");

                        // The serial is the manager's simulated device serial.
                        DataContext.SerialNumber = new SerialNumberModel(TestCenterTestManager.Instance.HwDeviceSerialNumberSimulated);
                    }
                }
            }

            CreateQualityDataStore(dataBaseIdentifiers, testRunName);
        }

        /// <summary>
        /// Seeds the data context like the developer-task fallback, but with the given run name and
        /// serial. The record is saved at once instead of being queued.
        /// </summary>
        public void FallbackQualityDataStoreForUnitTest(string testRunName, string deviceSerial)
        {
            var materialNumberFromTestRunName = ExtractMaterialNumber(testRunName);
            
            DataContext.MaterialNumberByProductionOrderFromSap = new MaterialNumberModel(materialNumberFromTestRunName);
            DataContext.TestBlockInfos = TryGetTestBlockInfos(DataContext.MaterialNumberByProductionOrderFromSap);
            DataContext.TestSpecProfiles = TryCreateProfiles(DataContext.TestBlockInfos);
            this.SetSelectedDeviceProfile(this.GetProfileByTestRunName(testRunName));
            DataContext.ProductionOrder = new ProductionOrderModel("100123456789");

            DataContext.SerialNumber = new SerialNumberModel(deviceSerial);

            var dataBaseIdentifiers = new List<string>();
            foreach (var task in _tcTasks)
            {
                dataBaseIdentifiers.Add(task.DatabaseIdentifier);
            }
            
            CreateQualityDataStore(dataBaseIdentifiers, testRunName, true);
        }

        /// <summary>
        /// Throws when no activated block remains. In Production, DEL mode keeps only blocks whose
        /// short id is DEL, and every other mode removes them. Other application modes keep all
        /// activated blocks.
        /// </summary>
        private List<TestBlockInfo> TryGetTestBlockInfos(MaterialNumberModel matNr)
        {
            var testBlockInfos = TestCenterTestManager.Instance.GetTestSpecDataProvider().GetTestBlockInfosByMaterialNo(matNr);
            testBlockInfos = TestSpecDataHelper.GetActivatedTestBlockInfos(testBlockInfos);

            // multiple testblockinfos should be supported: 1) JUST mode 2) Call of a standalone testblock (special case) 3) contextual test spec (@future)
            // in ApplicationMode.Production: these BTIs should have been disabled via testbocks ini parameter by d&e
            if (ApplicationMode == TestCenterApplicationMode.Production)
            {
                // it's a special case - we use test mode DEL as a kind of a big RESET button...
                // so we simply remove all other testblocks
                if (DataContext.TestMode == TestCenterTestMode.DEL)
                    testBlockInfos = testBlockInfos.Where(x => x.TestBlockIdShort.Equals("DEL")).ToList();
                else
                    testBlockInfos = testBlockInfos.Where(x => !x.TestBlockIdShort.Equals("DEL")).ToList();
            }

            if (testBlockInfos == null || testBlockInfos.Count == 0)
                throw new Exception($"TryGetTestBlockInfos; no test block found for testRunName={matNr}");

            return testBlockInfos;
        }

        /// <summary>
        /// Creates one profile per block; both name arguments come from the block's Profile text.
        /// </summary>
        private static List<TestSpecProfile> TryCreateProfiles(List<TestBlockInfo> tbis)
        {
            var profiles = new List<TestSpecProfile>();
            foreach (var tbi in tbis )
            { 
                var name = tbi.Profile;
                var tcd = new TestSpecProfile(tbi.TestBlockIdFull,tbi.Profile,name, true);
                profiles.Add(tcd);
            }

            return profiles;
        }

        /// <summary>
        /// Matches TestBlockIdFull exactly; null when no infos are loaded or none matches.
        /// </summary>
        public TestBlockInfo GetTestBlockByTestRunName(string testRunName)
        {
            return this.DataContext.TestBlockInfos?.FirstOrDefault(info => info.TestBlockIdFull.Equals(testRunName));
        }

        /// <summary>
        /// Takes the first block with the given profile. It returns the material text joined to the
        /// block's ClearName by a space, plus the block's SystemType. Both strings are empty when
        /// nothing matches or no data context exists.
        /// </summary>
        protected (string, string) GetMaterialAndClearNameFromTestBlockInfosByProfileName(string profileName)
        {
            foreach (var tbI in DataContext?.TestBlockInfos ?? new List<TestBlockInfo>())
            {
                if (tbI.Profile.Equals(profileName))
                {
                    return (DataContext.MaterialNumberByProductionOrderFromSap.GetSpcNumberExcel() + " " + tbI.ClearName, tbI.SystemType);
                }
            }
            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Example: "ABC_DEF_1" gives "ABC"; a name without an underscore is returned whole.
        /// </summary>
        protected string ExtractMaterialNumber(string testRunName)
        {
            var target = "_";
            if (testRunName.Contains(target))
            {
                return testRunName.Substring(0, testRunName.IndexOf(target, StringComparison.InvariantCulture));
            }
            return testRunName;
        }

        /// <summary>
        /// Requires a current task. With the cursor at -1, CurrentTask is null and this throws.
        /// </summary>
        public int GetDelayTimeNextStep()
        {
            if (CurrentTask.NavigateForwardWithDelay == false)
                return 0;

            return Constants.BasicViewModelForwardNavigationDelay;
        }

        /// <summary>
        /// False for empty input or when no SAP material number is known; otherwise the material
        /// number model decides.
        /// </summary>
        public bool ValidateScannedMaterialNumber(string materialNumberId)
        {
            if (String.IsNullOrEmpty(materialNumberId))
                return false;

            if (DataContext.MaterialNumberByProductionOrderFromSap == null)
                return false;

            return DataContext.MaterialNumberByProductionOrderFromSap.ValidateScannedMaterialNumber(materialNumberId);
        }

        // see C# Object Reference Delivery Test sheet Config
        public TimeSpan GetDeliveryTestNotOlderInDays(bool isError = false)
        {
            // Example: a configured 2.6 days becomes 3 whole days through Convert.ToInt32, which
            // rounds to the nearest integer with halves going to even. No setting gives zero.
            var notOlderInDays =
                (isError
                    ? TestCenterTestManager.Instance.GetNotOlderInDaysError()
                    : TestCenterTestManager.Instance.GetNotOlderInDaysWarning()).GetValueOrDefault(NotOlderThanDaysDefault);
            return new TimeSpan(Convert.ToInt32(notOlderInDays), 0, 0, 0);
        }

        // see C# Object Reference Delivery Test sheet Config
        public bool GetDeliveryTestSuppressCheckNotInDays()
        {
            return TestCenterTestManager.Instance.GetSuppressCheckNotOlderInDays();
        }

        /// <summary>
        /// Block modes are split on commas and trimmed, then compared with the enum names. There is
        /// no duplicate check, so a block whose TestMode reads "ASS, FAT" is added twice when both
        /// modes are requested.
        /// </summary>
        protected static List<TestBlockInfo> FindTestBlocksByTestModes(List<TestBlockInfo> testBlockInfos, IEnumerable<TestCenterTestMode> testModesByAppMode)
        {
            var matchingTestBlockInfos = new List<TestBlockInfo>();
            foreach (var testBlockInfo in testBlockInfos)
            {
                var testModesList = testBlockInfo.TestMode.Split(',');
                foreach (var intoTestMode in testModesList)
                {
                    foreach (var modeByAppMode in testModesByAppMode)
                    {
                        if (intoTestMode.Trim().Equals(modeByAppMode.ToString()))
                        {
                            matchingTestBlockInfos.Add(testBlockInfo);
                        }
                    }
                }
            }

            return matchingTestBlockInfos;
        }

        /// <summary>
        /// Returns null when saving is disabled for the current block or any step throws. The
        /// service's directory for the record is preferred; without a record or service the legacy
        /// local folder is used. The folder is created if it is missing.
        /// </summary>
        public string GetHwDeviceDependentResultDir()
        {
            try
            {
                var isDisabled = GetCurrentTestBlock()?.IsDisabled_SaveToQualityDataStore ?? false;
                if (isDisabled)
                {
                    LogWarn("Saving to QualityDataStore disabled");
                    return null;
                }

                var resultDir = TcQualityDataStore != null ? GetQualityDataDirectory(TcQualityDataStore) : null;
                if (string.IsNullOrEmpty(resultDir))
                {
                    resultDir = GetQualityDataDirectoryLegacy();
                }

                if (!string.IsNullOrEmpty(resultDir) && !Directory.Exists(resultDir))
                {
                    Directory.CreateDirectory(resultDir);
                }

                return resultDir;
            }
            catch (Exception e)
            {
                LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Without a record the result is false with status Unknown; this check comes before the
        /// disabled-saving case. A block with saving disabled counts as Passed. Otherwise the
        /// record's status decides.
        /// </summary>
        public virtual bool HasTestBlockSuccessfullyFinished(out TestStatus testStatus)
        {
            var testBlockInfo = GetCurrentTestBlock();
            testStatus = TestStatus.Unknown;
            if (TcQualityDataStore == null)
                return false;

            if (testBlockInfo?.IsDisabled_SaveToQualityDataStore == true)
            {
                testStatus = TestStatus.Passed;
                return true;
            }

            testStatus = TcQualityDataStore.Status;
            return TcQualityDataStore.Status == TestStatus.Passed;
        }

        public void SetLeadMatNo(MaterialNumberModel leadMatNo)
        {
            DataContext.LeadMatNo = leadMatNo;
        }

        /// <summary>
        /// Application modes not listed give an empty list. Production also includes DEL.
        /// </summary>
        public static List<TestCenterTestMode> FindTestModesByApplicationMode(TestCenterApplicationMode appMode)
        {
            var matchingModes = new List<TestCenterTestMode>();
            switch (appMode)
            {
                case TestCenterApplicationMode.DeliveryTest:
                    matchingModes.Add(TestCenterTestMode.DEL);
                    break;
                case TestCenterApplicationMode.FieldService:
                    matchingModes.Add(TestCenterTestMode.SAT);
                    matchingModes.Add(TestCenterTestMode.SRV);
                    break;
                case TestCenterApplicationMode.Production:
                    matchingModes.Add(TestCenterTestMode.ASS);
                    matchingModes.Add(TestCenterTestMode.JUST);
                    matchingModes.Add(TestCenterTestMode.PAR);
                    matchingModes.Add(TestCenterTestMode.FAT);
                    matchingModes.Add(TestCenterTestMode.RMA);
                    matchingModes.Add(TestCenterTestMode.TEST);
                    matchingModes.Add(TestCenterTestMode.DEL);
                    break;
            }

            return matchingModes;
        }

        /// <summary>
        /// Keeps the order of testModesByAppMode and lists each mode once. Only blocks whose
        /// TestConfig has its lowest bit set are considered. Their comma-separated modes are
        /// trimmed before being compared with the enum name.
        /// </summary>
        public static List<TestCenterTestMode> FindAvailableTestModes(List<TestCenterTestMode> testModesByAppMode, List<TestBlockInfo> testBlockInfos)
        {
            var matchingTestModes = new List<TestCenterTestMode>();
            foreach (var testModeByAppMode in testModesByAppMode)
            {
                var currentTestModeString = testModeByAppMode.ToString();
                foreach (var testBlockInfo in testBlockInfos)
                {
                    if ((testBlockInfo.TestConfig & 1u) != 0)
                    {
                        var testModesList = testBlockInfo.TestMode.Split(',');
                        foreach (var testModeFromTestSpec in testModesList)
                        {
                            if (testModeFromTestSpec.Trim().Equals(currentTestModeString) && !matchingTestModes.Contains(testModeByAppMode))
                            {
                                matchingTestModes.Add(testModeByAppMode);
                            }
                        }
                    }
                }
            }

            return matchingTestModes;
        }

        /// <summary>
        /// Read the test block infos of the delivery test modes, ordered by test order
        /// </summary>
        /// <param name="matNrModel">Material number</param>
        /// <returns></returns>
        public List<TestBlockInfo> GetTestBlockInfosByDeliveryTestModesOrderedByTestOrder(MaterialNumberModel matNrModel)
        {
            // Throws when the provider returns no blocks. Only blocks for ASS, PAR, JUST or FAT
            // are kept.
            var testBlockInfos = TestCenterTestManager.Instance.GetTestSpecDataProvider().GetTestBlockInfosByMaterialNo(matNrModel);
            if (testBlockInfos == null || testBlockInfos.Count == 0)
                throw new Exception($"GetTestBlockInfosByTestOrder; no test block found for testRunName={matNrModel.NumberSap}");

            var fixDeliveryNoPack = new[] { TestCenterTestMode.ASS, TestCenterTestMode.PAR, TestCenterTestMode.JUST, TestCenterTestMode.FAT };  // current version
            var matchingTestBlockInfos = TestCenterWorkflowControllerBase.FindTestBlocksByTestModes(testBlockInfos, fixDeliveryNoPack);
            if (matchingTestBlockInfos.Count == 1)
            {
                return matchingTestBlockInfos;
            }
            // A single match is returned as is. Otherwise blocks without a TestOrder are dropped
            // and the rest are sorted ascending by it.
            return matchingTestBlockInfos.Where(x => x.TestOrder.HasValue && x.TestOrder.HasValue).OrderBy(x => x.TestOrder).ToList();
        }
    }
}
