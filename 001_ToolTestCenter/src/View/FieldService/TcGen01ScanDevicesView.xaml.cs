/*
 * Code-behind for the device scan view; its constructor only loads the XAML and it defines no
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaction logic for TcGen01ScanDevicesView.xaml
    /// </summary>
    public partial class TcGen01ScanDevicesView : UserControl
    {
        public TcGen01ScanDevicesView()
        {
            InitializeComponent();
        }
    }
}
