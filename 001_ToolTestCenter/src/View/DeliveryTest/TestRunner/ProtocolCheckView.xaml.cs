/*
 * Code-behind for the protocol check view; the constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.TestCenter.View.DeliveryTest.TestRunner
{
    /// <summary>
    /// Interaction logic for ProtocolCheckView.xaml
    /// </summary>
    public partial class ProtocolCheckView : UserControl
    {
        public ProtocolCheckView()
        {
            InitializeComponent();
        }
    }
}
