/*
 * Code-behind for the length property view; the constructor only loads the XAML-defined markup.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    /// <summary>
    /// Interaction logic for LengthPropertyView.xaml
    /// </summary>
    public partial class LengthPropertyView : UserControl
    {
        public LengthPropertyView()
        {
            InitializeComponent();
        }
    }
}
