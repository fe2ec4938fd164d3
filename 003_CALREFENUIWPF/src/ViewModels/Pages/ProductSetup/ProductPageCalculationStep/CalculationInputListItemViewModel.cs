/*
 * Represents one input slot of a calculation and lets the user bind it to an output of another
 * calculation or a database result. The bound output lives in Model.Output. Update re-syncs that
 * output against the step's outputs cache and derives the label, category, output-name text and
 * result types the row displays. SelectResult opens a selection dialog, and its callback writes
 * the choice back, logs it, marks the step modified and refreshes the parent. PerformModelCheck
 * picks this row's check result, falling back to CalculationModelCheckResult, which the owning
 * list assigns.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CM = CALREFEN.Common.Data;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep
{
  public class CalculationInputListItemViewModel : ListItemViewModelBase<CalculationInputListViewModel, CalculationInputListItemViewModel>, IModelCheckableViewModel
  {
    private LazyLocalizationString _label;
    private LazyLocalizationString _category;
    private LocalizableText[] _outputNames;
    private object _resultTypes;
    /// <summary>
    /// Set by the owning list from the calculation's own check results; it is surfaced only when
    /// PerformModelCheck finds no problem specific to this input.
    /// </summary>
    internal ModelCheckResultViewModel CalculationModelCheckResult;
    private ModelCheckResultViewModel _modelCheckResult;
    /// <summary>
    /// Taken from the shared static counter in the constructor, so each instance gets a distinct
    /// number; it becomes the Source of the check results created here.
    /// </summary>
    private readonly long _id;

    private static long _nextId;

    public InputResultDefinition Model { get; private set; }

    public LazyLocalizationString Label
    {
      get => _label;
      private set
      {
        if (value == _label)
        {
          return;
        }

        _label = value;
        OnPropertyChanged();
      }
    }

    public LazyLocalizationString Category
    {
      get => _category;
      private set
      {
        if (value == _category)
        {
          return;
        }

        _category = value;
        OnPropertyChanged();
      }
    }

    public LocalizableText[] OutputNames
    {
      get => _outputNames;

      private set
      {
        if (value == _outputNames)
        {
          return;
        }

        _outputNames = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Typed as object because Update stores either the bound output's single ResultType or, when
    /// nothing is bound, the whole InputTypes collection.
    /// </summary>
    public object ResultTypes
    {
      get => _resultTypes;

      set
      {
        if (value == _resultTypes)
        {
          return;
        }

        _resultTypes = value;
        OnPropertyChanged();
      }
    }

    public ModelCheckResultViewModel ModelCheckResult
    {
      get => _modelCheckResult;

      private set
      {
        if (value == _modelCheckResult)
        {
          return;
        }

        _modelCheckResult = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Always yields exactly one entry, which is null until a check result has been assigned.
    /// </summary>
    public IEnumerable<ModelCheckResultViewModel> EnumerateModelCheckResults()
    {
      yield return ModelCheckResult;
    }

    public System.Windows.Input.ICommand SelectResultCommand { get; }
    /// <summary>
    /// Offers only outputs whose source is a calculation or database, whose calculation is not the
    /// one owning this input, and whose result type is accepted by this input; the current binding,
    /// if any, is preselected.
    /// </summary>
    public void SelectResult(Action onAfterSelectedInputResultsChanged)
    {
      var step = List.Parent.Step;
      var inputTypes = Model.InputTypes;
      var sourceTypes = new[] {ResultSourceType.Calculation, ResultSourceType.Database};
      var allOutputs = step.OutputsCache.AvailableOutputs
        .Select(x => x.Output)
        .Where(x =>
          sourceTypes.Contains(x.ResultSourceType)
          && x.CalculationName != List.Parent.Model[0].CalculationName //NOTE: We still have to disable since those outputs are usually still used in the calculation itself and would lead to circular dependencies.
          && inputTypes.Contains(x.ResultType))
        .ToList();
      var preSelectedResults = new List<ResultDescription>();
      if (Model.Output != null)
      {
        preSelectedResults.Add(Model.Output);
      }

      // The third argument is true only when this input accepts temporal results.
      var dialog = new SelectOutputResultDialogViewModel("Select input result".Localize()
        , false
        , Model.InputTypes.Contains(ResultType.Temporal)
        , step.DialogHost
        , allOutputs, preSelectedResults
        , step.OutputsCache
        , (_, newSelectedResults) =>
        {
          // The model is updated and logged before the caller's callback runs, so the callback
          // sees the new binding.
          OnSelectedInputResultsChanged(newSelectedResults);
          onAfterSelectedInputResultsChanged?.Invoke();
        }
      );
      step.DialogHost.ShowDialog(dialog, DialogPriority.Default);
    }

    private void SelectResult()
    {
      SelectResult(null);
    }

    private void OnSelectedInputResultsChanged(List<ResultDescription> newSelectedResults)
    {
      // Only the first selected result is kept; an empty selection clears the binding to null.
      Model.Output = newSelectedResults.FirstOrDefault();
      var step = List.Parent.Step;
      // The change is logged under a four-part path: step header, calculation name, "Inputs", and
      // this input's label.
      step.ProductDefinition.LogSimplePropertyChange(
        new string[]
        {
          (string)step.HeaderKey.ToLocalizableText(),
          List.Parent.Name,
          (string)"Inputs".ToLocalizableText(),
          Label.GetLocalizableString()
        },
        Model.Output);
      step.SetIsModified();
      List.Parent.Refresh();
    }

    /// <summary>
    /// Rebuilds display state from Model; the output list holds at most one entry, the current
    /// binding.
    /// </summary>
    public void Update()
    {
      var allOutputMappings = new List<ResultDescription>();
      if (Model.Output != null)
      {
        allOutputMappings.Add(Model.Output);
      }

      // Cache syncing is skipped when the item is not attached to a list, since the cache is
      // reached through List.Parent.Step.
      if (List != null)
      {
        var updated = false;
        for (var i = 0; i < allOutputMappings.Count; i++)
        {
          var resultDescription = allOutputMappings[i];
          // When the cache holds a result with the same ID that is not Equals to the stored one, a
          // clone of the cached result replaces it; for example, a binding whose cached copy
          // changed is swapped for a clone of that copy.
          if (List.Parent.Step.OutputsCache.AvailableOutputsMap.TryGetValue(resultDescription.ResultID
                , out var outputResultDefinition)
              && outputResultDefinition != null
              && !resultDescription.Equals(outputResultDefinition.Output)
              )
          {
            allOutputMappings[i] = outputResultDefinition.Output.Clone();
            updated = true;
          }
        }

        if (updated)
        {
          Model.Output = allOutputMappings.First();
        }
      }

      Label = new LazyLocalizationString(Model.ResultLabel);
      Category = new LazyLocalizationString(Model.Category);
      // Shows "..." when unbound; otherwise a constant shows just its name, and any other result
      // shows "calculation / category / name", or "calculation / name" when the category is empty.
      OutputNames = allOutputMappings.Count == 0
        ? new[] {new LocalizableText(false, "...")} 
        : allOutputMappings
          .Select(output => output is ConstantResultDescription
            ? new LocalizableText(false, "{0}", new LazyLocalizationString(output.GetResultName()))
            : !string.IsNullOrEmpty(output.ResultCategory)
            ? new LocalizableText(false, "{0} / {1} / {2}", new LazyLocalizationString(output.CalculationName),
              new LazyLocalizationString(output.ResultCategory), new LazyLocalizationString(output.GetResultName()))
            : new LocalizableText(false, "{0} / {1}", new LazyLocalizationString(output.CalculationName), new LazyLocalizationString(output.GetResultName()))
          )
          .ToArray();

      ResultTypes = Model.Output?.ResultType ?? (object)Model.InputTypes;
    }

    public void Update(InputResultDefinition model)
    {
      Model = model;
      Update();
    }

    /// <summary>
    /// Checks run in order and the first match wins: a non-constant binding that is missing from
    /// the cache, then a binding that is itself in a dependency loop, then one whose aggregated
    /// inputs include a looped node.
    /// </summary>
    public void PerformModelCheck()
    {
      var outputsCache = List.Parent.Step.OutputsCache;
      var outputGraph = outputsCache?.ResultGraph;
      ResultGraphNode outputNode = null;
      // With no binding the lookup uses Guid.Empty; with no graph or no match, outputNode stays
      // null and both loop checks are skipped.
      outputGraph?.IdToNode.TryGetValue(Model.Output?.ResultID ?? Guid.Empty, out outputNode);
      if (Model.Output != null
          && !(Model.Output is ConstantResultDescription)
          && !outputsCache.AvailableOutputsMap.ContainsKey(Model.Output.ResultID)
         )
      {
        ModelCheckResult = new ModelCheckResultViewModel(
          new CM.ModelCheckResult()
          {
            Message = "Product_Calculation_InputInvalid",
            Source = _id.ToString(CultureInfo.InvariantCulture)
          }, List.Parent.Parent.Select);
      }
      else if (outputNode != null && outputNode.IsInCircularDependency)
      {
        ModelCheckResult = new ModelCheckResultViewModel(
          new CM.ModelCheckResult()
          {
            Message = "WRN_INPUT_RESULT_CREATES_LOOP",
            Source = _id.ToString(CultureInfo.InvariantCulture),
            Type = CM.ModelCheckResultType.Warning
          }, List.Parent.Parent.Select);
      }
      else if (outputNode != null && outputNode.AggregateInputs(null).Any(x => x.IsInCircularDependency))
      {
        ModelCheckResult = new ModelCheckResultViewModel(
          new CM.ModelCheckResult()
          {
            Message = "WRN_INPUT_RESULT_DEPENDSON_LOOP_CREATING_RESULT",
            Source = _id.ToString(CultureInfo.InvariantCulture),
            Type = CM.ModelCheckResultType.Warning
          }, List.Parent.Parent.Select);
      }
      else
      {
        // No input-specific issue was found, so the result supplied by the list is shown.
        ModelCheckResult = CalculationModelCheckResult;
      }
    }

    public CalculationInputListItemViewModel(InputResultDefinition model)
    {
      _id = _nextId++;
      Update(model);
      // The command uses the parameterless overload, so no callback follows the selection.
      SelectResultCommand = new RelayCommand(SelectResult);
    }
  }
}
