using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for StencilIcon2.xaml
    /// </summary>
    public partial class StencilIcon2 : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public StencilIcon2()
        {
            InitializeComponent();
        }
    }
}
