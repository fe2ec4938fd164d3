using System;
using System.Windows;
using System.Windows.Interop;

namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// Helpers for window messages: coordinates packed in an lParam, window rectangles and the
    /// conversion between device pixels and WPF's logical units.
    /// </summary>
    public static class Util
    {
        /// <summary>The signed x coordinate in the low word of an lParam.</summary>
        public static int GetXlparam(IntPtr lParam)
        {
            return (short)(lParam.ToInt64() & 0xFFFF);
        }

        /// <summary>The signed y coordinate in the high word of an lParam.</summary>
        public static int GetYlparam(IntPtr lParam)
        {
            return (short)((lParam.ToInt64() >> 16) & 0xFFFF);
        }

        /// <summary>The window's bounds in device pixels.</summary>
        public static Rect GetWindowRect(IntPtr hwnd)
        {
            NativeFunctions.GetWindowRect(hwnd, out var rect);
            return new Rect(rect.left, rect.top, rect.Width, rect.Height);
        }

        public static bool IsWindowMinimized(IntPtr hwnd)
        {
            return IsIconic(hwnd);
        }

        public static Point DeviceToLogical(Point devicePoint, IntPtr hwnd)
        {
            var source = HwndSource.FromHwnd(hwnd);
            return source?.CompositionTarget == null ? devicePoint : source.CompositionTarget.TransformFromDevice.Transform(devicePoint);
        }

        public static Rect DeviceToLogical(Rect deviceRect, IntPtr hwnd)
        {
            return new Rect(DeviceToLogical(deviceRect.TopLeft, hwnd), DeviceToLogical(deviceRect.BottomRight, hwnd));
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
    }
}
