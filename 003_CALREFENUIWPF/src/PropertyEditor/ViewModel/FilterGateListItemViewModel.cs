/*
 * Edits one gate element through three text fields: X, Ymin and Ymax. Each setter parses all three
 * texts into the model, with NaN as the fallback value. It then re-reads the model, so the fields
 * show the model's own formatting, and reports the change to the property several levels up.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Product.Filter;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// Describe a <see cref="FilterGateElement"/> in a list
/// </summary>
public class FilterGateListItemViewModel : FilterElementListItemViewModel
{
    #region Initializing and Disposing

    /// <summary> initializing class members </summary>
    public FilterGateListItemViewModel(FilterGateElement model) : base(model)
    {
        Model = model;

        // This fills the backing fields directly instead of calling UpdateModel, so construction
        // neither writes the model nor touches List.
        UpdatePrivates();
    }

    #endregion

    #region Public Properties

    public FilterGateElement Model { get; private set; }
    
    private string? _x;
    public string? X
    {
        get => _x;
        set
        {
            if (value == _x)
            {
                return;
            }
            _x = value;

            UpdateModel();
            UpdatePrivates();

            OnPropertyChanged();
        }
    }

    private string? _yMin;
    public string? Ymin
    {
        get => _yMin;
        set
        {
            if (value == _yMin)
            {
                return;
            }
            _yMin = value;

            UpdateModel();
            UpdatePrivates();

            OnPropertyChanged(nameof(Ymin));
        }
    }

    private string? _yMax;
    public string? Ymax
    {
        get => _yMax;
        set
        {
            if (value == _yMax)
            {
                return;
            }
            _yMax = value;

            UpdateModel();
            UpdatePrivates();

            OnPropertyChanged(nameof(Ymax));
        }
    }

    #endregion

    #region Private Methods

    private void UpdatePrivates()
    {
        // double.Equals treats NaN as equal to NaN, unlike ==, so an unset coordinate becomes an
        // empty string. Other values are formatted with the current culture's ToString.
        _x = Model.X.Equals(double.NaN) ? string.Empty : Model.X.ToString();
        _yMin = Model.YMin.Equals(double.NaN) ? string.Empty : Model.YMin.ToString();
        _yMax = Model.YMax.Equals(double.NaN) ? string.Empty : Model.YMax.ToString();
    }

    private void UpdateModel()
    {
        Model.X = _x.ToDouble(double.NaN);
        Model.YMax = _yMax.ToDouble(double.NaN);
        Model.YMin = _yMin.ToDouble(double.NaN);

        // List.Parent is the owning filter panel or wall. In both cases its interface List is the
        // filter list, so this one chain serves gates at both nesting levels. The name passed is
        // that of the model of the property holding the filter list.
        this.List.Parent.List.Parent.List.Parent.InvokePropertyModified(this.List.Parent.List.Parent.Model.Name);
    }
    
    #endregion
}
