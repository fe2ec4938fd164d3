/*
 * Brush kinds that can be chosen, from None through gradients and images to Stripes.
 */
namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public enum BrushType
{
    None,
    Solid,
    LinearGradient,
    RadialGradient,
    Image,
    Stripes
}
