/*
 * Marker shapes for scatter graphs; Circle has value 0, so it is the default.
 */
namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public enum SCScatterGraphMarkerType
    {
        Circle,
        Square,
        Triangle,
        Plus
    }
}
