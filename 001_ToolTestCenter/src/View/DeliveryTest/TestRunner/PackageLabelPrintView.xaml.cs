/*
 * Code-behind for the package label print view, a plain UserControl whose constructor only loads
 * its XAML and adds no handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.View.DeliveryTest.Manual;

namespace Tool.TestCenter.View.DeliveryTest.TestRunner
{
    /// <summary>
    /// Interaction logic for PackageLabelPrintView.xaml
    /// </summary>
    public partial class PackageLabelPrintView : UserControl
    {
        public PackageLabelPrintView()
        {
            InitializeComponent();
        }
    }
}
