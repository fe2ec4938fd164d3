/*
 * Hosts a monitoring window on its own STA thread with its own WPF Application, apart from the
 * caller's thread. ShowMonitor starts that thread once; later calls only re-show the window
 * through its dispatcher, and CloseMonitor hides it. A user close is cancelled and turned into a
 * hide that sets IsClosing, which WaitForClosing polls. All state is static, so every caller in
 * the process shares one monitor.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;

namespace CALREFEN.UI.WPF
{
    public sealed class ApplicationMonitor
    {
        private static Thread _monitorThread;
        private static Application _wpfApp;
        private static Window _win;

        static ApplicationMonitor()
        {
            IsClosing = false;
        }

        public static bool IsClosing { get; private set; }

        public static void ShowMonitor(IApplicationController applicationController)
        {
            if (_monitorThread == null)
            {
                _monitorThread = new Thread(MonitorProc)
                {
                    Name = "ApplicationMonitorThread"
                };

                // WPF windows need a single-threaded apartment, and IsBackground lets the process
                // exit while the window still exists.
                _monitorThread.SetApartmentState(ApartmentState.STA);
                _monitorThread.IsBackground = true;
                _monitorThread.Start(applicationController);
            }
            else
            {
                // If the thread exists but the window was never created, _win is null and nothing
                // is shown.
                ShowWindow();
            }
        }

        private static void ShowWindow()
        {
            IsClosing = false;
            _win?.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        _win.Show();
                                                    }));
        }

        public static void CloseMonitor()
        {
            _win?.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        _win.Hide();
                                                    }));
        }

        private static void MonitorProc(object obj)
        {
            _wpfApp = new Application();

            try
            {
                // Only the controller's type is checked and it is not passed on. Any other type
                // lets the thread end with no window.
                if (obj is ApplicationControllerBase)
                {
                    _win = new Window();
                    _win.Closing += WinClosing;
                    _wpfApp.Run(_win);
                }
            }
            catch (ThreadAbortException) { }

            if (_win != null)
            {
                if (_win.IsVisible)
                {
                    _win.Close();
                }

                _win.Closing -= WinClosing;
                _win.DataContext = null;
                _win.Dispatcher.InvokeShutdown();
                _wpfApp = null;
            }
        }

        private static void WinClosing(object sender, CancelEventArgs e)
        {
            IsClosing = true;
            // Cancelling keeps the window and its dispatcher alive, so ShowMonitor can show it
            // again.
            e.Cancel = true;
            _win.Hide();
        }

        public static bool WaitForClosing(TimeSpan timeOut)
        {
            DateTime endTime = CalrefenDateTime.Now.Add(timeOut);

            // Polls every 100 ms, so a 5 s timeout gives about 50 checks before returning false.
            while (!IsClosing)
            {
                if (CalrefenDateTime.Now > endTime)
                {
                    return false;
                }

                Thread.Sleep(100);
            }

            CloseMonitor();
            return true;
        }
    }
}
