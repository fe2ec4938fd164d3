/*
 * Offers a WPF font weight as a pick list and mirrors the chosen item into the property value.
 * Init builds one item per distinct weight and selects the item matching the value, or the model
 * default when the value is null; only then does it attach the change handler. User picks flow
 * into Value through OnValuesSelectedItemChanged, while OnUpdate pushes Value back into the
 * selection.
 */
using System;
using System.Linq;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// View model for the <see cref="IFontWeightProperty"/> class.
/// </summary>
public class FontWeightPropertyViewModel : PropertyListItemViewModel
{
    /// <summary>
    /// Gets all possible values for the property.
    /// </summary>
    public SimpleListBoxViewModel Values { get; private set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="FontWeightPropertyViewModel"/> class.
    /// </summary>
    /// <param name="property">The property model.</param>
    public FontWeightPropertyViewModel(IProperty property) : base(property, true)
    {
        Init();
    }

    private void Init()
    {
        // Reflection reads every static property of FontWeights. Distinct drops properties that
        // return an equal weight, and the items are sorted by OpenType weight number, lightest
        // first.
        Values = new SimpleListBoxViewModel
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>(typeof(FontWeights).GetProperties().Select(x => (FontWeight)x.GetValue(null)).Distinct().OrderBy(x => x.ToOpenTypeWeight()).Select(x => new SimpleListBoxItemViewModel
            {
                Header = $"FontWeight_{x}".ToLocalizableText(),
                Value = x
            }))
        };
        Values.SelectedItem = Values.Items.FirstOrDefault(x => x.Value.Equals(Value ?? Model.DefaultValue));
        Values.SelectedItemChanged += OnValuesSelectedItemChanged;
    }

    private void OnValuesSelectedItemChanged(object sender, EventArgs e)
    {
        if (Values.SelectedItem != null)
        {
            Value = Values.SelectedItem.Value;
        }
        else
        {
            if (Model.IsOptional)
            {
                // A cleared selection empties the value only for optional properties; otherwise
                // the previous value stays.
                Value = null;
            }
        }
    }

    /// <inheritdoc />
    public override object ValueAsShortText => Values.SelectedItem?.Header;

    /// <inheritdoc />
    protected override void OnUpdate()
    {
        // Detaching the handler keeps this resync from writing the selected value back into Value.
        Values.SelectedItemChanged -= OnValuesSelectedItemChanged;
        Values.SelectedItem = Values.Items.FirstOrDefault(x => x.Value.Equals(Value ?? Model.DefaultValue));
        Values.SelectedItemChanged += OnValuesSelectedItemChanged;
        IsDefault = Value == null || Equals(Value, Model.DefaultValue);
    }
}
