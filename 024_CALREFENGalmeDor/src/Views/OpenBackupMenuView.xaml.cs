using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for OpenBackupMenuView.xaml
    /// </summary>
    public partial class OpenBackupMenuView : UserControl
    {
        /// <summary>
        /// Menu content comes from the XAML.
        /// </summary>
        public OpenBackupMenuView()
        {
            InitializeComponent();
        }
    }
}
