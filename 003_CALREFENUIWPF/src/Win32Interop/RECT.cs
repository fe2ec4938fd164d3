using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// Layout matches the native RECT struct, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public int Width => right - left;

        public int Height => bottom - top;
    }
}
