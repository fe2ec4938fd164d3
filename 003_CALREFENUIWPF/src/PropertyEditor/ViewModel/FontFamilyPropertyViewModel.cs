/*
 * Edits a FontFamily property through a list box of the system font families, sorted by source
 * name. Picking an entry writes the property value. Model updates move the selection without
 * writing back.
 */
using System.Linq;
using System.Windows.Media;
using CALREFEN.Common;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// ViewModel for <see cref="FontFamily"/> as <see cref="IProperty"/>
/// </summary>
public class FontFamilyPropertyViewModel : PropertyListItemViewModel
{


    public SimpleListBoxViewModel FontFamilies { get; private set; }

    public FontFamilyPropertyViewModel(IProperty property) : base(property, true)
    {
    Init();
    }

    private void Init()
    {
        FontFamilies = new SimpleListBoxViewModel()
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>(Fonts.SystemFontFamilies.OrderBy(x => x.Source).Select(x => new SimpleListBoxItemViewModel()
            {
                Header = new LazyLocalizationString(x.Source),
                Value = x
            })),
        };

        // Matches Value, or the default when Value is null; if nothing matches, nothing is
        // selected. The handler is attached only afterwards, so this initial selection does not
        // write Value.
        FontFamilies.SelectedItem = FontFamilies.Items.FirstOrDefault(x => x.Value.Equals( Value ?? Model.DefaultValue));
        FontFamilies.SelectedItemChanged += OnFontFamiliesSelectedItemChanged;
    }

    private void OnFontFamiliesSelectedItemChanged(object sender, System.EventArgs e)
    {
        if (FontFamilies.SelectedItem != null)
        {
            Value = FontFamilies.SelectedItem.Value;
            return;
        }

        // A cleared selection resets the value only for optional properties; otherwise the last
        // value stays.
        if (Model.IsOptional)
        {
            Value = null;
        }
    }

    protected override void OnUpdate()
    {
        // The handler is detached around the resync, so moving the selection to match the model
        // does not write Value back.
        FontFamilies.SelectedItemChanged -= OnFontFamiliesSelectedItemChanged;
        FontFamilies.SelectedItem = FontFamilies.Items.FirstOrDefault(x => x.Value.Equals(Value ?? Model.DefaultValue));
        FontFamilies.SelectedItemChanged += OnFontFamiliesSelectedItemChanged;

        IsDefault = Value == null || this.Value.Equals(Model.DefaultValue);
    }
}
