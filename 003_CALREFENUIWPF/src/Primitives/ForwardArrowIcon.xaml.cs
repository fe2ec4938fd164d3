using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for ForwardArrowIcon.xaml
    /// </summary>
    public partial class ForwardArrowIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public ForwardArrowIcon()
        {
            InitializeComponent();
        }
    }
}
