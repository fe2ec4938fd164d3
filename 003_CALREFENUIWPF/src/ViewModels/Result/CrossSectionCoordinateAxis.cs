/*
 * Axis choice for a cross section; Auto is the default value, 0.
 */
namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public enum CrossSectionCoordinateAxis
    {
        Auto,
        XAxis,
        YAxis
    }
}
