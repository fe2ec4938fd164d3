/*
 * Defines the NAGY device reached through an FNL Ethernet PROFIBUS gateway. Its IP address is
 * forwarded to the FnlProfibusInterface under the first resistance unit's first
 * NagyProfibusChannel. CreateChildComponents creates that interface, and DeviceInfo echoes the
 * address.
 */
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.Hilscher;
using CALREFEN.Driver.Nagy;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.Device, "Resistance.NAGY", "Resistance.NAGY.NAGYFNL")]
    public class NagyFNLDevice : NagyProfibusDeviceBase
    {
        [Property("DeviceInfo", "DeviceInfo", DeviceConstants.Category.General,
            "DeviceInfo_Description", IsReadonly = true, IsPersisted = false)]
        public override string DeviceInfo => DeviceAddress;

        [Property("ipaddress", "IP address", "Hardware Settings", "The IP Address of the FNL Adapter",
            IsPersisted = false, EditorType = Common.Constants.EditorType.IPAddress)]
        public override string DeviceAddress
        {
            get
            {
                // Returns an empty string at the first missing link, including before the
                // measurement units exist.
                if (MeasurementUnits == null) return "";
                var device = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
                if (device == null) return "";
                var channel = device.NumericalChannels.OfType<NagyProfibusChannel>().FirstOrDefault();
                if (channel == null) return "";
                var inter = channel.ProfibusDevices.OfType<FnlProfibusInterface>().FirstOrDefault();
                if (inter == null) return "";
                return inter.IPAddress;
            }
            // Writes are dropped when no unit, channel or FNL interface is found, so an address
            // only sticks after the children exist.
            set
            {
                var device = MeasurementUnits.OfType<IResistanceMeasurementUnit>().FirstOrDefault();
                if (device == null) return;
                var channel = device.NumericalChannels.OfType<NagyProfibusChannel>().FirstOrDefault();
                if (channel == null) return;
                var inter = channel.ProfibusDevices.OfType<FnlProfibusInterface>().FirstOrDefault();
                if (inter != null) inter.IPAddress = value;
            }
        }

        public override void CreateChildComponents()
        {
            // The FNL interface becomes the PROFIBUS child whose IP the address property reads and
            // writes.
            CreateChildren(new FnlProfibusInterface());
        }

    }
}
