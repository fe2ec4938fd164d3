/*
 * When its template is applied, the view takes the group style of the nearest enclosing
 * PropertyEditorView, unless _items already has one.
 */
using System.Linq;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    public partial class ListedView : UserControl
    {
        public ListedView()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var parentPe = this.EnumerateAncestors().OfType<PropertyEditorView>().FirstOrDefault();

            // The emptiness check stops repeated template applications from adding the same style
            // twice.
            if (!_items.GroupStyle.Any()) {
                if (parentPe?.GroupStyle != null) {
                    _items.GroupStyle.Add(parentPe.GroupStyle);
                }

            }
        }
    }
}
