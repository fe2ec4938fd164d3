using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for BackwardArrowIcon.xaml
    /// </summary>
    public partial class BackwardArrowIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public BackwardArrowIcon()
        {
            InitializeComponent();
        }
    }
}
