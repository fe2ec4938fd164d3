using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for CheckMarkIcon.xaml
    /// </summary>
    public partial class CheckMarkIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public CheckMarkIcon()
        {
            InitializeComponent();
        }
    }
}
