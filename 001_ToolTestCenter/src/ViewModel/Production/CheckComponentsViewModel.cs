/*
 * Runs a production step that checks a list of components against scanned matrix codes. OnActivate
 * disables the list, clears the scan text, initializes the task with the current test block and
 * the SAP material number, and then starts task evaluation. OnApply turns the task's component
 * configuration into rows, reads each row's short text from the production database, and selects
 * the first row. Each new value written to MatrixCodeId is checked against the selected
 * component's mask and then compared on a worker thread. The result is stored and saved through
 * the task, the selection moves on, and the forward button is enabled only when every row has
 * passed.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.Resources.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tool.TestCenter.Core.MatrixCode;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ProductionDatabase.Data.Production;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.Production
{
  [TaskName("CheckComponents")]
  public class CheckComponentsViewModel : ContentViewModelBase
  {
    /// <summary>
    /// Becomes false only when a non-empty scan fails the selected component's mask. It is set back
    /// to true at the start of each check and by OnResetData.
    /// </summary>
    private bool _matrixCodeIDIsValid;
    private string _matrixCodeId;

    public CheckComponentsViewModel()
    {
      ComponentsList = new ComponentsListViewModel();
      // The subscription lasts as long as this view model, so every selection change updates the
      // row borders.
      ComponentsList.SelectedItemChanged += ComponentsListOnSelectedItemChanged;
    }

    private void ComponentsListOnSelectedItemChanged(object sender, EventArgs e)
    {
      OnComponentsListSelectedItemChanged();
    }
    
    private void OnComponentsListSelectedItemChanged()
    {
      // show border, if element is selected and the list is disabled
      foreach (ComponentsListListItemViewModel item in ComponentsList.Items)
      {
        // The border stays only on the selected row while the list is disabled.
        // HandleOperationResult creates every row with its border on, and a selection event then
        // clears the border on all other rows.
        item.IsBorderVisible = !ComponentsList.IsComponentsListEnabled && item.IsSelected;
      }
    }

    protected override void InitializeNavigationViewModel()
    {
      // forward button
      var forwardButton = new GenericButtonViewModel()
      {
        Icon = KnownGlyphIcon.Check,
        Command = new RelayCommand(() =>
        {
          // Leaves the step with AbortAndNext instead of running a separate navigation.
          AbortViewModelExecution(TcTaskResult.AbortAndNext);
        }),
        OrderById = 10,
        IsVisibleFunc = null,
        IsEnabledFunc = () => IsSuccess,
        Tooltip = new("WizardNavigationViewModel_TooltipNext".ToLocalizableText())
      };
      AddCustomButton(forwardButton);

      // summary button
      AddOnRequestSummaryPageNavigationButton();
    }

    protected override void OnApply()
    {
      // Builds the rows from the components list held by the task, not from a returned value.
      HandleOperationResult(GetTask().ComponentsList);
    }

    public override void OnActivate()
    {
      ComponentsList.IsComponentsListEnabled = false;
      // If the text was non-empty, clearing it runs the scan check, which returns at once on an
      // empty value.
      MatrixCodeId = string.Empty;

      TryGetComponentsList();

      // The task is initialized before evaluation starts, so the task already has its inputs when
      // evaluation begins.
      StartTCTaskEvaluation();
    }

    protected override void OnResetData()
    {
      MatrixCodeIdIsValid = true;
    }

    private void TryGetComponentsList()
    {
      SetCursorWait();

      TcTaskCheckComponents task = GetTask();
      TestCenterWorkflowControllerBase workflow = GetWorkflowController();
      Tests.ProtocolCheck.TestBlockInfo currentTestBlockInfo = workflow.GetCurrentTestBlock();
      MaterialNumberModel materialNumberFromSapProduction = workflow.DataContext.MaterialNumberByProductionOrderFromSap;

      // Passes the current test block and the material number from the SAP production order to the
      // task.
      task.Initialize(currentTestBlockInfo, materialNumberFromSapProduction);
    }

    private void HandleOperationResult(List<Core.ConfigData.TestSpecComponentConfigData> componentsList)
    {      
      // When there are no components, the step succeeds and moves to the next page. The loop below
      // then adds no rows and leaves an empty collection.
      if (componentsList.Count == 0)
      {
        IsSuccess = true;
        OnNextPage();
      }

      var itemList = new List<ComponentsListListItemViewModel>();

      foreach (Core.ConfigData.TestSpecComponentConfigData componentConfigData in componentsList)
      {
        string materialNumberDisplay = componentConfigData.MaterialNumber.GetNumberFormatted();
        // The formatted number is the database key. Only the first record's short text is used,
        // and it is empty when the result is null or has no records.
        IList<MaterialData> materialDataByMaterialNumberFromDB = TcCenterTaskBase.ProductionTaskServiceInstance.LoadMaterialDataById(materialNumberDisplay);
        string materialNumberShortText = materialDataByMaterialNumberFromDB is not null && materialDataByMaterialNumberFromDB.Count > 0 
          ? materialDataByMaterialNumberFromDB[0].Materialkurztext 
          : string.Empty;

        var itemViewModel = new ComponentsListListItemViewModel()
        {
          MaterialNumber = componentConfigData.MaterialNumber.NumberSap,
          MaterialNumberDisplay = componentConfigData.FormattedMaterialNumber,
          Name = componentConfigData.Name.Localize(),
          Identifier = componentConfigData.Identifier,
          IsBorderVisible = true,
          MaterialShortText = materialNumberShortText
        };

        itemList.Add(itemViewModel);
      }

      // Replaces the whole collection, so rows are built in the same order as the task list. This
      // lets a row index be used as an index into the task list.
      ComponentsList.Items = new UIObservableCollection<ComponentsListListItemViewModel>(itemList);

      // select first element of the list
      if(ComponentsList.Items.Count > 0) 
      {
        ComponentsList.SelectedItem = ComponentsList.Items[0];
      }            

      // Raised by hand because the ComponentsList property has no notifying setter.
      OnPropertyChanged(nameof(ComponentsList));
    }

    private void HandleOperationException(TcTaskOperationException oe)
    {
      // Marshals to the app thread because this may be reached from a worker thread.
      ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
      {
        AssignErrorMessage("Get Components List: Unknown error.".ToLocalizableText(), true);
        ResetCursor();
      });
    }

    private int GetSelectedIndex()
    {
      // Returns -1 when nothing matches. If Items is null, the lifted comparison with a null count
      // is false, so the loop does not run.
      int selectedIdx = -1;

      for (int idx = 0; idx < this.ComponentsList.Items?.Count; ++idx)
      {
        if (this.ComponentsList.Items[idx] == ComponentsList.SelectedItem)
        {
          return idx;
        }
      }

      return selectedIdx;
    }

    private void CheckIfMaterialNumberFromMatrixCodeIsEqualMaterialNumberOfSelectedComponent()
    {
      try
      {
        // Reset on every check, so an earlier failed scan does not stay flagged.
        MatrixCodeIdIsValid = true; 

        // This also covers the delayed clearing in the finally block below.
        if (string.IsNullOrEmpty(MatrixCodeId))
        {
          return;
        }

        TcTaskCheckComponents task = GetTask();
        int selectedIdx = GetSelectedIndex();

        if (selectedIdx >= task.ComponentsList.Count)
        {
          return;
        }

        Core.ConfigData.TestSpecComponentConfigData cfgData = task.ComponentsList[selectedIdx];
        // Parses the scanned text with the mask of the selected component.
        var scannedMatrixCode = new MatrixCodeModel(MatrixCodeId, cfgData.Mask);

        if (!scannedMatrixCode.IsValid())
        {
          MatrixCodeIdIsValid = false;
          return;
        }

        // The comparison and saving run on a thread-pool thread without being awaited, so all
        // exceptions are caught inside.
        _ = Task.Run(() =>
        {
          try
          {
            SetCursorWait();
            string materialnummerIdOfMatrixCodeWithSID = scannedMatrixCode.GetMaterialNumberId(false);
            // If the code carries no material number, the check counts as passed. Otherwise the
            // code's number must equal the configured material number.
            bool sucessfullyCheckedLocal = string.IsNullOrEmpty(materialnummerIdOfMatrixCodeWithSID) || new MaterialNumberModel(materialnummerIdOfMatrixCodeWithSID).Equals(cfgData.MaterialNumber);
            ComponentsListListItemViewModel item = this.ComponentsList.Items[selectedIdx];
            item.SuccessfullyChecked = sucessfullyCheckedLocal;
            // On a mismatch an empty serial is stored and saved under the row's Identifier, which
            // replaces any earlier serial.
            item.SerialNumber = sucessfullyCheckedLocal ? scannedMatrixCode.GetSerialNumberId(true) : string.Empty;
            task.SaveSerialNumberOfComponent(item.Identifier, item.SerialNumber);
            // True only when every row has passed. For example, with three rows of which two
            // already passed, a third match gives true and the selection does not advance.
            IsSuccess = this.ComponentsList.Items.All(x => x.SuccessfullyChecked);
            UpdateWizardNavigation();
            if (!IsSuccess && sucessfullyCheckedLocal)//if serial number is invalid or not present we don't select the next item in ui
            {
              // Advances only after a match when rows are still open, so after a mismatch the same
              // row stays selected for a rescan.
              IncrementSelection();
            }
          }
          catch (TcTaskOperationException oex)
          {
            LogError(oex);
            HandleOperationException(oex);
          }
          catch (Exception e)
          {
            HandleException(e);
          }
          finally
          {
            ResetCursor();

            // After 500 ms the scan text is cleared on the app thread. Because the setter ignores
            // equal values, clearing is what lets the same code be scanned again.
            _= Task.Run(async () =>
            { 
              await Task.Delay(500);

              ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
              {
                MatrixCodeId = string.Empty;
              });
            });
          }
        });
      }
      catch (Exception e)
      {
        HandleException(e);
      }
    }

    private void IncrementSelection()
    {
      // Stops before the last index, so when the last row is selected nothing changes. For
      // example, with 3 rows and index 2 selected, i goes only to 1. Rows are matched by
      // reference.
      for (var i = 0; i < this.ComponentsList.Items.Count - 1; i++)
      {
        if (ReferenceEquals(ComponentsList.Items[i], ComponentsList.SelectedItem))
        {
          ComponentsList.SelectedItem = ComponentsList.Items[i + 1];
          return;
        }
      }
    }

    public TcTaskCheckComponents GetTask()
    {
      // The as-cast yields null if the base task is of another type.
      return base.GetTask() as TcTaskCheckComponents;
    }

    /// <summary>
    /// The setter raises no notification, so replacing the list needs an explicit
    /// OnPropertyChanged.
    /// </summary>
    public ComponentsListViewModel ComponentsList { get; set; }

    public bool MatrixCodeIdIsValid
    {
      get => _matrixCodeIDIsValid;
      set
      {
        if (Equals(_matrixCodeIDIsValid, value)) return;
        _matrixCodeIDIsValid = value;
        OnPropertyChanged();
      }
    }

    public string MatrixCodeId
    {
      get => _matrixCodeId;
      set
      {
        if (Equals(_matrixCodeId, value)) return;
        _matrixCodeId = value;
        OnPropertyChanged();
        // Runs the whole check synchronously from the setter, so typing or binding a value starts
        // a scan check.
        CheckIfMaterialNumberFromMatrixCodeIsEqualMaterialNumberOfSelectedComponent();
      }
    }
  }
}
