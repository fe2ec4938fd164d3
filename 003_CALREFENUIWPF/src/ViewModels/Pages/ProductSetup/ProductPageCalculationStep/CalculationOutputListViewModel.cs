/*
 * Keeps the output rows of one calculation's details in line with its output definitions, pairing
 * rows with outputs by result ID.
 */
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class CalculationOutputListViewModel(CalculationDetailsViewModel parent) : ListViewModelBase<CalculationOutputListViewModel, CalculationOutputListItemViewModel>
{
    #region Model & implementation

    public CalculationDetailsViewModel Parent { get; private set; } = parent;

    public void Update(OutputResultDefinitionCollection outputs)
    {
        // Rows may toggle enable state unless the step is in process and this is the source
        // calculation. The flag reaches only newly created rows, as matched rows just get
        // Update(y).
        var canChangeIsEnabled = !Parent.Step.IsInProcess || !Parent.IsSourceCalculation;
        ListUpdateHelper.UpdateItems(Items, items => Items = items, outputs, (x, y) => x.Output.ResultID == y.Output.ResultID, x => x.Model,
            x => new CalculationOutputListItemViewModel(x, canChangeIsEnabled), (x, y) => x.Update(y));
    }

    #endregion
}
