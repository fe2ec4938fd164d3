using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for XIcon3.xaml
    /// </summary>
    public partial class XIcon3 : UserControl
    {
        /// <summary>
        /// The content is defined in the matching XAML file.
        /// </summary>
        public XIcon3()
        {
            InitializeComponent();
        }
    }
}
