using System.Windows.Controls;
using Tool.TestCenter.TestLogic.Generic;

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
