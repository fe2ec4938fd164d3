using System;
using System.Runtime.InteropServices;
using System.Windows;
using CALREFEN.UI.WPF.Win32Interop;

namespace CALREFEN.UI.WPF.Behaviors;

public static partial class CustomWindowBehavior {
    /// <summary>
    /// Answers WM_GETMINMAXINFO: a maximised window covers the work area of its monitor, or the
    /// whole monitor while fullscreen, and is not sized below the window's MinWidth/MinHeight.
    /// </summary>
    private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam, Window window) {
        var mmi = Marshal.PtrToStructure<MINMAXINFO>(lParam);
        var monitor = NativeFunctions.MonitorFromWindow(hwnd, NativeFunctions.MONITOR_DEFAULTTONEAREST);
        if (monitor != IntPtr.Zero) {
            var monitorInfo = new MONITORINFO();
            NativeFunctions.GetMonitorInfo(monitor, monitorInfo);
            var area = GetIsFullscreen(window) ? monitorInfo.rcMonitor : monitorInfo.rcWork;
            mmi.ptMaxPosition.x = area.left - monitorInfo.rcMonitor.left;
            mmi.ptMaxPosition.y = area.top - monitorInfo.rcMonitor.top;
            mmi.ptMaxSize.x = area.Width;
            mmi.ptMaxSize.y = area.Height;
        }

        var minSize = Util.DeviceToLogical(new Point(1, 1), hwnd);
        if (window.MinWidth > 0) mmi.ptMinTrackSize.x = (int) System.Math.Ceiling(window.MinWidth / minSize.X);
        if (window.MinHeight > 0) mmi.ptMinTrackSize.y = (int) System.Math.Ceiling(window.MinHeight / minSize.Y);
        Marshal.StructureToPtr(mmi, lParam, true);
    }
}
