/*
 * Code-behind for the property details popup; construction only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    public partial class PropertyDetailsPopupView : UserControl
    {
        public PropertyDetailsPopupView()
        {
            InitializeComponent();
        }
    }
}
