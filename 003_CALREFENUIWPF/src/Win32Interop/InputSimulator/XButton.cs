/*
 * Extra-button identifiers that can be placed in MOUSEINPUT.MouseData.
 */
namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    public enum XButton : uint
    {
        XBUTTON1 = 1,
        XBUTTON2 = 2
    }
}
