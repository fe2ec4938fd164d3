/*
 * Code-behind for the add-device menu; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class SMCAddDeviceMenuView : UserControl
    {
        public SMCAddDeviceMenuView()
        {
            InitializeComponent();
        }
    }
}
