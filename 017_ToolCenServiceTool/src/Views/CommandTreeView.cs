/*
 * Tree view that makes every generated item container a CommandTreeViewItem. Each container binds
 * IsSelected and IsExpanded two-way to the same-named properties of its data item, so selection
 * and expansion stay in step with the view models.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tool.CenServiceTool.Views;

public class CommandTreeView : TreeView
{

    protected override DependencyObject GetContainerForItemOverride()
    {
        var container = new CommandTreeViewItem();
        container.SetBinding(TreeViewItem.IsSelectedProperty, 
            new Binding(nameof(CommandTreeViewItem.IsSelected)) { Mode = BindingMode.TwoWay });
        container.SetBinding(TreeViewItem.IsExpandedProperty, 
            new Binding(nameof(CommandTreeViewItem.IsExpanded)) { Mode = BindingMode.TwoWay });
        return container;
    }
}
