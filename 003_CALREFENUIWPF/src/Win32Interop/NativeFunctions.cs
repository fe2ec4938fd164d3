/*
 * Declares P/Invoke signatures for user32 and dwmapi functions that place, show, enable and
 * message windows and look up monitors. Each call goes straight to Windows with no wrapping, so
 * callers check the returned bool, handle or HRESULT themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// The user32 and dwmapi functions the window behaviours, the touch keyboard support and the
    /// programs call.
    /// </summary>
    public static class NativeFunctions
    {
        /// <summary>
        /// Flag for MonitorFromWindow: when the window lies on no monitor, the nearest monitor is
        /// returned instead of a null handle.
        /// </summary>
        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, SW nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SWP uFlags);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// SendMessage waits until the target window has handled the message, while PostMessage
        /// only queues it and returns.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, uint wParam, uint lParam);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, uint wParam, uint lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [DllImport("user32.dll")]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        /// <summary>
        /// GetMonitorInfo needs cbSize filled in, which the MONITORINFO field initializer already
        /// does.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        /// <summary>
        /// Returns an HRESULT, where zero means success; the margins are passed by reference as the
        /// native call expects.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(out bool enabled);
    }
}
