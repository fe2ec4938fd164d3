/*
 * Defines a composable single-beam spectrometer device. The constructor caps halogen integration
 * at 100. CreateChildComponents runs a shared static setup on a new measurement unit, then sets
 * reference refresh intervals, temperature and dark limits, default beam and lamp state, DIO
 * wiring and lamp timings. It also attaches a certificate read from an embedded resource.
 * DeviceAddress delegates both get and set to Mcs600DeviceBase instead of resolving frames per
 * channel type.
 */
namespace CALREFEN.Driver.MCS600.Devices
{
  using System.Linq;
  using Composables;
  using Core;
  using CALREFEN.Common.Data;
  using Spectrometer;
  using Spectrometer.Centaurus.Devices;

  [CALREFEN.Composables.ComposableType(ComposableKind.Device, "Spectrometer.OFR155.CORONA PLUS.Remote VIS-NIR SB", "Spectrometer.OFR 104|155.OFR 155 CORONA PLUS Remote VIS-NIR SB")]
  public class Ofr155CoronaPlusRemoteVisNirSingleBeamDevice : Ofr104155Base
  {
    public Ofr155CoronaPlusRemoteVisNirSingleBeamDevice()
    {
      this.MaxIntegMsHalogen = 100; 
    }

      public override void CreateChildComponents()
    {
      var channel = new MeasurementUnits.Ofr104MeasurementUnit { };
      // Properties set below this call override any the shared setup assigned.
      CoronaPlusVisNirSingleBeamDevice.CreateChildComponents(this, channel);
            // 86400 s is 24 hours for the internal reference, and 3600 s is 1 hour for the
            // external one.
            channel.MaxRefreshTimeInSecondsForInternalReference = 86400;
      channel.MaxRefreshTimeInSecondsForExternalReference = 3600;
      channel.AutomaticExternalReferenceMeasurement = true;
      channel.DeltaTemperatureInGrad = 2; // heating needed for stable signal
      // The critical limit of 200 is above the constructor's halogen cap of 100.
      channel.CriticalIntegrationTime = 200; // critical limit is 200ms
      channel.CriticalDarkLevelPercent = 5;
      channel.DarkOnExternalReferenceBehavior = CALREFEN.Driver.DarkOnExternalReferenceBehavior.RefreshOnlyIfAPropertyChanged;

      this.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;
      this.SetDefaultLampStateToOn(); // OFR104 must have LampState=On at connection
      this.SetDefaultLampIndex(2); // halogen needed for OFR104
      channel.HasBlueLed = true; // Commercialized device with blue led

      channel.Type = CALREFEN.Driver.MeasurementUnits.OfrType.Ofr155;

      this.MoveDioChannelsToMeasurementUnit(channel);
      // Unlike the triple-beam devices, which use InputBit04, no input bits are given here.
      this.PrepareSwivelingWhite(channel, WordBitMask.None, WordBitMask.None);
      this.PrepareOthers(channel);
      this.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.Halogen10W_10000h_95pct_nom; // OFR 104 lamp
      this.LampShutterSwitchingTimeMs =  500;
      // Switching on is given 500 ms, and switching off 2500 ms.
      this.LampShutterSwitchingOffTimeMs = 2500;
            // The same file name serves as both the certificate's Name and the resource key passed
            // to ExtractFile, so renaming one without the other breaks the lookup.
            channel.MaximumCertificateData = new NamedByteData() { Name = "Ideal white standard (for absolute reflection probes).dat", Data = CALREFEN.Common.Utility.ResourceHelper.ExtractFile("Ideal white standard (for absolute reflection probes).dat") }; // only Ofr155 for now
        }

        // MCS600 ethernet hardware
        [CALREFEN.Composables.Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description", IsPersisted = false, EditorType = CALREFEN.Common.Constants.EditorType.TextWideElli, SortOrder = 3, MayAffectOtherProperties = true)]
      public override string DeviceAddress
      {
            get { return Mcs600DeviceBase.GetDeviceAddress(this); }

            set { Mcs600DeviceBase.SetDeviceAddress(this, value); }
        }

        /// <summary>
        /// Lists the IP address of every scanned interface matching the hardware pattern.
        /// </summary>
        public override string[] GetAvailableDeviceAdresses() => // used for all devices
        CALREFEN.Driver.Spectrometer.HardwareScan.HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();
    }
}
