/*
 * Tree view code-behind that selects the item under a right-click before the context menu opens.
 * It rebuilds that menu each time it opens and closes it after any item click.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.GalmeDor.ViewModels;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class ComposableTreeView : UserControl
    {
        public ComposableTreeView()
        {
            InitializeComponent();

            _contextMenu.ItemClick += (s, e) => { _contextMenu.IsOpen = false; };

            PreviewMouseRightButtonDown += ComposableTreeViewPreviewMouseRightButtonDown;
        }

        private void ComposableTreeViewPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single right-click on an element inside a tree item, with a
            // ComposableTreeViewModel as DataContext, moves the selection.
            if (e.ClickCount != 1) return;
            if (!(e.OriginalSource is UIElement element)) return;
            var item = element.GetVisualParent<RadTreeViewItem>();
            if (item == null) return;
            if (!(DataContext is ComposableTreeViewModel viewmodel)) return;

            viewmodel.SelectedItem = item.DataContext as ComposableTreeItemViewModel;
            item.Focus();
        }

        private void RadContextMenuOpening(object sender, RadRoutedEventArgs e)
        {
            if (!(DataContext is ComposableTreeViewModel viewmodel)) return;

            if (viewmodel.ContextMenu != null)
                viewmodel.ContextMenu.Rebuild();

            // A missing or empty menu is suppressed by marking the opening as handled.
            if (viewmodel.ContextMenu == null || !viewmodel.ContextMenu.Items.Any())
            {
                e.Handled = true;
            }
        }
    }
}
