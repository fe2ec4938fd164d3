/*
 * Code-behind for the position axis section property view; its constructor does nothing beyond
 * loading the XAML-defined layout.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    /// <summary>
    /// Interaction logic for PositionAxisSectionPropertyView.xaml
    /// </summary>
    public partial class PositionAxisSectionPropertyView : UserControl
    {
        public PositionAxisSectionPropertyView()
        {
            InitializeComponent();
        }
    }
}
