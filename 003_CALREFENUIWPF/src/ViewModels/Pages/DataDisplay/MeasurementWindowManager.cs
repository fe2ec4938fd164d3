/*
 * Tracks the additional measurement windows it opens and places each on the monitor named by its
 * WindowSetting. A setting is turned into window state data, made of bounds shifted onto the
 * chosen screen plus a normal, maximized or fullscreen state. This happens both when a window is
 * created and when an existing one is updated, and a setting whose monitor is missing yields no
 * window or closes the existing one. The window list is guarded by a lock and kept current by each
 * window's Closed event, and listeners are told of every creation and closure.
 */
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;
using CALREFEN.UI.WPF.Views.Pages.DataDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.WPF.TypeConversion;
using System.Windows.Forms;
using WindowState = System.Windows.WindowState;
using System.Windows;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay
{
    public class MeasurementWindowManager : IMeasurementWindowManager
    {
        private readonly IAdditionalMeasurementWindowParent _context;
        private readonly List<AdditionalMeasurementWindow> _additionalMeasurementWindows = new();

        public MeasurementWindowManager(IAdditionalMeasurementWindowParent context)
        {
            _context = context;
        }

        /// <summary>
        /// Looks first among the additional windows for one whose setting equals the given one.
        /// Failing that, a main-window setting maps to the application's main window, and any other
        /// setting gives null.
        /// </summary>
        public Window? GetWindowForSetting(WindowSetting setting)
        {
            lock (_additionalMeasurementWindows)
            {
                return _additionalMeasurementWindows.FirstOrDefault(x => x.Model.Setting == setting) ??
                       (setting.IsMainWindow ? System.Windows.Application.Current.MainWindow : null);
            }
        }

        public ViewTreeViewModel? GetViewTreeForAdditionalWindowSetting(WindowSetting setting)
        {
            return (GetWindowForSetting(setting) as AdditionalMeasurementWindow)?.Model.Views;
        }

        /// <summary>
        /// MonitorIndex counts from one: with two screens, index 2 can open and index 3 cannot.
        /// </summary>
        public bool CanOpen(WindowSetting setting)
        {
            return Screen.AllScreens.Length >= setting.MonitorIndex;
        }

        public bool IsOpen(WindowSetting setting)
        {
            return GetWindowForSetting(setting) != null;
        }

        public List<Window> GetAdditionalMeasurementWindows()
        {
            lock (_additionalMeasurementWindows)
            {
                return _additionalMeasurementWindows.Cast<Window>().ToList();
            }
        }

        /// <summary>
        /// Returns null without creating anything when the setting's monitor is not present. The
        /// window is registered and its Closed handler attached before Show, so the handler can
        /// find it in the list.
        /// </summary>
        public Window? CreateAdditionalMeasurementWindow(WindowSetting setting)
        {
            var window = CreateWindowStateData(setting);
            if (window is null)
            {
                return null;
            }

            var model = new AdditionalMeasurementWindowViewModel(_context, setting);
            lock (_additionalMeasurementWindows)
            {
                var view = new AdditionalMeasurementWindow(
                    model,
                    window, true);
                _additionalMeasurementWindows.Add(view);
                view.Closed += OnAdditionalMeasurementWindowClosed;
                InvokeAdditionalMeasurementWindowCreated();
                view.Show();
                return view;
            }
        }

        /// <summary>
        /// A missing monitor closes the window. Otherwise the setting is applied only when its
        /// state data differs from the window's current state, so an unchanged setting leaves the
        /// window untouched.
        /// </summary>
        public void UpdateWindow(Window window, WindowSetting setting)
        {
            var stateData = CreateWindowStateData(setting);
            if (stateData is null)
            {
                window.Close();
                return;
            }

            if (stateData != new WindowStateData(window))
            {
                stateData.RestoreOn(window);
            }
        }

        /// <summary>
        /// The list is copied and cleared under the lock, and each Close is queued to the
        /// application thread. The Closed handler later finds nothing to remove but still raises
        /// AdditionalMeasurementWindowClosed.
        /// </summary>
        public void CloseAdditionalMeasurementWindowsAsync()
        {
            lock (_additionalMeasurementWindows)
            {
                var windows = _additionalMeasurementWindows.ToList();
                _additionalMeasurementWindows.Clear();
                foreach (var window in windows)
                {
                    ThreadingOperations.BeginInvokeInAppThread(() => window.Close());
                }
            }
        }

        /// <summary>
        /// Raised when an additional measurement window is created.
        /// </summary>
        public event EventHandler? AdditionalMeasurementWindowCreated;

        private void InvokeAdditionalMeasurementWindowCreated()
        {
            AdditionalMeasurementWindowCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when an additional measurement window is closed.
        /// </summary>
        public event EventHandler? AdditionalMeasurementWindowClosed;

        private void InvokeAdditionalMeasurementWindowClosed()
        {
            AdditionalMeasurementWindowClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Detaches itself, removes the window from the list and notifies listeners, all under the
        /// lock.
        /// </summary>
        private void OnAdditionalMeasurementWindowClosed(object? sender, EventArgs e)
        {
            lock (_additionalMeasurementWindows)
            {
                var window = (AdditionalMeasurementWindow)sender!;
                window.Closed -= OnAdditionalMeasurementWindowClosed;
                _additionalMeasurementWindows.Remove(window);
                InvokeAdditionalMeasurementWindowClosed();
            }
        }

        /// <summary>
        /// RestoreBounds are relative to the screen's top-left corner. Bounds at (100, 50) on a
        /// screen whose left edge is at 1920 become (2020, 50) in virtual screen coordinates. A
        /// main-window setting always uses the primary screen, though the monitor count check still
        /// applies.
        /// </summary>
        private static WindowStateData? CreateWindowStateData(WindowSetting setting)
        {
            var screens = Screen.AllScreens;
            if (screens.Length < setting.MonitorIndex)
            {
                return null;
            }

            var screen = setting.IsMainWindow ? Screen.PrimaryScreen : screens[setting.MonitorIndex - 1];
            var virtualScreenBounds = setting.RestoreBounds;
            virtualScreenBounds.Offset(screen.Bounds.Left, screen.Bounds.Top);
            // Fullscreen maps to a normal state with IsFullscreen set; only Maximized gives a
            // maximized state.
            return new WindowStateData
            {
                State = setting.RestoreState is WindowSettingRestoreState.Maximized ? WindowState.Maximized : WindowState.Normal,
                IsFullscreen = setting.RestoreState is WindowSettingRestoreState.Fullscreen,
                RestoreBounds = FrameworkTypeConversions.CreateWinRect(virtualScreenBounds),
            };
        }
    }
}
