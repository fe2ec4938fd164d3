/*
 * Represents the whole system equipment parameter set as one device-tree entry with a localized
 * header and a fixed icon key. It is created initialized and keeps that state.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public class DeviceTreeAllItemViewModel : DeviceTreeItemViewModelBase
    {
        public SystemEquipmentParameter Model { get; }
        /// <summary>
        /// This Id is constant, so DeviceTreeViewModel can store and match this node by path like
        /// any other node.
        /// </summary>
        public override string Id => "!§$%&__.All";

        public DeviceTreeAllItemViewModel(SystemEquipmentParameter model)
        {
            Model = model;
            Header = "DeviceTreeAllHeader".ToLocalizableText();
            IconKey = "DeviceTreeAllIcon";
            IsInitialized = true;
        }

        /// <summary>
        /// Empty, so the periodic refresh leaves this node unchanged.
        /// </summary>
        protected internal override void Update(IControlProvider controlProvider, Func<string, bool> isProcessControllerPaused, SystemEquipmentParameter equipmentParameter)
        {
        }
    }
}
