/*
 * Sequential layout that matches the Win32 MARGINS struct. It holds four integer margins, in left,
 * right, top, bottom order.
 */
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MARGINS
    {
        public int cxLeftWidth;
        public int cxRightWidth;
        public int cxTopHeight;
        public int cxBottomHeight;
    }
}
