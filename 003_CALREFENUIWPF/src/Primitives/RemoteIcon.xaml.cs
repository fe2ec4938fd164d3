using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for RemoteIcon.xaml
    /// </summary>
    public partial class RemoteIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public RemoteIcon()
        {
            InitializeComponent();
        }
    }
}
