/*
 * Represents one input result row of a multiplexed calculation and links it to the calculation
 * whose first input is that result. PerformModelCheck flags the row when its result is no longer
 * among the step's available outputs, exposing at most one check result. GetPersistedOutput maps
 * an output definition to the instance stored in that calculation.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class InputResultRowViewModel : ResultListResultItemViewModel, IModelCheckableViewModel
{
    private OutputForInputDetailsViewModel _selectedDetails;
    private ModelCheckResultViewModel _modelCheckResult;

    #region Model & implementation

    public MultiplexedCalculationDetailsViewModel Parent { get; private set; }

    /// <summary>
    /// Recomputed on each read; First throws if no calculation in Parent.Model has this result as
    /// its first input.
    /// </summary>
    public CalculationDescription Calculation => Parent.Model.First(x => x.Inputs[0].Output.ResultID == Model.ResultID);

    public UIObservableCollection<OutputForInputDetailsViewModel> Details { get; private set; }

    public OutputForInputDetailsViewModel SelectedDetails
    {
        get => _selectedDetails;
        set
        {
            if (value == _selectedDetails)
                return;

            _selectedDetails = value;
            OnPropertyChanged(nameof(SelectedDetails));
        }
    }

    public InputResultRowViewModel(ResultDescription model, MultiplexedCalculationDetailsViewModel parent) : base(model)
    {
        Parent = parent;
        Details = new UIObservableCollection<OutputForInputDetailsViewModel>();
    }

    public ModelCheckResultViewModel ModelCheckResult
    {
        get => _modelCheckResult;
        set
        {
            if (value == _modelCheckResult)
                return;

            _modelCheckResult = value;
            OnPropertyChanged(nameof(ModelCheckResult));
        }
    }

    /// <summary>
    /// Always yields exactly one entry, which is null before any check or after a passing one.
    /// </summary>
    public IEnumerable<ModelCheckResultViewModel> EnumerateModelCheckResults()
    {
        yield return ModelCheckResult;
    }

    public void PerformModelCheck()
    {
        // Constant results always pass. Any other result missing from AvailableOutputsMap, e.g.
        // result ID 7, gets a check with Source Input_7 whose callback is Parent.Parent.Select.
        if (Model is not ConstantResultDescription &&
            !Parent.Step.OutputsCache.AvailableOutputsMap.ContainsKey(Model.ResultID))
            ModelCheckResult = new ModelCheckResultViewModel(new ModelCheckResult
            {
                Message = "Product_Calculation_InputInvalid",
                Source = "Input_" + Model.ResultID
            }, Parent.Parent.Select);
        else
            ModelCheckResult = null;
    }

    public OutputResultDefinition GetPersistedOutput(OutputResultDefinition model)
    {
        // Matches by result ID; First throws when the calculation has no such output.
        return Calculation.Outputs.First(x => x.Output.ResultID == model.Output.ResultID);
    }

    #endregion
}
