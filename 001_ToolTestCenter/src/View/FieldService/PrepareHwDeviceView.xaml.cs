/*
 * Code-behind for the hardware device preparation view, a UserControl whose constructor only loads
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaction logic for PrepareHwDeviceView.xaml
    /// </summary>
    public partial class PrepareHwDeviceView : UserControl
    {
        public PrepareHwDeviceView()
        {
            InitializeComponent();
        }
    }
}
