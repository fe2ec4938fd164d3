using System;
using System.Collections.Generic;
using System.Linq;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.FieldService.Lists;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace Tool.TestCenter.ViewModel.FieldService
{
    /// <summary>
    /// Wizard step that lists the activated test blocks for the scanned device and hands the chosen
    /// test spec profile to the workflow controller. A single profile is applied automatically and
    /// the step is skipped.
    /// </summary>
    [TaskName("TC-GEN.02")]
    public class SelectTestBlockViewModel : ContentViewModelBase
    {
        private TestSpecProfileListItemViewModel _selectedProfile;

        /// <summary>The selected test block of the device.</summary>
        public TestSpecProfileListItemViewModel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                if (value == _selectedProfile) return;
                _selectedProfile = value;
                OnPropertyChanged();
                    // The wizard navigation is refreshed, so the Next button re-evaluates its
                    // enabled state.
                    UpdateWizardNavigation(null,null);
            }
        }

        private TestSpecProfileListViewModel _testSpecProfileList;

        /// <summary>The list model of the device profiles.</summary>
        public TestSpecProfileListViewModel TestSpecProfileList
        {
            get { return _testSpecProfileList; }
            set
            {
                if (value == _testSpecProfileList) return;
                _testSpecProfileList = value;
                OnPropertyChanged();
            }
        }

        private bool _isProfileSelected;

        /// <summary>
        /// Denotes whether a <see cref="SelectedProfile"/> is selected and thus the editor view can be opened.
        /// </summary>
        public bool IsProfileSelected
        {
            get { return _isProfileSelected; }
            set
            {
                if (_isProfileSelected == value)
                    return;
                _isProfileSelected = value;
                OnPropertyChanged();
            }
        }

        public SelectTestBlockViewModel()
        {
            TestSpecProfileList = new TestSpecProfileListViewModel();
            TestSpecProfileList.SelectedItemChanged += TestSpecProfileListOnSelectedItemChanged;
        }

        private void TestSpecProfileListOnSelectedItemChanged(object sender, EventArgs e)
        {
            // The list's selection is the source of truth. SelectedProfile, IsProfileSelected, the
            // profile name and the export flag are all derived from it and reset together when it
            // becomes null.
            var selectedItem = TestSpecProfileList.SelectedItem;
            if (selectedItem == null)
            {
                SelectedProfile = null;
                IsProfileSelected = false;
                CurrentProfileName = string.Empty;
                MainViewModel.Instance.IsExportDataVisible = false;
            }
            else
            {
                SelectedProfile = selectedItem;
                // An empty or null profile name falls back to the full test block id, so the
                // header never shows a blank name.
                CurrentProfileName = !string.IsNullOrEmpty(SelectedProfile.Name) ? SelectedProfile.Name : SelectedProfile.TestBlockIdFull;
                // The controller is told about the selection right away, before Next is pressed,
                // so export and later steps see the current profile.
                GetWorkflowController().SetSelectedDeviceProfile(selectedItem.TestSpecProfile);
                IsProfileSelected = true;
                MainViewModel.Instance.IsExportDataVisible = true;
            }
        }

        protected override void OnApply()
        {
            var controller = GetWorkflowController();
            // With an additional profile calibration, the profiles already held by the controller
            // are reused. Otherwise the list is rebuilt from the task's result.
            if (!GetWorkflowController().IsAdditionalProfileCalibrationRequested)
            {
                HandleOperationResult(true, GetTask().TestSpecProfiles);
            }
            else
            {
                HandleOperationResult(true, controller.DataContext.TestSpecProfiles);
            }
        }

        protected override void InitializeNavigationViewModel()
        {
            var startNewNextDeviceBtn = new GenericButtonViewModel()
            {
                Icon = CALREFEN.UI.WPF.Resources.Icons.KnownGlyphIcon.Forward,
                Command = new RelayCommand(() =>
                {
                    // Next does not run OnApply again. It aborts this step with AbortAndNext,
                    // which relies on the profile already stored on the controller by the
                    // selection handler.
                    AbortViewModelExecution(TcTaskResult.AbortAndNext);
                }),
                OrderById = 10,
                IsVisibleFunc = null,
                IsEnabledFunc = () => SelectedProfile != null,
                Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipNext"))
            };
            AddCustomButton(startNewNextDeviceBtn);
            AddOnNewDeviceNavigationButton();
        }

        protected void OnApplySingleProfile(TestSpecProfile testSpecProfile)
        {
            GetWorkflowController().SetSelectedDeviceProfile(testSpecProfile);
            MainViewModel.Instance.IsExportDataVisible = true;
            // Leaves the step at once with the only profile, so no user interaction is needed.
            AbortViewModelExecution(TcTaskResult.AbortAndNext);
        }

        protected override void OnResetData()
        {
            MainViewModel.Instance.IsExportDataVisible = false;
            // A fresh empty collection replaces the list, and the controller selection is cleared
            // as well, so no stale profile survives a device change.
            TestSpecProfileList.Items = new UIObservableCollection<TestSpecProfileListItemViewModel>();
            //reset profile selection
            GetWorkflowController().SetSelectedDeviceProfile(null);
        }

        public override void OnActivate()
        {
            // The selection is cleared before the task re-initializes, so a previous pick never
            // carries over when the step is revisited.
            IsProfileSelected = false;
            if (TestSpecProfileList!=null)
            {
                TestSpecProfileList.SelectedItem = null;
            }
            InitializeTaskWithProfileListFromTestSpec();
        }

        /// <summary>
        /// Get the TC task of this ViewModel
        /// Can be used by other ViewModels
        /// </summary>
        /// <returns></returns>
        public SelectTestBlock GetTask()
        {
            return base.GetTask() as SelectTestBlock;
        }

        #region private methods

        private void InitializeTaskWithProfileListFromTestSpec()
        {
            var controller = GetWorkflowController();
            var dataContext = controller.DataContext;

            //in case of any issue, the error shows already in the log
            List<Tests.ProtocolCheck.TestBlockInfo> testBlockInfos = new List<Tests.ProtocolCheck.TestBlockInfo>();
            try
            {
                // A TestRunnerException is only logged, and the step continues with an empty block
                // list. With an empty list the additional-calibration flag below drops to false
                // unless the controller has no profiles either.
                testBlockInfos = TestSpecDataHelper.GetActivatedTestBlockInfos(dataContext.GetTestBlocksFilteredByTestMode());
            }
            catch (Tests.TestRunnerException e)
            {
                LogWarn(e.Message + e.StackTrace);
            }

            //is calibration requested for an additional device profile without changing the basedevice calibration profile
            if (controller.IsAdditionalProfileCalibrationRequested)
            {
                //check whether the device needs to be recalibrated for this profile
                if ((testBlockInfos?.Count ?? 0) != (controller.DataContext.TestSpecProfiles?.Count ?? 0))
                {
                    controller.IsAdditionalProfileCalibrationRequested = false;
                }
                else
                {
                    var ids = controller.DataContext.TestSpecProfiles.Select(x => x.TestBlockIdFull).ToList();
                    controller.IsAdditionalProfileCalibrationRequested = 
                        testBlockInfos.All(x => ids.Contains(x.TestBlockIdFull));
                }
            }
            
            // The task must be initialized with the device and block list before evaluation
            // starts, because StartTCTaskEvaluation runs the task that later leads to OnApply.
            GetTask().Initialize(dataContext.SpectrometerDevice, testBlockInfos);
            StartTCTaskEvaluation();
        }

        private void HandleOperationResult(
            bool executionResult, 
            List<TestSpecProfile> taskTestSpecProfiles)
        {
            if (executionResult)
            {
                // The list is touched only on the UI thread, because this may be called from the
                // task evaluation.
                ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                {
                    // Force the view model to update the list view so that it resets internal data.
                    // Note: The controller stores a reference of the test spec profiles. By assigning it
                    // to the controller before assigning it to the view model, we force the internal
                    // automatic update mechanism to NOT interpret the list as changed and trigger another
                    // update that would throw an exception about a changed collection. This is important 
                    // when the same spec profile list is loaded several times.
                    GetWorkflowController().SetTestSpecProfiles(taskTestSpecProfiles);

                    // automatically select profile if only one profile is present because 
                    // some devices (LEPTON) are at this point not visible due to different demo mode settings
                    if (taskTestSpecProfiles.Count == 1)
                    {
                        var profile = taskTestSpecProfiles[0];
                        OnApplySingleProfile(profile);
                    }
                    else
                    {
                        var items = new List<TestSpecProfileListItemViewModel>();
                        foreach (var testSpecProfile in taskTestSpecProfiles)
                        {
                            var item = new TestSpecProfileListItemViewModel()
                            {
                                TestSpecProfile = testSpecProfile,
                                TestBlockIdFull = testSpecProfile.TestBlockIdFull,
                                Name = testSpecProfile.Name,
                                Description = testSpecProfile.Description,
                                IsProfiledDevice = testSpecProfile.IsProfiledDevice,
                                //for legacy adapt, is already done by legacy step
                                ShowIsCheckedIcon = testSpecProfile.IsProfiledDevice
                                    ? testSpecProfile.IsProfileAlreadyCalibrated
                                    : testSpecProfile.IsAlreadyDone,
                                ShowMeasurementIcon = testSpecProfile.IsProfiledDevice ? testSpecProfile.IsProfileReferenceDeleted : false
                            };
                            items.Add(item);
                            LogInfo($"{testSpecProfile.Name} - isProfiledDevice={testSpecProfile.IsProfiledDevice}");
                        }

                        TestSpecProfileList.Items = new UIObservableCollection<TestSpecProfileListItemViewModel>(items);
                        // The selection is cleared after the items are replaced, so the user must
                        // pick explicitly and the Next button stays disabled until then.
                        TestSpecProfileList.SelectedItem = null;
                    }
                });
            }
            else
            {
                ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                {
                    AssignErrorMessage("Get Device Profile: Unknown error.".ToLocalizableText());
                });
            }
        }

        private void HandleOperationException(TcTaskOperationException oe)
        {
            LogError(oe);

            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                var message = oe.GetLocalizableMessageString().ToLocalizableText();
                AssignErrorMessage(message);
                LogError(message.LocalizeInvariant());
                ResetCursor();
            });
        }

        #endregion
    }
}
