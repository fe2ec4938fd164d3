/*
 * Holds the list of calculations the user can add, sorted by localized header, with a tag list
 * built from the calculation categories. Items and Tags are filled only by Update, and Localize
 * then re-sorts the existing items after a language change. An item's command calls the action
 * passed to the constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class CalculationSelectorViewModel : ListViewModelBase<CalculationSelectorViewModel, CalculationSelectorItemViewModel>, ILocalizableViewModel
{
    private bool _isSelected;

    public CalculationSelectorViewModel(Action<CalculationDescription> addCalculationAction)
    {
        AddCalculationAction = addCalculationAction;
    }

    #region Model, tags & implementation

    public CalculationDescription[] Model { get; private set; }

    public Action<CalculationDescription> AddCalculationAction { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected)
                return;

            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public void Update(CalculationDescription[] model)
    {
        Model = model;
        // Items are rebuilt, not merged, so earlier item instances and their IsVisible state are
        // dropped.
        Items = new UIObservableCollection<CalculationSelectorItemViewModel>(model.Select(x => new CalculationSelectorItemViewModel(x)).OrderBy(x => x.Header.ToString()));
        // Category names are the values of the public static fields of CalculationCategories,
        // ordered by DisplayAttribute order; fields without an order sort last via int.MaxValue.
        var categories = typeof(CALREFEN.Math.Calculation.Constants.CalculationCategories).GetFields(BindingFlags.Public | BindingFlags.Static)
            .OrderBy(x => x.GetCustomAttribute<DisplayAttribute>()?.GetOrder() ?? int.MaxValue)
            .Select(x => (string)x.GetValue(null)!).ToList();
        Tags.Update(Items, categories);
    }

    public TagListViewModel Tags { get; } = new("Product_Calculation_Category_{0}");

    #endregion
    #region Localization

    public void Localize()
    {
        // Sorts in place by the header in the new language; the null check covers a Localize call
        // before the first Update.
        Items?.SortWithoutReset(i => i.Header.ToString());
    }

    #endregion
}
