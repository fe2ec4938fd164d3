/*
 * Keeps the input row view models in step with a calculation's InputResultDefinitionCollection and
 * gives each row its share of the calculation's check results. Rows are matched to definitions by
 * ResultLabel, so existing rows are updated in place instead of being recreated.
 */
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep
{
  public class CalculationInputListViewModel : ListViewModelBase<CalculationInputListViewModel, CalculationInputListItemViewModel>
  {
    private bool _willHaveItems;

    public CalculationInputListViewModel(CalculationDetailsViewModel parent)
    {
      Parent = parent;
    }

    public CalculationDetailsViewModel Parent { get; private set; }

    public bool WillHaveItems
    {
      get => _willHaveItems;

      set
      {
        if (value == _willHaveItems)
        {
          return;
        }

        _willHaveItems = value;
        OnPropertyChanged();
      }
    }

    public void Update(InputResultDefinitionCollection inputs, ModelCheckResult[] modelCheckResults)
    {
      // Set before the items are rebuilt; it is false for both a null and an empty collection.
      WillHaveItems = inputs != null && inputs.Count > 0;
      ListUpdateHelper.UpdateItems(Items, items => Items = items, inputs,
        (x, y) => x.ResultLabel == y.ResultLabel,
        x => x.Model,
        x => new CalculationInputListItemViewModel(x),
        (x, y) => x.Update(y));

      if (Items == null)
      {
        return;
      }

      // Without check results, every row's fallback is cleared so that no stale results remain.
      if (modelCheckResults == null)
      {
        foreach (var item in Items)
        {
          item.CalculationModelCheckResult = null;
        }
      }
      else
      {
        foreach (var item in Items)
        {
          // Each result's Source is decoded into an input label and matched against the row's
          // label; a row with no matching result gets whatever Create returns for null.
          item.CalculationModelCheckResult = ModelCheckResultViewModel.Create(
            modelCheckResults.FirstOrDefault(x => CalculationDescription.DecodeInputResultLabelFromModelCheckResultSource(x.Source) == item.Model.ResultLabel)
            , Parent.Parent.Select
          );
        }
      }
    }
  }
}
