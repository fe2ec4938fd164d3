/*
 * Code-behind for the add-device popup; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class AddDevicePopupView : UserControl
    {
        public AddDevicePopupView()
        {
            InitializeComponent();
        }
    }
}
