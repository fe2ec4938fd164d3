/*
 * Code-behind for the device selection dialog content; the constructor only loads the XAML layout
 * and adds no other behavior.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.Driver.Constants;
namespace Tool.TestCenter.View.Controls
{
    /// <summary>
    /// Interaktionslogik für SelectDevicesDialogContentView.xaml
    /// </summary>
    public partial class SelectDevicesDialogContentView : UserControl
    {
        public SelectDevicesDialogContentView()
        {
            InitializeComponent();
        }
    }
}
