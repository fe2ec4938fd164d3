/*
 * Contract supplying a value object to show as short text.
 */
using CALREFEN.UI.WPF.PropertyEditor.Mods;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public interface IMultiModePropertyModeDetailsCustomShortTextProvider
{
    object ValueAsShortText { get; }
}
