using System;
using System.Diagnostics;
using CALREFEN.UI.WPF.Win32Interop;

namespace CALREFEN.UI.WPF.Extensions
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Extensions for `Process`.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// Shows the main window of a process, if it is minimized it restores and activates it.
        /// </summary>
        /// <param name="process">the process to search windows</param>
        public static void ShowMainWindow(this Process process)
        {
            // A process with no main window handle, such as one that is hidden or has not started
            // yet, is left alone.
            if (process.MainWindowHandle == IntPtr.Zero)
                return;
            if (Util.IsWindowMinimized(process.MainWindowHandle))
            {
                NativeFunctions.ShowWindow(process.MainWindowHandle, SW.RESTORE);
            }
            // Size and position are kept; the zero handle places the window at the top of the Z
            // order and shows it.
            NativeFunctions.SetWindowPos(process.MainWindowHandle, IntPtr.Zero, 0, 0, 0, 0, SWP.NOMOVE | SWP.NOSIZE | SWP.SHOWWINDOW);
        }

        /// <summary>
        /// Starts a new process. If <paramref name="process"/> is not `null` that process's main window will be shown instead.
        /// </summary>
        /// <param name="process">the process that is to be shown</param>
        /// <param name="fileName">path to the executable without options if any</param>
        /// <returns><paramref name="process"/> or the new process object</returns>
        public static Process StartOrShowMainWindow(this Process process, string fileName)
        {
            // Only a null process triggers a start; a process that has already exited but is still
            // referenced is not restarted.
            if (process == null)
                return Process.Start(fileName);
            ShowMainWindow(process);
            return process;
        }
    }
}
