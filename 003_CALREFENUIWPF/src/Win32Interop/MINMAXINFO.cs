/*
 * Mirrors the Win32 MINMAXINFO struct exchanged with WM.GETMINMAXINFO. It holds five POINT fields,
 * and their order must stay as declared for marshaling.
 */
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }
}
