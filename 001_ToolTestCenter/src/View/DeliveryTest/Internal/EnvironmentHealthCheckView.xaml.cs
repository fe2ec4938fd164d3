/*
 * Code-behind for the environment health check view; the constructor only loads the layout defined
 * in XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.DeliveryTest.Internal
{
    /// <summary>
    /// Interaktionslogik für EnvironmentHealthCheckView.xaml
    /// </summary>
    public partial class EnvironmentHealthCheckView : UserControl
    {
        public EnvironmentHealthCheckView()
        {
            InitializeComponent();
        }
    }
}
