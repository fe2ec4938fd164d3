/*
 * Builds and maintains the device tree: one chamber node per equipment group, each holding unit
 * nodes for the active profiles, plus an optional All node at the top. GetSelectedPath captures
 * the selection as a list of Ids, and GetItemForPath resolves such a list back to a node.
 * OnUpdateTimerElapsed pushes a new equipment snapshot into every node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public class DeviceTreeViewModel : TreeViewModelBase<DeviceTreeViewModel, DeviceTreeItemViewModelBase>
    {
        public SystemEquipmentParameter Model { get; internal set; }

        public DeviceTreeViewModel(SystemEquipmentParameter model, bool showUnits = true, bool mayShowAllNode = true, IProductDefinition context = null)
        {
            Update(model, showUnits, mayShowAllNode, context);
        }

        public void Update(SystemEquipmentParameter model, bool showUnits = true, bool mayShowAllNode = true, IProductDefinition context = null)
        {
            Model = model;
            ExpansionMode = TreeExpansionMode.Single;
            Items = new UIObservableCollection<DeviceTreeItemViewModelBase>(model.Groups.Select(x => new
            DeviceTreeChamberItemViewModel(x)
            {
                SubItems = new UIObservableCollection<DeviceTreeItemViewModelBase>(
                   context.GetUnitParametersForActiveProfiles(x).Select(y => new
                   DeviceTreeUnitItemViewModel(y, x.Name)))
            }));

            // The All node is inserted first only when there is more than one group. For example,
            // two groups give three top items, with All at index 0.
            if (mayShowAllNode && Model.Groups.Count > 1)
                Items.Insert(0, new DeviceTreeAllItemViewModel(model));

            if (Items.Count > 0)
            {
                foreach (DeviceTreeItemViewModelBase item in Items) item.IsExpanded = showUnits;
                SelectedItem = Items[0];
            }

            // Example: one group with showUnits gives one item, so the mode is None; two or more
            // items with showUnits give Single.
            ExpansionMode = Items.Count > 1 && showUnits ? TreeExpansionMode.Single : TreeExpansionMode.None;
        }

        public List<string> GetSelectedPath()
        {
            var path = new List<string>();
            // Walks from the selected node up through its parents and inserts each Id at the
            // front, so the root Id comes first, for example the group name and then the unit's
            // source name. The list is empty when nothing is selected.
            for (var node = SelectedItem; node != null; node = node.ParentItem)
                path.Insert(0, node.Id);
            return path;
           }

        public DeviceTreeItemViewModelBase GetItemForPath(List<string> path)
        {
            var ch = Items;
            DeviceTreeItemViewModelBase item = null;
            foreach (var id in path)
            {
                var newItem = ch?.FirstOrDefault(x => x.Id == id);
                // Stops at the first Id that does not match and returns the deepest match. An
                // empty path, or a first Id that does not match, gives null.
                if (newItem == null) break;
                item = newItem;
                ch = newItem.SubItems;
            }
            return item;
        }

        public void OnUpdateTimerElapsed(IControlProvider controlProvider, Func<string, bool> isProcessControllerPaused, SystemEquipmentParameter equipmentParameter)
        {
            foreach (DeviceTreeItemViewModelBase item in EnumerateItemsDepthFirst())
            {
                item.Update(controlProvider, isProcessControllerPaused, equipmentParameter);
            }

        }
    }
}
