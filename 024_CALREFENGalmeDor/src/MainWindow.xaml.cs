/*
 * Hosts the main configuration window. It sets the static MainViewModel singleton as DataContext,
 * picks the window icon, saves and restores window placement, and loads a configuration from a
 * single dropped file. State lives in MainViewModel's static members, so ConfigurationInfo reads
 * back whatever configuration that view model last held; DeviceViewer returns that value to its
 * caller.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.GalmeDor.ViewModels;
using CALREFEN.UI.ResultView;
using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.Toolkit;
using System.Windows.Interop;
using DataFormats = System.Windows.DataFormats;

namespace CALREFEN.GalmeDor
{
    public partial class MainWindow
    {
        public MainWindow() : this(null)
        {
        }

        public MainWindow(DriverApplicationManager applicationManager = null, ConfigurationInfo configurationInfo = null)
        {
            try
            {
                // A null manager keeps whichever external manager the view model already has,
                // whereas ConfigurationInfo below is always overwritten, even with null.
                if (applicationManager != null)
                {
                    MainViewModel.ExternalApplicationManager = applicationManager;
                }

                MainViewModel.ConfigurationInfo = configurationInfo;

                DataContext = MainViewModel.Instance;

                Loaded += MainWindowLoaded;

                CustomWindowBehavior.SetIsEnabled(this, true);

                InitializeComponent();

                // The SMC variant starts at its minimum size.
                if (MainViewModel.Instance.IsSmc)
                {
                    Width = MinWidth;
                    Height = MinHeight;
                }

                // The runtime type of the OMC resource decides how the icon handle is read. When
                // it is not a System.Drawing.Icon, the Handle property is fetched by reflection,
                // falling back to IntPtr.Zero if the object or property is missing; otherwise the
                // typed resource is used directly.
                var iconType = Properties.Resources.ResourceManager.GetObject("OMC", null)?.GetType();
                IntPtr iconHandle;
                var bitmapType = typeof(System.Drawing.Icon);
                if (iconType != bitmapType)
                {
                    object iconObject = Properties.Resources.ResourceManager.GetObject(MainViewModel.Instance.IsSmc ? "SMC" : "OMC", null);
                    iconHandle = (IntPtr)(iconObject?.GetType().GetProperty("Handle")?.GetValue(iconObject) ?? IntPtr.Zero);
                }
                else
                {
                    iconHandle = (MainViewModel.Instance.IsSmc ? Properties.Resources.SMC : Properties.Resources.OMC).Handle;
                }
                Icon = Imaging.CreateBitmapSourceFromHIcon(iconHandle, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception ex)
            {
                // A constructor failure is shown in the error details dialog; if that dialog
                // itself fails, a plain message box shows the exception text.
                try
                {
                    new ErrorLogItemViewModel(null, "Fatal Startup Error", ex).OpenDetailsDialogCommand.Execute(null);
                }
                catch
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel)
            {
                ((MainViewModel)DataContext).Loaded();
            }
        }

        protected override void RestoreWindowState()
        {
            WindowStateData.RestoreWindowOrCenterOnPrimaryScreen(this, Properties.Settings.Default.MainWindowState);
        }

        protected override void SaveWindowState()
        {
            Properties.Settings.Default.MainWindowState = new WindowStateData(this);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The base handling runs first, then the view model cleans up; CleanUp runs even when a
        /// Closing handler cancels the close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (DataContext is MainViewModel)
            {
                ((MainViewModel)DataContext).CleanUp();
            }
        }

        private void WindowClosed(object sender, EventArgs e)
        {
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            // Copy is offered only for exactly one file that MainViewModel accepts as a
            // configuration; the event is marked handled either way.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                var viewModel = DataContext as MainViewModel;
                e.Effects = viewModel != null && files.Length == 1 && MainViewModel.CanOpenConfiguration(files[0]) ? DragDropEffects.Copy : DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Repeats the enter check on every move, so the cursor effect stays current.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            OnPreviewDragEnter(e);
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }
            // Only the first dropped file is loaded.
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            var viewModel = (MainViewModel)DataContext;
            try
            {
                viewModel.PerformConfigReload(files[0]);

                // The open/save folder follows the dropped file (cfg\a.xml gives cfg), unless a
                // configuration ended up loaded, in which case its own file's folder wins.
                viewModel.OpenAndSaveDirectory = Path.GetDirectoryName(files[0]);
                if (ConfigurationInfo != null)
                {
                    viewModel.OpenAndSaveDirectory = Path.GetDirectoryName(ConfigurationInfo.FilePath);
                }
            }
            catch (Exception ex)
            {
                // Load failures go to the error log instead of propagating out of the drop.
                ErrorLogViewModel.Instance.AddError("Unable to load configuration", ex);
            }
            e.Handled = true;
        }

        public ConfigurationInfo ConfigurationInfo => MainViewModel.ConfigurationInfo;
    }
}
