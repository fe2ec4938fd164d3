/*
 * CLOSE is the Win32 close command carried by a WM.SYSCOMMAND message.
 */
namespace CALREFEN.UI.WPF.Win32Interop
{
    public enum SC
    {
        CLOSE = 0xF060,
    }
}
