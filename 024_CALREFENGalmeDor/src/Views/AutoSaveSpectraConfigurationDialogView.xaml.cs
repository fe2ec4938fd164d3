/*
 * Code-behind of a WPF user control.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class AutoSaveSpectraConfigurationDialogView : UserControl
    {
        public AutoSaveSpectraConfigurationDialogView()
        {
            // Loads the control's layout from its XAML.
            InitializeComponent();
        }
    }
}
