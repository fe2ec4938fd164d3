/*
 * Logs otherwise unhandled exceptions once constructed. Windows Forms UI-thread exceptions are
 * caught and logged, and other unhandled exceptions in the AppDomain are logged too.
 */
using System;
using System.Windows.Forms;
using CALREFEN.Common.Logging;

namespace CALREFEN.UI.WPF
{
    public class GlobalExceptionHandler
    {
        public GlobalExceptionHandler()
        {
            Application.ThreadException += OnApplicationThreadException;
            // Must run before any Windows Forms control is created, or this call throws
            // InvalidOperationException.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error($"Unhandled Exception: {e.ExceptionObject}");
        }

        private static void OnApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Logger.Error($"Unhandled Thread Exception: {e.Exception}");
        }
    }
}
