using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for AxisControlsView.xaml
    /// </summary>
    public partial class AxisControlsView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the markup.
        /// </summary>
        public AxisControlsView()
        {
            InitializeComponent();
        }
    }
}
