using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep
{
  public class CalculationListViewModel : EditableListViewModelBase<CalculationListViewModel, CalculationListItemViewModel>
  {
    public ProductPageCalculationStepViewModel Step { get; private set; }

    public CalculationListViewModel(ProductPageCalculationStepViewModel step)
    {
      Step = step;
    }

    /// <summary>
    /// Left empty on purpose: calculations are not added from this list.
    /// </summary>
    protected override void AddItem()
    {
    }

    /// <summary>
    /// Updates the items of the CalculationListViewModel collection.
    /// </summary>
    /// <param name="calculationDescriptions">A list of CalculationDescription which corresponds to the calculations to be updated.</param>
    /// <remarks>
    /// This method updates the items of the CalculationListViewModel collection by first
    /// calling the GroupBy method on the CalculationDescription collection in order to group
    /// the items by name. It then casts this grouping to List, and then calls the ListUpdateHelper.UpdateItems method.
    /// </remarks>
    public void Update(CalculationDescriptionCollection calculationDescriptions)
    {
      // Descriptions sharing a name are grouped into one row, in order of first appearance.
      var groupedDescriptions = calculationDescriptions
        .GroupBy(x => x.CalculationName)
        .Select(x => x.ToList());

      ListUpdateHelper.UpdateItems(Items, items => Items = items, groupedDescriptions,
        // ReSharper disable once ReplaceWithSingleAssignment.True
        (x, y) => x == y || x[0].CalculationName == y[0].CalculationName,
        x => x.Model,
        x => new CalculationListItemViewModel(x, Step),
        (x, y) => x.Update(y)
      );
      if (Items == null)
      {
        return;
      }

      // A separator is drawn under the last source calculation of each run, where the next row is
      // not a source calculation or the list ends. For example, with source, source, other, it
      // appears only under the second row.
      for (var i = 0; i < Items.Count; i++)
      {
        Items[i].ShowSeparator = Items[i].IsSourceCalculation && (i + 1 == Items.Count || !Items[i + 1].IsSourceCalculation);
      }
    }
  }
}
