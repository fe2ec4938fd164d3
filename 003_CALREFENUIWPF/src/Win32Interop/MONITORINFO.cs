using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// Layout matches the native MONITORINFO struct: the monitor's full and work area in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }
}
