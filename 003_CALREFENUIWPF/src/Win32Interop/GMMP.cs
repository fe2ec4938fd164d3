/*
 * Resolution values for the Win32 GetMouseMovePointsEx resolution argument.
 */
namespace CALREFEN.UI.WPF.Win32Interop
{
    public enum GMMP
    {
        USE_DISPLAY_POINTS = 1,
        USE_HIGH_RESOLUTION_POINTS = 2
    }
}
