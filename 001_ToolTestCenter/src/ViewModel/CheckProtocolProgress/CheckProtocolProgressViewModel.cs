/*
 * Runs a protocol progress check over the test blocks of the current delivery test and shows each
 * block's state. On activation it builds one row per test block in test order. A background task
 * then locates the quality data directory, collects its INI files except the running log, and
 * passes them to CheckProtocolProgressRunner. Back on the app thread it copies each block's status
 * and file date into the rows and mirrors them into the shared TestProgressViewModel. It then
 * marks the current block active and starts task evaluation, and a failed run aborts the step.
 * OnResetData clears the shared list unless additional profile calibration is requested.
 */
namespace Tool.TestCenter.ViewModel.CheckProtocolProgress
{
    using global::Tool.TestCenter.Core;
    using global::Tool.TestCenter.ViewModel.Component;
    using global::Tool.TestCenter.ViewModel.DeliveryTest.TestRunner;
    using global::Tool.TestCenter.Workflow;
    using global::Tool.TestCenter.Workflow.Tasks;
    using CALREFEN.Babel;
    using CALREFEN.UI.Base;
    using CALREFEN.UI.WPF;
    using EvraFen.QualityData;
    using EvraFen.QualityData.Services;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Tool.TestCenter.Tests.ProtocolCheck;

    /// <summary>
    /// One row per test block. SetupCheckProtocolProgressList creates it as Incomplete and not
    /// analysed, and the runner's results update it later on the app thread.
    /// </summary>
    public class CheckProtocolProgressListItemViewModel : ListItemViewModelBase<CheckProtocolProgressListViewModel, CheckProtocolProgressListItemViewModel>
    {
        #region fields

        private string _testBlockName;
        private string _testBlock;
        private int? _testOrder;
        private TestStatus _testBlockState;
        private bool _isTestBlockAnalized;
        /// <summary>
        /// Stays null unless the runner has a date for this block and that date passes the ordering
        /// rule in OnStartCheckProtocolProgress.
        /// </summary>
        private DateTime? _iniFileDate;
        #endregion
        #region properties

        public DateTime? IniFileDate
        {
            get { return _iniFileDate; }
            set
            {
                _iniFileDate = value;
                OnPropertyChanged(nameof(IniFileDate));
            }
        }

        public string TestBlockName
        {
            get { return _testBlockName; }
            set
            {
                _testBlockName = value;
                OnPropertyChanged(nameof(TestBlockName));
            }
        }

        public string TestBlock
        {
            get { return _testBlock; }
            set
            {
                _testBlock = value;
                OnPropertyChanged(nameof(TestBlock));
            }
        }

        public int? TestOrder
        {
            get { return _testOrder; }
            set
            {
                _testOrder = value;
                OnPropertyChanged(nameof(TestOrder));
            }
        }

        public TestStatus TestBlockState
        {
            get { return _testBlockState; }
            set
            {
                _testBlockState = value;
                OnPropertyChanged(nameof(TestBlockState));
            }
        }

        public bool IsTestBlockAnalized
        {
            get { return _isTestBlockAnalized; }
            set
            {
                _isTestBlockAnalized = value;
                OnPropertyChanged(nameof(IsTestBlockAnalized));
            }
        }

        #endregion
        #region constructor

        public CheckProtocolProgressListItemViewModel()
        {
            
        }

        #endregion

        
    }

    #region CheckProtocolProgressListViewModel
    public class CheckProtocolProgressListViewModel : ListViewModelBase<CheckProtocolProgressListViewModel, CheckProtocolProgressListItemViewModel>
    {
        public CheckProtocolProgressListViewModel()
        {
            
        }
    }
    #endregion

    #region CheckProtocolProgressViewModel
    /// <summary>
    /// The TaskName attribute ties this view model to the CheckProtocolProgress task; GetTask casts
    /// the base task to TcTaskCheckProtocolProgress, which yields null for any other task type.
    /// </summary>
    [TaskName("CheckProtocolProgress")]
    public class CheckProtocolProgressViewModel : ContentViewModelBase
    {
        public CheckProtocolProgressListViewModel CheckProtocolProgressList
        {
            get; set;
        }

        public CheckProtocolProgressViewModel()
        {
            CheckProtocolProgressList = new CheckProtocolProgressListViewModel();
        }
        protected override void InitializeNavigationViewModel()
        {
            AddForwardNavigationButton();
            AddOnNewDeviceNavigationButton();
        }
        protected override void OnResetData()
        {
            if (GetWorkflowController().IsAdditionalProfileCalibrationRequested)
            {
                return; //no need to verify test block list if we calibrate additional profiles.
            }

            // Clears and hides the shared test progress list through
            // TestProgressViewModel.ResetTestProgressList.
            ResetTestProgressList();
        }
        
        public override void OnActivate()
        {
            LogInfo(nameof(OnActivate));

            OnStartCheckProtocolProgress();
        }

        public TcTaskCheckProtocolProgress GetTask()
        {
            return base.GetTask() as TcTaskCheckProtocolProgress;
        }
        /// <summary>
        /// The method runs synchronously up to building the rows, then queues the file lookup and
        /// runner on a thread-pool task. The finally block resets the cursor and sets IsSuccess
        /// once the task is queued, not when it finishes.
        /// </summary>
        private void OnStartCheckProtocolProgress()
        {
            var wfc = GetWorkflowController();
            var tbi = wfc.DataContext.GetCurrentTestBlock();

            // With no current block, or a test order of null or 0, the check is skipped and the
            // step counts as successful.
            if (tbi == null || tbi.TestOrder == null || tbi.TestOrder == 0)
            {
                LogInfo("Check Protocol Progress skipped.");
                IsSuccess = true;
                StartTCTaskEvaluation();
                return;
            }
            
            this.SetCursorWait();

            // The block list comes from the production-order material and is ordered by test
            // order, which the INI date rule below relies on.
            var testBlockInfos = wfc.GetTestBlockInfosByDeliveryTestModesOrderedByTestOrder(wfc.DataContext.MaterialNumberByProductionOrderFromSap);

            // IsSuccess is still set, but an error message is shown and task evaluation is not
            // started.
            if (testBlockInfos == null)
            {
                IsSuccess = true;
                this.ResetCursor();
                AssignErrorMessage(new LocalizableText(true, "CheckProtocolProgress_NoTestBlocksFoundMessage"), true);
                return;
            }

            // The rows are built before the task starts, so they appear as Incomplete while the
            // check runs.
            SetupCheckProtocolProgressList(testBlockInfos, tbi);
            try
            {
                Task.Run(() =>
                {
                    
                    try
                    {
                        // GetDeliveryTestNotOlderInDays is called twice, once with true, so the
                        // runner gets a normal and a maximum age limit.
                        TimeSpan delTestNotOlderInDays = wfc.GetDeliveryTestNotOlderInDays();
                        TimeSpan delTestNotOlderInDaysMax = wfc.GetDeliveryTestNotOlderInDays(true);
                        bool suppressCheckNotInDays = wfc.GetDeliveryTestSuppressCheckNotInDays();

                        
                        var devicType = TestCenterWorkflowControllerBase.GetDeviceTypeBySystemType(tbi.SystemType);
                        var qualityService = new QualityDataFileService(TestCenterTestManager.Instance.GetResultDirGlobal());
                        var iniDirectory = qualityService.GetQualityDataDirectory(devicType,
                            wfc.DataContext.MaterialNumberByProductionOrderFromSap.GetSpcNumberExcel(),
                            wfc.DataContext.SerialNumber.GetValueMinLength6()); 

                        // Stays empty if the directory does not exist, and the runner still runs
                        // with no files.
                        string[] files = Array.Empty<string>();
                        if (Directory.Exists(iniDirectory))
                        {
                            var helper = new ProtocolCheckDataPathHelper(iniDirectory, tbi, wfc.DataContext.SerialNumber);
                            files = helper.GetDataIniFiles().Where(s => !s.Contains("_DeliveryTest.ini")).ToArray(); //Exclude actual LogFile
                        }

                        // An empty file list only logs a warning; the runner's result decides
                        // success.
                        if (files.Length == 0)
                        {
                            LogWarn($"No files '*_DeliveryTest.ini' found in path={iniDirectory}");
                        }

                        var runner = new global::TestCenter.Tests.ProtocolCheck.CheckProtocolProgressRunner(files, testBlockInfos, wfc.DataContext.MaterialNumberByProductionOrderFromSap, wfc.DataContext.SerialNumber, tbi, delTestNotOlderInDays, delTestNotOlderInDaysMax, suppressCheckNotInDays);
                        var executionResult = runner.Execute();

                        // Results are applied through the app thread because they change
                        // properties of the bound rows and view models.
                        ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                            () =>
                            {
                                // dateMax starts at DateTime.MinValue and holds the latest INI
                                // date seen so far in runner order; prevTestBlockOrder starts at
                                // 0.
                                DateTime dateMax = new DateTime();
                                int? prevTestBlockOrder = 0;

                                foreach (var testBlockInfo in runner.TestBlockInfoList)
                                {
                                    // Every block the runner reports needs a row with the same
                                    // short id, otherwise updateItem is null.
                                    var updateItem = CheckProtocolProgressList.Items.FirstOrDefault(item => item.TestBlock == testBlockInfo.Key.TestBlockIdShort);
                                    updateItem.IsTestBlockAnalized = true;
                                    updateItem.TestBlockState = testBlockInfo.Value;
                                    if (runner.IniFilesDatesDict.TryGetValue(updateItem.TestBlock, out DateTime iniFileDate))
                                    {
                                        // A date is shown if it is not older than any earlier
                                        // date, and always when the row has the same test order as
                                        // the previous one. Example: block A, order 1, day 10,
                                        // then block B, order 2, day 8: 8 < 10 and the orders
                                        // differ, so B's date stays hidden. With order 1, B's date
                                        // would show.
                                        if ((prevTestBlockOrder == updateItem.TestOrder && iniFileDate <= dateMax) ||
                                            iniFileDate >= dateMax)
                                        {
                                            updateItem.IniFileDate = iniFileDate;
                                        }

                                        if (iniFileDate > dateMax)
                                        {
                                           dateMax = iniFileDate;
                                        }
                                    }

                                    // Updated for every row, even one without an INI date, so the
                                    // same-order test always compares with the directly preceding
                                    // row.
                                    prevTestBlockOrder = updateItem.TestOrder;
                                }

                                if (executionResult)
                                {
                                    LogInfo($"Check Protocol Progress success.");
                                }
                                else
                                {
                                    LogWarn("Check Protocol Progress failed.");

                                    AssignErrorMessage(new LocalizableText(true, "CheckProtocolProgress_ErrorMessage"), false);

                                    // A failed check aborts with Failed, yet the rows are still
                                    // published and evaluation still starts below.
                                    AbortViewModelExecution(TcTaskResult.Failed);
                                }

                                // The final rows are copied into the shared TestProgressViewModel
                                // first, because SetActiveTestBlock searches that copied list.
                                InitializeTestProgressList(CheckProtocolProgressList.Items);
                                SetActiveTestBlock(tbi);

                                StartTCTaskEvaluation();
                            }
                        );
                    }
                    catch (Exception e)
                    {
                        // Exceptions thrown inside the task are reported on the app thread, and
                        // evaluation is not started in that case.
                        HandleProductionDbException(e);
                    }
                });
            }
            catch (Exception e)
            {
                // Only catches failures while queuing the task; errors inside it go to the inner
                // catch.
                HandleProductionDbException(e);
            }
            finally
            {
                this.ResetCursor();
                IsSuccess = true;
            }
        }

        private void InitializeTestProgressList(IList<CheckProtocolProgressListItemViewModel> testProgressList)
        {
            TcViewModelManager.Instance.TestCenterCentralViewModel.TestProgressVM.InitializeTestProgressList(testProgressList);
        }

        private void SetActiveTestBlock(TestBlockInfo tbi)
        {
            TcViewModelManager.Instance.TestCenterCentralViewModel.TestProgressVM.SetActiveTestBlock(tbi);
        }

        private void ResetTestProgressList()
        {
            TcViewModelManager.Instance.TestCenterCentralViewModel.TestProgressVM.ResetTestProgressList();
        }

        /// <summary>
        /// Replaces Items with a new collection on each call and selects the current block's row,
        /// or nothing if its short id is absent.
        /// </summary>
        private void SetupCheckProtocolProgressList(List<TestBlockInfo> TestBlockInfoList, TestBlockInfo currentTestBlockInfo)
        {
            var checkProtocolProgressListItems = new List<CheckProtocolProgressListItemViewModel>();
            foreach (var item in TestBlockInfoList)
            {
                var listItem = new CheckProtocolProgressListItemViewModel()
                {
                    TestBlockName = item.TestBlockName,
                    TestBlock = item.TestBlockIdShort,
                    TestOrder = item.TestOrder,
                    IsTestBlockAnalized = false,
                    TestBlockState = TestStatus.Incomplete
                };
                checkProtocolProgressListItems.Add(listItem);
            }

            CheckProtocolProgressList.Items = new UIObservableCollection<CheckProtocolProgressListItemViewModel>(checkProtocolProgressListItems);
            CheckProtocolProgressList.SelectedItem = CheckProtocolProgressList.Items.FirstOrDefault(item => item.TestBlock == currentTestBlockInfo.TestBlockIdShort);
            OnPropertyChanged(nameof(CheckProtocolProgressList));
        }

        /// <summary>
        /// Logs the exception and shows the localized unexpected-error message with its text. It
        /// runs on the app thread, so the background task can call it.
        /// </summary>
        private void HandleProductionDbException(Exception e)
        {
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                () =>
                {
                    LogError(e);
                    AssignErrorMessage(new LocalizableText(true, "CheckProtocolProgress_UnexpectedError", e.Message), true);
                }
            );
        }
    }
    #endregion
}
