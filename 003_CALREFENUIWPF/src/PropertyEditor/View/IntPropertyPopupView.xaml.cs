/*
 * Code-behind for a popup view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    public partial class IntPropertyPopupView : UserControl
    {
        public IntPropertyPopupView()
        {
            InitializeComponent();
        }
    }
}
