using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for ArrowRightIcon.xaml
    /// </summary>
    public partial class ArrowRightIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public ArrowRightIcon()
        {
            InitializeComponent();
        }
    }
}
