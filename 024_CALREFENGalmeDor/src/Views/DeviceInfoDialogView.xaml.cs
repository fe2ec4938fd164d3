/*
 * Device info dialog built on MessageDialogView; its code only loads the XAML.
 */
using CALREFEN.UI.WPF.Views;

namespace CALREFEN.GalmeDor.Views
{
    public partial class DeviceInfoDialogView : MessageDialogView
    {
        public DeviceInfoDialogView()
        {
            InitializeComponent();
        }
    }
}
