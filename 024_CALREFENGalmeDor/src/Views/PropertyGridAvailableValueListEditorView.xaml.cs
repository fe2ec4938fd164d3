/*
 * Code-behind for a property-grid editor control that only loads its XAML layout for the available
 * value list.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for PropertyGridAvailableValueListEditorView.xaml
    /// </summary>
    public partial class PropertyGridAvailableValueListEditorView : UserControl
    {
        public PropertyGridAvailableValueListEditorView()
        {
            InitializeComponent();
        }
    }
}
