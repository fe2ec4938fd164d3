/*
 * A leaf device-tree node for one measurement unit, identified by its source name and the name of
 * the group that owns it. On refresh it looks up the same unit in the new snapshot and copies only
 * its initialization state.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public class DeviceTreeUnitItemViewModel : DeviceTreeItemViewModelBase
    {
        public UnitParameter Model { get; private set; }
        public string ProcessControllerName { get; }
        public override string Id => Model.SourceName;

        public DeviceTreeUnitItemViewModel(UnitParameter model, string processControllerName)
        {
            Model = model;
            ProcessControllerName = processControllerName;
            Header = new LazyLocalizationString(Model.SourceName);
            // The icon is spectral when the unit converts to a spectral unit parameter; otherwise
            // the numerical icon is used.
            IconKey = Model.ToSpectralUnitParameter() != null ? "SpectralMeasurementUnitIcon" : "NumericalMeasurementUnitIcon";
            IsInitialized = Model.IsInitialized;
        }

        protected internal override void Update(IControlProvider controlProvider, Func<string, bool> isProcessControllerPaused, SystemEquipmentParameter equipmentParameter)
        {
            GroupedEquipmentParameters processController = equipmentParameter.Groups.FirstOrDefault(g => g.Name == ProcessControllerName);
            // The null-conditional steps mean that a missing group, a null unit list or a missing
            // unit all end in an early return, with the node's state unchanged.
            UnitParameter unit = processController?.UnitParameters?.FirstOrDefault(sup => sup.SourceName == Model.SourceName);
            if (unit == null) return;
            Model.IsInitialized = unit.IsInitialized;

            IsInitialized = Model.IsInitialized;
        }
    }
}
