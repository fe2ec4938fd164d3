using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.Theming;
using Tool.TestCenter.Core;
using Tool.TestCenter.Properties;
using Tool.TestCenter.ViewModel;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            // Set before InitializeComponent so the bindings in the XAML resolve against the view
            // model at once.
            DataContext = MainViewModel.Instance;
            // Turns off theme selection for this window.
            ThemeManager2.Instance.ThemeSelector.IsAvailable = false;
            InitializeComponent();

            // The minimum size is only overridden when the application settings give one.
            var minWidth = TestCenterApplicationSettings.GetMinWidth();
            if (minWidth != null)
            {
                MinWidth = minWidth.Value;
            }

            var minHeight = TestCenterApplicationSettings.GetMinHeight();
            if (minHeight != null)
            {
                MinHeight = minHeight.Value;
            }
        }

        protected override void RestoreWindowState()
        {
            // Restores the saved placement or centers the window on the primary screen.
            WindowStateData.RestoreWindowOrCenterOnPrimaryScreen(this, Settings.Default.MainWindowState);
        }

        protected override void SaveWindowState()
        {
            // do not store window state in multiinstance mode
            // doing so, could result in a hardly visible window
            // after next start in single mode (e.g. 1200x60)
            if (App.MultiInstance.ActiveSlotIndex >= 0)
                return;

            Settings.Default.MainWindowState = new WindowStateData(this);
            Settings.Default.Save();
        }

        protected override void EnableWin8TouchKeyboardSupport()
        {
            // This program does not need touch input.
            // In Windows 8 WPF-programs are enabling touch keyboards when focus changes (e.g. set cursor
            // in a textbox) and also disabling touch keyboards when another window is getting focus.
            // This can result in an annoying GUI behaviour when there is more than one application window.
            // Therefore this override does nothing.
        }

        #region Eventhandlers
        /// <summary>
        /// The window event handlers only pass each event on to the view model.
        /// </summary>
        private void MainWindow_OnSourceInitialized(object sender, System.EventArgs e)
        {
            MainViewModel.Instance.MainWindowOnSourceInitialized();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.MainWindowOnLoaded();
        }

        private void MainWindow_OnContentRendered(object sender, System.EventArgs e)
        {
            MainViewModel.Instance.MainWindowOnContentRendered();
        }

        private void MainWindow_OnActivated(object sender, System.EventArgs e)
        {
            MainViewModel.Instance.MainWindowOnActivated();
        }

        private void MainWindow_OnDeactivated(object sender, System.EventArgs e)
        {
            MainViewModel.Instance.MainWindowOnDeactivated();
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // The view model receives the event args and so can cancel the closing.
            MainViewModel.Instance.NotifyClosing(e);
        }
        #endregion
    }
}
