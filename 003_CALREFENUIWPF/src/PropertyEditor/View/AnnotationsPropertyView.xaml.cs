/*
 * Code-behind for a WPF user control whose constructor only builds its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    /// <summary>
    /// Interaction logic for AnnotationsPropertyView.xaml
    /// </summary>
    public partial class AnnotationsPropertyView : UserControl
    {
        public AnnotationsPropertyView()
        {
            InitializeComponent();
        }
    }
}
