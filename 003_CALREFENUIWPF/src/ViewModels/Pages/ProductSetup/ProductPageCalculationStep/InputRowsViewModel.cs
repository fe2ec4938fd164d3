/*
 * Result list for a multiplexed calculation's inputs. It passes the available outputs cache to its
 * base list and overrides CreateResultItem so each row is an InputResultRowViewModel tied to the
 * parent details.
 */
using CALREFEN.Math.Calculation;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class InputRowsViewModel : ResultListViewModel
{
    public InputRowsViewModel(MultiplexedCalculationDetailsViewModel parent, AvailableOutputsCache availableOutputsCache) : base(availableOutputsCache)
    {
        Parent = parent;
    }

    #region Model & implementation

    public MultiplexedCalculationDetailsViewModel Parent { get; private set; }

    protected override ResultListResultItemViewModel CreateResultItem(ResultDescription result)
    {
        return new InputResultRowViewModel(result, Parent);
    }

    #endregion
}
