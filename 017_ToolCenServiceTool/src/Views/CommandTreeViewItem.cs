/*
 * Nested items repeat the container setup of CommandTreeView, so every level of the tree binds
 * IsSelected and IsExpanded two-way to the properties of its data item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tool.CenServiceTool.ViewModels;

namespace Tool.CenServiceTool.Views;

public class CommandTreeViewItem : TreeViewItem
{ 
    protected override DependencyObject GetContainerForItemOverride()
    {
        var container = new CommandTreeViewItem();
        container.SetBinding(IsSelectedProperty, new Binding(nameof(CommandTreeViewItem.IsSelected)) { Mode = BindingMode.TwoWay });
        container.SetBinding(IsExpandedProperty, new Binding(nameof(CommandTreeViewItem.IsExpanded)) { Mode = BindingMode.TwoWay });
        return container;
    }   
}
