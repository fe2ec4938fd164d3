using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for FloppyDiscIcon.xaml
    /// </summary>
    public partial class FloppyDiscIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public FloppyDiscIcon()
        {
            InitializeComponent();
        }
    }
}
