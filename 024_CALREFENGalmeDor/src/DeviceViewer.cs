/*
 * Shows the device configuration window modally to a caller that may not run WPF, and returns the
 * configuration it ends with. Show reuses the Application already in the process or starts one on
 * its own STA thread. It builds a MainWindow through CreateMainWindow, then blocks on DialogSync
 * until the window's Closed handler or a failed start signals it. The Application, the window and
 * the event are static and shared by every call. When a native owner handle is given, a message
 * hook mirrors minimize and restore onto that owner and disables it while the window is up.
 */
using System;
using System.Threading;
using System.Windows;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.Toolkit;
using CALREFEN.UI.ResultView.Interfaces;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.Win32Interop;

namespace CALREFEN.GalmeDor
{
    public static partial class DeviceViewer
    {
        /// <summary>
        /// Signalled by MainWindowClosed or by a failed start on the WPF thread; Show resets it
        /// first and then waits on it.
        /// </summary>
        private static readonly AutoResetEvent DialogSync = new AutoResetEvent(initialState: false);

        /// <summary>
        /// Either the Application already running in the process or one created here on its own
        /// thread; kept across Show calls.
        /// </summary>
        private static Application _wpfApp;

        /// <summary>
        /// The window of the current Show call; cleared once its result has been read.
        /// </summary>
        private static MainWindow _main;

        /// <summary>
        /// Win32 message and system-command codes used by HandleMessages.
        /// </summary>
        private const int WM_SYSCOMMAND = 274;

        private const int WM_NULL = 0;

        private const int SC_MINIMIZE = 61472;

        private const int SC_RESTORE = 61728;

        /// <summary>
        /// Stops the dispatcher of the stored Application; an Application created here needs this
        /// because OnExplicitShutdown keeps it alive after its window closes.
        /// </summary>
        public static void ShutDown()
        {
            if (_wpfApp != null)
            {
                _wpfApp.Dispatcher.InvokeShutdown();
            }
        }

        public static ConfigurationInfo Show(DriverApplicationManager applicationManager, ConfigurationInfo configurationInfo)
        {
            return Show(applicationManager, configurationInfo, IntPtr.Zero);
        }

        public static ConfigurationInfo Show(DriverApplicationManager applicationManager, ConfigurationInfo configurationInfo, IntPtr ownerNonWpfWindowHandle)
        {
            try
            {
                if (applicationManager == null)
                {
                    applicationManager = new DriverApplicationManager();
                }

                // Clears any signal left over, so the wait below only ends for this call's window.
                DialogSync.Reset();

                if (_wpfApp == null)
                {
                    _wpfApp = Application.Current;
                }

                // With no Application in the process, one is created on a new STA thread as WPF
                // requires; Run shows the window and pumps messages there while the calling thread
                // waits.
                if (_wpfApp == null)
                {
                    Thread thread = new Thread(delegate ()
                    {
                        try
                        {
                            // OnExplicitShutdown keeps the Application and its dispatcher alive
                            // after the window closes, so later calls take the else branch and
                            // reuse it until ShutDown.
                            _wpfApp = new Application
                            {
                                ShutdownMode = ShutdownMode.OnExplicitShutdown
                            };
                            foreach (ResourceDictionary shareDictionary in SharedResourceManager.SharedDictionaries)
                            {
                                _wpfApp.Resources.MergedDictionaries.Add(shareDictionary);
                            }

                            CreateMainWindow(applicationManager, configurationInfo, ownerNonWpfWindowHandle);

                            _wpfApp.Run(_main);
                        }
                        catch (Exception)
                        {
                            // A failed start releases the waiting caller, which then returns
                            // whatever _main holds.
                            DialogSync.Set();
                        }
                    })
                    {
                        Name = "DeviceViewer WPF Application"
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
                else
                {
                    bool onDispatcherThread = _wpfApp.Dispatcher.CheckAccess();
                    Action showMain = delegate
                    {
                        _wpfApp.Resources.MergedDictionaries.Clear();
                        foreach (ResourceDictionary sharedDictionary in SharedResourceManager.SharedDictionaries)
                        {
                            _wpfApp.Resources.MergedDictionaries.Add(sharedDictionary);
                        }

                        ThemeManager2.Init(typeof(DeviceViewer).Assembly);

                        CreateMainWindow(applicationManager, configurationInfo, ownerNonWpfWindowHandle);

                        // On the dispatcher thread ShowDialog blocks until the window closes, and
                        // Closed has already set DialogSync, so the WaitOne below returns at once;
                        // from another thread the window is shown modeless and the calling thread
                        // blocks instead.
                        if (onDispatcherThread)
                        {
                            _main.ShowDialog();
                        }
                        else
                        {
                            _main.Show();
                        }
                    };
                    if (onDispatcherThread)
                    {
                        showMain();
                    }
                    else
                    {
                        // Queued rather than invoked, so the caller goes straight on to wait while
                        // the dispatcher thread shows the window.
                        _wpfApp.Dispatcher.BeginInvoke(showMain);
                    }
                }

                DialogSync.WaitOne();
                applicationManager.UnlockLockedSystemConfiguration();
                // The window's ConfigurationInfo reads the static view model value; the result is
                // null if no window was created.
                ConfigurationInfo result = _main?.ConfigurationInfo;
                _main = null;
                return result;
            }
            catch (Exception)
            {
                // Any exception in this flow is reported as a null result.
                return null;
            }
        }

        /// <summary>
        /// Creates the main window; a non-WPF owner window, when given, owns it and follows its
        /// minimize and restore. Closing the window releases the waiting Show call.
        /// </summary>
        private static void CreateMainWindow(DriverApplicationManager applicationManager, ConfigurationInfo configurationInfo, IntPtr ownerNonWpfWindowHandle)
        {
            _main = new MainWindow(applicationManager, configurationInfo);
            if (ownerNonWpfWindowHandle != IntPtr.Zero)
            {
                // The native window becomes the owner; the hook is added on SourceInitialized
                // because the window's HwndSource is only available from then on.
                new System.Windows.Interop.WindowInteropHelper(_main).Owner = ownerNonWpfWindowHandle;
                _main.SourceInitialized += OnSourceInitialized;
            }

            _main.Closed += MainWindowClosed;
        }

        private static void MainWindowClosed(object sender, EventArgs e)
        {
            DialogSync.Set();
        }

        private static void OnSourceInitialized(object sender, EventArgs e)
        {
            ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(_main)).AddHook(HandleMessages);
        }

        private static IntPtr HandleMessages(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                IntPtr owner = new System.Windows.Interop.WindowInteropHelper(_main).Owner;
                // Masks off the low four bits, which Windows uses internally in system-command
                // values, so the plain command can be compared.
                int command = (int)(long)wParam & 0xFFF0;
                switch (command)
                {
                    // On restore the owner is restored, brought to the foreground, posted an empty
                    // message and disabled, so it takes no input while this window is up.
                    case SC_RESTORE:
                        NativeFunctions.SendMessage(owner, WM_SYSCOMMAND, SC_RESTORE, 0u);
                        NativeFunctions.SetForegroundWindow(owner);
                        NativeFunctions.PostMessage(owner, WM_NULL, 0, 0u);
                        NativeFunctions.EnableWindow(owner, false);
                        break;
                    // The owner is enabled again before it is minimized along with this window.
                    case SC_MINIMIZE:
                        NativeFunctions.EnableWindow(owner, true);
                        NativeFunctions.SendMessage(owner, WM_SYSCOMMAND, SC_MINIMIZE, 0u);
                        break;
                }
            }

            // handled stays false, so WPF still processes the command for this window.
            return IntPtr.Zero;
        }
    }
}
