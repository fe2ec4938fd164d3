/*
 * Configures an OFR 104 CORONA PLUS remote VIS double-beam device on top of Ofr104155Base and
 * reuses the MCS600 address helpers. The device address is read and written through the static
 * Mcs600DeviceBase methods, and GetAvailableDeviceAdresses lists IP addresses found by a hardware
 * interface scan. CreateChildComponents lets the shared CoronaPlusRemoteVisDoubleBeamDevice
 * builder populate an Ofr104MeasurementUnit and then overrides its thresholds. It moves the DIO
 * channels onto the unit, sets up the swiveling black and white positions, and records the lamp
 * type last.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Driver.MeasurementUnits;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Driver.MCS600.Devices
{
    [ComposableType(ComposableKind.Device, "Spectrometer.OFR104.CORONA PLUS.Remote VIS DB", "Spectrometer.OFR 104|155.OFR 104 CORONA PLUS Remote VIS DB")]
    public class Ofr104CoronaPlusRemoteVisDoubleBeamDevice : Ofr104155Base
    {
        #region Constructors

        public Ofr104CoronaPlusRemoteVisDoubleBeamDevice()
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
            // Each scan hit that matches the MCS600 UID pattern contributes its IP address; a scan
            // with no hits gives an empty array.
            return HardwareAutoScan.ScanInterfaces(HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();
        }

        /// <inheritdoc/>
        public override void CreateChildComponents()
        {
            var device = new Ofr104MeasurementUnit();
            // The shared builder runs first, so the settings below replace any value it gave to
            // the same unit properties.
            CoronaPlusRemoteVisDoubleBeamDevice.CreateChildComponents(this, device);
            device.CriticalDarkLevelPercent = 5;
            device.AutomaticExternalReferenceMeasurement = true;
            device.CriticalIntegrationTime = 100;
            device.CriticalNettoSignalInInterpolRangeLevelPercent = 1;
            device.WarningMinSignalLevelPercent = 75;
            device.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.MeasureDarkAfterEveryExternalReference;

            // For OFR104 we assume there is a blue LED, although the LED count is zero. 
            // This should trigger the measurement mode change management
            device.HasBlueLed = true;

            device.Type = CALREFEN.Driver.MeasurementUnits.OfrType.OfrType104;

            // Runs after the unit is configured and before the swiveling setup. Black uses Bit1
            // and white uses Bit2, and each bit is passed as both mask arguments.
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
