/*
 * Configures the VIS-NIR variant of the OFR 104 CORONA PLUS remote double-beam device and shares
 * the address handling and scan of the VIS variant. CreateChildComponents builds the unit through
 * CoronaPlusVisNirDoubleBeamDevice. It then applies a critical integration time of 240 instead of
 * 100 and does not touch CriticalDarkLevelPercent. The DIO move, swiveling black on Bit1, white on
 * Bit2 and the lamp type follow in the same order as in the VIS variant.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Common.Data;
using System.Linq;

namespace CALREFEN.Driver.MCS600.Devices
{
    [ComposableType(ComposableKind.Device, "Spectrometer.OFR104.CORONA PLUS.Remote VIS-NIR DB", "Spectrometer.OFR 104|155.OFR 104 CORONA PLUS Remote VIS-NIR DB")]
    public class Ofr104CoronaPlusRemoteVisNirDoubleBeamDevice : Ofr104155Base
    {
        #region Constructors

        public Ofr104CoronaPlusRemoteVisNirDoubleBeamDevice()
        {
            //remove warning message about slow lamps in OFR104 (260 ms)
            base.MaxIntegMsHalogen = 150;
        }

        #endregion Constructors

        #region Properties

        /// <inheritdoc />
        [Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description",
                 IsPersisted = false, SortOrder = 3,
                 MayAffectOtherProperties = true, EditorType = CALREFEN.Common.Constants.EditorType.DropDown)]
        public override string DeviceAddress { get => Mcs600DeviceBase.GetDeviceAddress(this); set => Mcs600DeviceBase.SetDeviceAddress(this, value); }

        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public override string[] GetAvailableDeviceAdresses()
        {
            // Projects each interface found for HardwareUidPatternMcs600 to its IP address and
            // returns those as the available addresses; no hits give an empty array.
            return HardwareAutoScan.ScanInterfaces(HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();
        }

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new Ofr104MeasurementUnit();
            // The builder runs first, so the thresholds and flags set after it take precedence
            // over any value it assigned.
            CoronaPlusVisNirDoubleBeamDevice.CreateChildComponents(this, device);
            device.CriticalIntegrationTime = 240;
            device.AutomaticExternalReferenceMeasurement = true;
            device.CriticalNettoSignalInInterpolRangeLevelPercent = 1;
            device.WarningMinSignalLevelPercent = 75;
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterEveryExternalReference;

            // For OFR104 we assume there is a blue LED, although the LED count is zero. 
            // This should trigger the measurement mode change management
            device.HasBlueLed = true;
            device.Type = CALREFEN.Driver.MeasurementUnits.OfrType.OfrType104;


            // Runs before the swiveling setup, which receives the same unit; each mask bit is
            // passed twice.
            MoveDioChannelsToMeasurementUnit(device);

            PrepareSwivelingBlack(device, WordBitMask.Bit1, WordBitMask.Bit1);
            PrepareSwivelingWhite(device, WordBitMask.Bit2, WordBitMask.Bit2);
            PrepareOthers(device);

            //We have a continuous lamp without shutter
            base.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.Type1_WithoutShutter;
        }
        #endregion Methods
    }
}
