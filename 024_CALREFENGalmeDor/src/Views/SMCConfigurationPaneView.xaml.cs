/*
 * Code-behind for the configuration pane; the constructor just loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class SMCConfigurationPaneView : UserControl
    {
        public SMCConfigurationPaneView()
        {
            InitializeComponent();
        }
    }
}
