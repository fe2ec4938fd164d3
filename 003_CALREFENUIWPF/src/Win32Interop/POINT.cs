using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// Layout matches the native POINT struct, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }
}
