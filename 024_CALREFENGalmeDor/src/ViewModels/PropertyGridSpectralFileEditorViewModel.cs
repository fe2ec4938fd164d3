/*
 * Editor view model for a spectral file property that adds nothing beyond passing the descriptor
 * to the base editor.
 */
using Microsoft.Win32;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels;

public class PropertyGridSpectralFileEditorViewModel : PropertyGridEditorViewModel
{
    public PropertyGridSpectralFileEditorViewModel(ObservableComposablePropertyDescriptor descriptor)
        : base(descriptor)
    {
    }
}
