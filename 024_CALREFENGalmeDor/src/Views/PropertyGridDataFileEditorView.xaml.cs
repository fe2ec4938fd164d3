/*
 * Code-behind for a property-grid editor control that only loads its XAML layout for a data file
 * value.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for PropertyGridDataFileEditorView.xaml
    /// </summary>
    public partial class PropertyGridDataFileEditorView : UserControl
    {
        public PropertyGridDataFileEditorView()
        {
            InitializeComponent();
        }
    }
}
