/*
 * Wraps one available calculation type as a selectable entry that can be filtered by tag. Header
 * and description are localization keys built from the calculation type, and tags come from the
 * comma-separated category. The command hands the model to the parent list's add action.
 */
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class CalculationSelectorItemViewModel : ListItemViewModelBase<CalculationSelectorViewModel, CalculationSelectorItemViewModel>, ITaggedItem
{
    private bool _isVisible = true;

    public CalculationSelectorItemViewModel(CalculationDescription model)
    {
        Model = model;
        Header = ("Product_Calculation_" + Model.CalculationType + "_Name").ToLocalizableText();
        Description = ("Product_Calculation_" + Model.CalculationType + "_Description").ToLocalizableText();
        // A null category yields no tags; " Flow, Level,,Flow" yields Flow and Level, trimmed,
        // with no blanks or repeats.
        Tags = (model.CalculationCategory ?? string.Empty).Split(',')
            .Select(y => y.Trim())
            .Where(y => !string.IsNullOrEmpty(y))
            .Distinct()
            .ToArray();
        Command = new RelayCommand(() => List.AddCalculationAction.Invoke(Model));
    }

    #region Model & implementation

    public CalculationDescription Model { get; private set; }

    public LazyLocalizationString Header { get; }

    public LazyLocalizationString Description { get; }

    /// <summary>
    /// Rebuilt on each read, so searches use the current language's text.
    /// </summary>
    public string[] SearchableText => [Header.ToString(), Description.ToString()];

    public string[] Tags { get; }

    public int Importance => Model.Importance;

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible)
                return;

            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    #endregion
    #region Command Command

    public ICommand Command { get; }

    #endregion
}
