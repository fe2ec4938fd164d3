/*
 * Contract for managing additional measurement windows keyed by WindowSetting. It covers looking a
 * window up, checking whether one can open or is open, creating, updating and closing windows, and
 * raising events on creation and closing.
 */
using CALREFEN.Toolkit.Product;
using System;
using System.Collections.Generic;
using System.Windows;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
    public interface IMeasurementWindowManager
    {
        Window GetWindowForSetting(WindowSetting setting);
        ViewTreeViewModel GetViewTreeForAdditionalWindowSetting(WindowSetting setting);
        bool CanOpen(WindowSetting setting);
        bool IsOpen(WindowSetting setting);
        List<Window> GetAdditionalMeasurementWindows();
        Window CreateAdditionalMeasurementWindow(WindowSetting setting);
        void UpdateWindow(Window window, WindowSetting setting);
        /// <summary>
        /// Returns void, so a caller has no task to await for the closing to finish.
        /// </summary>
        void CloseAdditionalMeasurementWindowsAsync();

        /// <summary>
        /// These are plain EventHandler events, so the affected window is not passed in typed event
        /// arguments.
        /// </summary>
        event EventHandler AdditionalMeasurementWindowCreated;
        event EventHandler AdditionalMeasurementWindowClosed;
    }
}
