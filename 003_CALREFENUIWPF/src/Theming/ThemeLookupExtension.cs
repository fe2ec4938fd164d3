/*
 * Binds to a key on the element's own ThemeManager2Base.Theme attached property: key Accent gives
 * the path (ThemeManager2Base.Theme).Accent.
 */
using System.Windows.Data;
using System.Windows.Markup;

namespace CALREFEN.UI.WPF.Theming
{
    [MarkupExtensionReturnType(typeof(object))]
    public class ThemeLookupExtension : Binding
    {
        public ThemeLookupExtension(string key) : base("(ThemeManager2Base.Theme)." + key)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.Self);
        }
    }
}
