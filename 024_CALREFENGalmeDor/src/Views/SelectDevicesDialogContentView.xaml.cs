/*
 * Code-behind for the select-devices dialog content; it only loads the XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class SelectDevicesDialogContentView : UserControl
    {
        public SelectDevicesDialogContentView()
        {
            InitializeComponent();
        }
    }
}
