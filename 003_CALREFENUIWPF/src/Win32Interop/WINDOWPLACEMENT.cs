/*
 * Mirrors the Win32 WINDOWPLACEMENT struct. The Win32 placement calls expect length to be set to
 * the struct's marshaled size before use.
 */
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public uint length;
        public uint flags;
        public uint showCmd;
        public POINT ptMinPosition;
        public POINT ptMaxPosition;
        public RECT rcNormalPosition;
    }
}
