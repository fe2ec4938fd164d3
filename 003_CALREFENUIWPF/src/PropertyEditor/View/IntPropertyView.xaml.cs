using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    /// <summary>
    /// Interaction logic for IntPropertyView.xaml
    /// </summary>
    public partial class IntPropertyView : UserControl
    {
        /// <summary>
        /// Has no code-behind logic; the layout is defined in XAML.
        /// </summary>
        public IntPropertyView()
        {
            InitializeComponent();
        }
    }
}
