/*
 * Runs the test mode selection step. On activation the task is initialized with the application
 * mode and the SAP material number, and the available modes decide the flow. With no modes,
 * evaluation starts at once. With exactly one mode, that mode and the test block infos are written
 * to the workflow data context and evaluation starts without showing a list. With several modes,
 * the block infos are stored and one row is shown per mode. Choosing a row writes its mode to the
 * data context and enables the forward button. OnResetData clears the profiles, the mode and the
 * block infos.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Resources.Icons;
using System.Collections.Generic;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.TestMode
{
  [TaskName("SelectTestMode")]
  public class SelectTestModeViewModel : ContentViewModelBase
  {
    private TestModeListItemViewModel _selectedTestMode;
    private bool _isSelected;

    public SelectTestModeViewModel()
    {
      TestModeList = new TestModeListViewModel();
      TestModeList.SelectedItemChanged += TestModeListOnSelectedItemChanged;
    }

    private void TestModeListOnSelectedItemChanged(object sender, System.EventArgs e)
    {
      OnTestModeListSelectedItemChanged();
    }
    
    private void OnTestModeListSelectedItemChanged()
    {
      TestModeListItemViewModel selected = this.TestModeList.SelectedItem;

      if (selected == null)
      {
        // Clearing the selection empties both fields but leaves the data context's TestMode at its
        // last value.
        SelectedTestMode = null;
        IsSelected = false;
        return;
      }

      SelectedTestMode = selected;
      IsSelected = true;

      TestCenterWorkflowControllerBase workflow = GetWorkflowController();
      // The mode is written at the moment of selection, before the forward button is pressed.
      workflow.DataContext.TestMode = SelectedTestMode.TestMode;
    }

    protected override void InitializeNavigationViewModel()
    {
      AddOnNewDeviceNavigationButton();

      AddForwardNavigationButton(isEnabledFunc: () =>
      {
        // Forward stays disabled until a row is selected.
        return SelectedTestMode != null;
      });
    }

    protected override void OnResetData()
    {
      TestCenterWorkflowControllerBase workflow = GetWorkflowController();
      // Profiles are reset to an empty list, whereas the block infos are set to null.
      workflow.DataContext.TestSpecProfiles = new List<TestSpecProfile>();
      workflow.DataContext.TestMode = TestCenterTestMode.Unknown;
      workflow.DataContext.TestBlockInfos = null;
      SelectedTestMode = null;
    }

    public override void OnActivate()
    {
      TestCenterApplicationMode mode = TestCenterTestManager.Instance.ApplicationMode;
      TestCenterWorkflowControllerBase workflow = GetWorkflowController();

      // Must run before HandleOperationResult, which reads AvailableTestModes and TestBlockInfos
      // from the task.
      GetTask().Initialize(mode, workflow.DataContext.MaterialNumberByProductionOrderFromSap);

      HandleOperationResult();
    }

    private void HandleOperationResult()
    {
      List<TestCenterTestMode> availableTestModes = GetTask().AvailableTestModes;

      if (availableTestModes.Count == 0)
      {
        StartTCTaskEvaluation();
        return;
      }

      GeneralDataContext dataContext = GetWorkflowController().DataContext;

      // With exactly one mode there is no choice to make, so the list is never filled.
      if (availableTestModes.Count == 1)
      {
        dataContext.TestMode = availableTestModes[0];
        dataContext.TestBlockInfos = GetTask().TestBlockInfos;
        StartTCTaskEvaluation();
        return;
      }

      // The block infos are stored before the list is shown, so they do not depend on which mode
      // is picked.
      dataContext.TestBlockInfos = GetTask().TestBlockInfos;
      
      List<TestModeListItemViewModel> modelList = new List<TestModeListItemViewModel>();

      foreach (TestCenterTestMode testMode in availableTestModes)
      {
        TestModeListItemViewModel itemViewModel = new()
        {
          Name = testMode.ToString(), 
          TestMode = testMode
        };

        modelList.Add(itemViewModel);
      }

      TestModeList.Items = new UIObservableCollection<TestModeListItemViewModel>(modelList);
      // Raised by hand because the TestModeList property has no notifying setter.
      OnPropertyChanged(nameof(TestModeList));
    }

    private void HandleOperationException(TcTaskOperationException oe)
    {
      TestModeFailed();
    }

    private void TestModeFailed()
    {
      ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
      {
        AssignErrorMessage("Get Test Modes: Unknown error.".ToLocalizableText(), true);
        ResetCursor();
      });
    }

    public TcTaskSelectTestMode GetTask()
    {
      return base.GetTask() as TcTaskSelectTestMode;
    }

    public TestModeListViewModel TestModeList { get; set; }

    public TestModeListItemViewModel SelectedTestMode
    {
      get => _selectedTestMode;
      set
      {
        if (value == _selectedTestMode) return;
        _selectedTestMode = value;
        OnPropertyChanged();
        // Re-evaluates the forward button's enabled state after each change.
        UpdateWizardNavigation();
      }
    }

    public bool IsSelected
    {
      get => _isSelected;
      set
      {
        if (_isSelected == value) return;
        _isSelected = value;
        OnPropertyChanged();
      }
    }
  }
}
