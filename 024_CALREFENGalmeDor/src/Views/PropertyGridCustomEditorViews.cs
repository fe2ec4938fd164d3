using System.Windows;
using System.Windows.Controls;

using CALREFEN.GalmeDor.ViewModels;
using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.Babel;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for dialog view.
    /// </summary>
    public partial class PropertyGridDefaultBehaviorMappingEditorViewDialog : Window
    {
        public PropertyGridDefaultBehaviorMappingEditorViewDialog()
        {
            CustomWindowBehavior.SetIsEnabled(this, true);
            this.InitializeComponent();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog, so this dialog must only be shown modally.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridEthernetDeviceIpAddressEditorView.xaml
    /// </summary>
    public partial class PropertyGridEthernetDeviceIpAddressEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridEthernetDeviceIpAddressEditorView class.
        /// </summary>
        public PropertyGridEthernetDeviceIpAddressEditorView()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridFileSelectorEditorView.
    /// </summary>
    public partial class PropertyGridFileSelectorEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridFileSelectorEditorView class.
        /// </summary>
        public PropertyGridFileSelectorEditorView()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridFlagsEnumEditorView.xaml
    /// </summary>
    public partial class PropertyGridFlagsEnumEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridFlagsEnumEditorView class.
        /// </summary>
        public PropertyGridFlagsEnumEditorView()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridFolderSelectorEditorView.
    /// </summary>
    public partial class PropertyGridFolderSelectorEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridFolderSelectorEditorView class.
        /// </summary>
        public PropertyGridFolderSelectorEditorView()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridOperationBehaviorMappingEditorView.xaml
    /// </summary>
    public partial class PropertyGridOperationBehaviorMappingEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridOperationBehaviorMappingEditorView class.
        /// </summary>
        public PropertyGridOperationBehaviorMappingEditorView()
        {
            this.InitializeComponent();
        }

        private void DetailsBtnClick(object sender, RoutedEventArgs e)
        {
            // Throws InvalidCastException if the DataContext is any other type; a null DataContext
            // fails on the next line instead.
            var vm = (PropertyGridOperationBehaviorMappingEditorViewModel)this.DataContext;
            // This runs before the dialog is built. The dialog shares this DataContext, so it
            // shows whatever state this call leaves.
            vm.PropertyProvider.UpdateFromSource();
            var viewDialog = new PropertyGridOperationBehaviorMappingEditorViewDialog
            {
                Owner = Application.Current.MainWindow,
                DataContext = DataContext
            };
            // This blocks until the dialog closes. The OK/Cancel result is not read here.
            viewDialog.ShowDialog();
        }
    }

    /// <summary>
    /// Interaction logic for dialog view.
    /// </summary>
    public partial class PropertyGridOperationBehaviorMappingEditorViewDialog : Window
    {
        public PropertyGridOperationBehaviorMappingEditorViewDialog()
        {
            CustomWindowBehavior.SetIsEnabled(this, true);
            this.InitializeComponent();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // As in the other dialogs, this must only be set on a window opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridSpectralFileEditorView.xaml
    /// </summary>
    public partial class PropertyGridSpectralFileEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridSpectralFileEditorView class.
        /// </summary>
        public PropertyGridSpectralFileEditorView()
        {
            this.InitializeComponent();
        }

        private void DetailsBtnClick(object sender, RoutedEventArgs e)
        {
            var vm = (PropertyGridSpectralFileEditorViewModel)this.DataContext;
            var ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = "Select " + vm.Descriptor.DisplayName;
            // The localized text must be valid "description|pattern" pairs. OpenFileDialog throws
            // ArgumentException on a malformed filter.
            ofd.Filter = "SpectralFilesMask".Localize();

            // The value changes only on OK. Cancelling or closing the dialog leaves the current
            // file unchanged.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                vm.Descriptor.Value = ofd.FileName;
            }
        }
    }

    /// <summary>
    /// Interaction logic for PropertyGridStartTriggerConfigurationEditorView.xaml
    /// </summary>
    public partial class PropertyGridStartTriggerConfigurationEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PropertyGridStartTriggerConfigurationEditorView class.
        /// </summary>
        public PropertyGridStartTriggerConfigurationEditorView()
        {
            this.InitializeComponent();
        }

        private void DetailsBtnClick(object sender, RoutedEventArgs e)
        {
            var vm = (PropertyGridStartTriggerConfigurationEditorViewModel)this.DataContext;
            // This refreshes the view model itself, not a PropertyProvider as the mapping editor
            // does. It runs before the dialog opens so the dialog starts from current values.
            vm.UpdateFromSource();
            var viewDialog = new PropertyGridStartTriggerConfigurationEditorViewDialog
            {
                Owner = Application.Current.MainWindow,
                DataContext = vm
            };

            viewDialog.ShowDialog();
        }
    }

    /// <summary>
    /// Interaction logic for dialog view.
    /// </summary>
    public partial class PropertyGridStartTriggerConfigurationEditorViewDialog : Window
    {
        public PropertyGridStartTriggerConfigurationEditorViewDialog()
        {
            CustomWindowBehavior.SetIsEnabled(this, true);
            this.InitializeComponent();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
