/*
 * Shows one group of equipment parameters as a device-tree node whose children are unit nodes. Its
 * state is refreshed from a new SystemEquipmentParameter by matching the group name. Its children
 * can be rebuilt from the profiles that a product definition reports as active.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public class DeviceTreeChamberItemViewModel : DeviceTreeItemViewModelBase
    {
        public GroupedEquipmentParameters Model { get; private set; }
        public override string Id => Model.Name;

        public DeviceTreeChamberItemViewModel(GroupedEquipmentParameters model)
        {
            Model = model;
            Header = new LazyLocalizationString(model.DisplayName);
            IconKey =  "MeasurementSystemIcon";
            IsInitialized = model.IsInitialized;
        }

        protected internal override void Update(IControlProvider controlProvider, Func<string, bool> isProcessControllerPaused, SystemEquipmentParameter equipmentParameter)
        {
            // The group is found by name in the new snapshot. If the group is gone, the node keeps
            // its previous state.
            GroupedEquipmentParameters processController = equipmentParameter.Groups.FirstOrDefault(g => g.Name == Model.Name);
            if (processController == null) return;
            Model.IsInitialized = processController.IsInitialized;

            IsInitialized = Model.IsInitialized;
            // Paused and running are forced to false while the node is uninitialized, and a null
            // pause callback counts as not paused. The explicit cast means the provider must
            // implement IMeasurementSystemControlProvider.
            IsPaused = IsInitialized && (isProcessControllerPaused?.Invoke(Model.Name) ?? false);
            IsRunning = IsInitialized && ((IMeasurementSystemControlProvider) controlProvider).GetIsRunning(Model.Name);
        }

        /// <summary>
        /// Replaces the whole child collection. Each unit node gets the group name so it can find
        /// its unit again on refresh.
        /// </summary>
        internal void UpdateSubItems(GroupedEquipmentParameters model, IProductDefinition context)
        {
            SubItems = new UIObservableCollection<DeviceTreeItemViewModelBase>(
                context.GetUnitParametersForActiveProfiles(model).Select(y => new DeviceTreeUnitItemViewModel(y, model.Name)));
        }
    }
}
