using System.Windows.Controls;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for GenericButtonView.xaml
    /// </summary>
    public partial class GenericButtonView : UserControl
    {
        /// <summary>
        /// Only the generated initialisation runs here; all behaviour is defined in the XAML.
        /// </summary>
        public GenericButtonView()
        {
            InitializeComponent();
        }
    }
}
