/*
 * Edits the layout setting of one result view cell, or of a selected cell range, as a three-step
 * dialog: choose a type, choose results, set options. The constructor takes the selected items'
 * settings out of the view and adds a working setting in their place: a clone of the cell's old
 * setting, or a new one spanning the selection. It then preselects the stored results and hooks
 * every type's result lists. Each type or result change writes into that working setting,
 * refreshes the live cell and, when OK is possible, reports it through the selection callback. OK
 * hands old items, old setting and new setting to the caller when something changed; otherwise it
 * and Cancel put the old settings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

#pragma warning disable CA1303 // Do not pass literals as localized parameters

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
  public class EditViewDialogViewModel : MessageDialogViewModel
  {
    public EditViewDialogViewModel(ResultViewItemViewModel cellsSelection, AvailableOutputsCache outputsCache, ResultViewType[] viewTypes,
      Action<List<ResultViewItemViewModel>, ViewItemSetting, ViewItemSetting> okAction, Action<ViewItemSetting> onResultSelectionChanged)
    {
      _okAction = okAction;
      _onResultSelectionChanged = onResultSelectionChanged;

      CellsSelection = cellsSelection;

      // Captured before their settings are removed, so that Cancel can re-add exactly these items
      // and the OK callback receives them.
      OldItems = View.NonEmptyItems.Where(x => x.IsSelected).ToList();
      foreach (var resultViewItemViewModel in OldItems)
      {
        View.Model.ViewItemSettings.Remove(resultViewItemViewModel.Model);

      }

      View.ClearSelection();

      _oldModel = cellsSelection.Model;
      // Edits go to a clone so that HasChanges can compare against the untouched old setting; a
      // new setting takes the position and span of the selection.
      Model = _oldModel == null ? new ViewItemSetting { Column = cellsSelection.Column, ColumnSpan = cellsSelection.ColumnSpan, Row = cellsSelection.Row, RowSpan = cellsSelection.RowSpan } : _oldModel.Clone();

      var viewTypeForModel = Model.ResultType;
      if (Model.Settings == null && viewTypeForModel != ResultViewType.None)
      {
        Model.Settings = viewTypeForModel.CreateViewItemSetting();
      }

      // Adding the working setting makes the view produce an item for it, which the First lookup
      // below needs; without it First throws.
      View.Model.ViewItemSettings.Add(Model);

      Cell = View.NonEmptyItems.First(x => x.Model == Model);
      // Only when exactly one item was replaced and both it and the new cell hold result content
      // does the new cell take over the old content, so the existing display carries over.
      var cellContent = OldItems.Count == 1 ? Cell.Content as ResultViewItemResultViewModelBase : null;
      var oldItemContent = OldItems.Count == 1 ? OldItems[0].Content as ResultViewItemResultViewModelBase : null;
      if (cellContent != null && oldItemContent != null)
      {
        Cell.Content = oldItemContent;
        Cell.Update(Model);
      }

      if (Cell.Content is ResultViewItemEmptyCellViewModel)
      {
        Cell.Content = ResultViewItemEmptyCellViewModel.Instance2;
      }

      HighlightedContextPath = new ViewModelBase[] { Cell, Cell.Content };

      Style = MessageDialogStyle.DefaultNoLine;
      Caption = "Configure view settings".ToLocalizableText();

      ViewTypes = new ViewTypeListViewModel(viewTypes, outputsCache);
      ViewTypes.SelectedItem = ViewTypes.Items.FirstOrDefault(x => x.Model == viewTypeForModel);
      ViewTypes.SelectedItemChanged += OnViewTypesSelectedItemChanged;

      // List 0 is always hooked; list 1 only where the type has a second list.
      foreach (var item in ViewTypes.Items)
      {
        if (item.Results != null)
        {
          item.Results.Items[0].Results.SelectedItemsChanged += OnResultsSelectedItemsChanged;
          item.Results.Items[0].Results.ResultItemDoubleClicked += OnResultsResultItemDoubleClicked;
          if (item.Results.Items.Count > 1)
          {
            item.Results.Items[1].Results.SelectedItemsChanged += OnResultsSelectedItemsChanged;
            item.Results.Items[1].Results.ResultItemDoubleClicked += OnResultsResultItemDoubleClicked;
          }
        }

        if (item.IsSelected)
        {
          if (item.Results != null)
          {
            // For ResultList the first stored ID is looked up in list 0 and the second in list 1,
            // so IDs [A, B] select A in the first list and B in the second; other types search
            // list 0 for every ID. Select may raise SelectedItemsChanged here, which the null
            // check on ResultsStep absorbs.
            var resultsToSelect = Model.GetResultOrResults().Select(x => x.ResultID).ToList();
            if (item.Model == ResultViewType.ResultList)
            {
              if (resultsToSelect.Count > 0)
              {
                var firstResult = item.Results.Items[0].Results.ResultItems.FirstOrDefault(x => resultsToSelect[0] == x.Model.ResultID);
                if (firstResult != null)
                {
                  firstResult.Select();
                }
                if (resultsToSelect.Count > 1)
                {
                  var secondResult = item.Results.Items[1].Results.ResultItems.FirstOrDefault(x => resultsToSelect[1] == x.Model.ResultID);
                  if (secondResult != null)
                  {
                    secondResult.Select();
                  }
                }
              }
            }
            else
            {
              foreach (var result in item.Results.Items[0].Results.ResultItems.Where(x => resultsToSelect.Contains(x.Model.ResultID)))
              {
                result.Select();
              }
            }
          }

          // The current type shares the working Settings instance, so leaving it and coming back
          // restores that same instance; every other type starts with fresh settings.
          item.SettingsModel = Model.Settings;
        }
        else
        {
          item.SettingsModel = item.Model.CreateViewItemSetting();
        }
      }

      TypeStep = new EditViewDialogTypeStepViewModel(ViewTypes);
      ResultsStep = new EditViewDialogResultsStepViewModel(ViewTypes.SelectedItem?.Results);
      OptionsStep = new EditViewDialogOptionsStepViewModel(Cell, View.Editor);
      OptionsStep.Options.PropertyModified += OnOptionsPropertyModified;

      // The dialog opens on TypeStep when no type is set. It opens on ResultsStep when the type
      // supports result selection, the build is not Garmerio or a cache was given, and either no
      // results are chosen or the cell's check message is "Product_View_OutputInvalid". Otherwise
      // it opens on OptionsStep.
      Steps = new StepsViewModel { Items = new UIObservableCollection<StepsItemViewModel> { TypeStep, ResultsStep, OptionsStep }, SelectedItem = Model.ResultType == ResultViewType.None ? TypeStep : ((!UserInterface.IsGarmerio || outputsCache != null) && Model.ResultType.SupportsResultSelection() && (!Model.GetResultOrResults().Any() || (CellsSelection.ModelCheckResult != null && CellsSelection.ModelCheckResult.Model.Message == "Product_View_OutputInvalid")) ? ResultsStep : OptionsStep) };

      OkCommand = new RelayCommand(Ok, CanOk);
      #pragma warning disable CA1303 // Do not pass literals as localized parameters
      Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), OkCommand, true, false) { Dialog = this });
      Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), Cancel, false, true, true) { Dialog = this });
      #pragma warning restore CA1303 // Do not pass literals as localized parameters
    }

    public ViewItemSetting Model { get; private set; }

    public StepsViewModel Steps { get; private set; }
    public EditViewDialogTypeStepViewModel TypeStep { get; private set; }
    public EditViewDialogResultsStepViewModel ResultsStep { get; private set; }
    public EditViewDialogOptionsStepViewModel OptionsStep { get; private set; }

    public ViewTypeListViewModel ViewTypes { get; private set; }

    public RelayCommand OkCommand { get; private set; }

    private void Ok()
    {
      // Without changes OK behaves like Cancel, so the view always ends up restored or handed to
      // the OK callback.
      Close();
      if (HasChanges())
      {
        _okAction(OldItems, _oldModel, Model);
      }
      else
      {
        Cancel();
      }
    }

    /// <summary>
    /// A new cell counts as changed once a type is chosen. An existing one counts as changed if its
    /// type, its result set or its Settings instance differs. Results are compared sorted by
    /// ResultID, so the order of selection does not matter.
    /// </summary>
    private bool HasChanges()
    {
      if (_oldModel == null)
      {
        return Model.ResultType != ResultViewType.None;
      }
      if ((_oldModel.ResultType == Model.ResultType) && _oldModel.GetResultOrResults().OrderBy(x => x.ResultID).SequenceEqual(Model.GetResultOrResults().OrderBy(x => x.ResultID)))
      {
        return !ReferenceEquals(_oldModel.Settings, Model.Settings);
      }
      return true;
    }

    private bool CanOk()
    {
      var count = Model.GetResultOrResults().Count;
      var viewType = Model.ResultType;
      // Garmerio skips the minimum result count check; every other build needs at least
      // MinimumResultsCount results.
      return _okAction != null && viewType != ResultViewType.None && (UserInterface.IsGarmerio || viewType.MinimumResultsCount() <= count);
    }

    private void Cancel()
    {
      // Undoes the constructor: removes the working setting and re-adds each old setting. It then
      // copies the result and the context command state from the old content into the content the
      // view builds for it.
      View.Model.ViewItemSettings.Remove(Model);
      foreach (var item in OldItems)
      {
        View.Model.ViewItemSettings.Add(item.Model);

        var viewItem = View.NonEmptyItems.First(x => ReferenceEquals(x.Model,item.Model)).Content as ResultViewItemResultViewModelBase;
        var contentItem = item.Content as ResultViewItemResultViewModelBase;
        if (viewItem != null && contentItem != null && contentItem.Result != null)
        {
          viewItem.SetResult(contentItem.ViewResult);
        }
        if (viewItem != null && contentItem != null)
        {
          viewItem.ContextCommandsEnabled = contentItem.ContextCommandsEnabled;
        }
      }
      if (CellsSelection.Content is ResultViewItemCellsSelectionViewModel)
      {
        // Points are inset by 0.1 so they fall inside the edge cells: column 2 with span 3 gives x
        // from 2.1 to 4.9.
        View.SelectRange(new Point(CellsSelection.Column + 0.1, CellsSelection.Row + 0.1), new Point(CellsSelection.Column + CellsSelection.ColumnSpan - 0.1, CellsSelection.Row + CellsSelection.RowSpan - 0.1));
      }
      else if (OldItems.Any())
      {
        View.NonEmptyItems.First(x => ReferenceEquals(x.Model,OldItems[0].Model)).Select();
      }
      // Listeners get the old setting so that any preview built from the edits is reverted.
      _onResultSelectionChanged?.Invoke(_oldModel);
    }

    private ResultViewItemViewModel CellsSelection { get; }
    private ResultViewViewModel View => CellsSelection.View;
    private readonly Action<List<ResultViewItemViewModel>, ViewItemSetting, ViewItemSetting> _okAction;
    private readonly Action<ViewItemSetting> _onResultSelectionChanged;
    private readonly ViewItemSetting _oldModel;
    private List<ResultViewItemViewModel> OldItems { get; }
    private ResultViewItemViewModel Cell { get; }

    private void OnOptionsPropertyModified(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only when SaveTo returns true are listeners told about the change, and then only if OK is
      // currently possible.
      if (OptionsStep.SaveTo(Cell, e))
      {
        OnDataQueryRelevantOptionChanged();
      }
    }

    private void OnDataQueryRelevantOptionChanged()
    {
      if (OkCommand.CanExecute(null))
      {
        _onResultSelectionChanged?.Invoke(Model);
      }
    }


    /// <summary>
    /// A double-click on a result acts as OK whenever OK is allowed.
    /// </summary>
    private void OnResultsResultItemDoubleClicked(ResultListResultItemViewModel item)
    {
      if (OkCommand.CanExecute(null))
      {
        OkCommand.Execute(null);
      }
    }

    private void OnViewTypesSelectedItemChanged(object sender, EventArgs e)
    {
      if (ViewTypes.SelectedItem != null)
      {
        // Type and settings come from the chosen list entry. Settings typed before switching away
        // therefore stay with that entry.
        Model.Settings = ViewTypes.SelectedItem.SettingsModel;
        Model.ResultType = ViewTypes.SelectedItem.Model;

        ResultsStep.Results = ViewTypes.SelectedItem.Results;

        Steps.SelectedItem = Model.ResultType.SupportsResultSelection() ? ResultsStep : OptionsStep;

        // Rebuilds the result selection from the new type's lists; the handler ignores its
        // arguments.
        OnResultsSelectedItemsChanged(null, null);

        OptionsStep?.Update(Cell);
      }
      else
      {
        // With no entry selected the working setting is reset, which also disables OK.
        Model.ResultType = ResultViewType.None;
        Model.Settings = null;

        ResultsStep.Results = null;

        OnResultsSelectedItemsChanged(null, null);
      }

      UpdateCommands(OkCommand);
    }

    private void OnResultsSelectedItemsChanged(object sender, EventArgs e)
    {
      // Handlers are subscribed and results preselected before ResultsStep exists, so early
      // selection events are ignored here.
      if (ResultsStep == null)
      {
        return;
      }
      // Selections of list 0 come first, followed by those of list 1, which is the order the
      // constructor uses to preselect ResultList IDs.
      var results = ResultsStep.Results?.Items[0].Results.SelectedResultItems.Select(x => x.Model).ToList() ?? new List<ResultDescription>();
      if ((ResultsStep.Results != null) && (ResultsStep.Results.Items.Count > 1))
      {
        results.AddRange(ResultsStep.Results.Items[1].Results.SelectedResultItems.Select(x => x.Model).ToList());
      }
      Model.SetResultOrResults(results);

      // The live cell and the options step follow every selection change, so the view previews the
      // edit before OK.
      Cell.Update(Model);
      OptionsStep?.Update(Cell);
      if (OkCommand.CanExecute(null))
      {
        _onResultSelectionChanged?.Invoke(Model);
      }
      UpdateCommands(OkCommand);
    }

  }
}
