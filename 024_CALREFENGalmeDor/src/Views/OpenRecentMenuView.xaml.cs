using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for OpenRecentMenuView.xaml
    /// </summary>
    public partial class OpenRecentMenuView : UserControl
    {
        /// <summary>
        /// Menu content comes from the XAML.
        /// </summary>
        public OpenRecentMenuView()
        {
            InitializeComponent();
        }
    }
}
