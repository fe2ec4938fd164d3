using System.Windows.Controls;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for UserMessageView.xaml
    /// </summary>
    public partial class UserMessageView : UserControl
    {
        /// <summary>
        /// Only the generated initialisation runs here; all behaviour is defined in the XAML.
        /// </summary>
        public UserMessageView()
        {
            InitializeComponent();
        }
    }
}
