/*
 * Represents one output column of a calculation results grid, with a header and a toggle. At most
 * one column is toggled at a time. Toggling it shows that column's details on every input row, and
 * untoggling clears them.
 */
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;


public class OutputColumnViewModel :
    ViewModelBase
{
    private LazyLocalizationString _header;
    private bool _isToggled;


    public ResultDescription Model { get; private set; }
    public MultiplexedCalculationDetailsViewModel Parent { get; private set; }
    public LazyLocalizationString Header { get => _header; private set { if (value == _header) return; _header = value; OnPropertyChanged(nameof(Header)); } }
    public bool IsToggled { get => _isToggled; private set { if (value == _isToggled) return; _isToggled = value; OnPropertyChanged(nameof(IsToggled)); } }


    public RelayCommand ToggleFullDetailsCommand { get; private set; }

    /// <summary>
    /// Any other toggled column is switched off first, so this column's index is the only one in
    /// use.
    /// </summary>
    private void ToggleFullDetails()
    {
        var toggledColumn = Parent.OutputColumns.FirstOrDefault(x => x.IsToggled);
        if(toggledColumn != null && toggledColumn != this)
            toggledColumn.IsToggled = false;

        IsToggled = !IsToggled;

        // The column's position in OutputColumns is used as the index into each row's Details. The
        // two must stay in the same order.
        var columnIndex = Parent.OutputColumns.IndexOf(this);
        foreach(var inputRow in Parent.InputRows.Items.OfType<InputResultRowViewModel>())
            inputRow.SelectedDetails = IsToggled ? inputRow.Details[columnIndex] : null;
    }


    public OutputColumnViewModel(ResultDescription model, MultiplexedCalculationDetailsViewModel parent)
    {
        Model = model;
        Parent = parent;
        // The header is built from the result description's label.
        Header = new LazyLocalizationString(model.ResultLabel);
        ToggleFullDetailsCommand = new RelayCommand(ToggleFullDetails);
    }
}
