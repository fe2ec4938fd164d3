using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for OpenMenuView.xaml
    /// </summary>
    public partial class OpenMenuView : UserControl
    {
        /// <summary>
        /// Menu content comes from the XAML.
        /// </summary>
        public OpenMenuView()
        {
            InitializeComponent();
        }
    }
}
