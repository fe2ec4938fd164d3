/*
 * Numeric ids of the Win32 window messages this code refers to, for comparison with a raw message
 * id. Casting an int id to WM gives a named member only for these eleven values. Any other id
 * yields an unnamed value.
 */
namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// Wi32 window message, see here for reference:
    /// https://docs.microsoft.com/en-us/windows/win32/winmsg/about-messages-and-message-queues#system-defined-messages
    /// https://docs.microsoft.com/en-us/windows/win32/winmsg/wm-nchittest
    /// </summary>
    public enum WM
    {
        GETMINMAXINFO = 0x0024,
        NCACTIVATE = 0x0086,
        NCCALCSIZE = 0x0083,
        NCPAINT = 0x0085,
        NCHITTEST = 0x0084,
        DWMCOMPOSITIONCHANGED = 0x031E,
        /// <summary>
        /// For SYSCOMMAND the command, such as SC.CLOSE, is carried in wParam, and its low four
        /// bits are reserved by the system.
        /// </summary>
        SYSCOMMAND = 0x0112,
        SHOWWINDOW = 0x0018,
        KEYDOWN = 0x0100,
        KEYUP = 0x0101,
        MOVE = 0x0003
    }
}
