/*
 * Code-behind of a WPF user control.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class ExtendDevicePopupMenuView : UserControl
    {
        public ExtendDevicePopupMenuView()
        {
            // Builds the content declared in the XAML.
            InitializeComponent();
        }
    }
}
