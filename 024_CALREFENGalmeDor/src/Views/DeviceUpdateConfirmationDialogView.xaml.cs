/*
 * Code-behind for a confirmation dialog built on the shared message dialog base; it only loads its
 * XAML layout.
 */
using System.Windows;
using CALREFEN.UI.WPF.Views;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for DeviceUpdateConfirmationDialogView.xaml
    /// </summary>
    public partial class DeviceUpdateConfirmationDialogView : MessageDialogView
    {
        public DeviceUpdateConfirmationDialogView()
        {
            InitializeComponent();
        }
    }
}
