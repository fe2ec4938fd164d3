namespace CALREFEN.Driver.MCS600.Devices
{
  using System.Linq;
  using Composables;
  using Core;
  using CALREFEN.Common.Data;
  using Spectrometer;
  using Spectrometer.Centaurus.Devices;

  /// <summary>
  /// Single frame device. Its one address comes from the shared MCS600 helpers and not from
  /// separate SB and DB frames.
  /// </summary>
  [CALREFEN.Composables.ComposableType(ComposableKind.Device, "Spectrometer.OFR155.CORONA PLUS.Remote VIS SB", "Spectrometer.OFR 104|155.OFR 155 CORONA PLUS Remote VIS SB")]
  public class Ofr155CoronaPlusRemoteVisSingleBeamDevice : Ofr104155Base
  {
    public Ofr155CoronaPlusRemoteVisSingleBeamDevice()
    {
      // The halogen integration limit is held at 100 ms here, against 150 ms in the combined beam
      // devices.
      this.MaxIntegMsHalogen = 100; // in sb this causes background radiation after lamp shutdown
    }

    public override void CreateChildComponents()
    {
      var channel = new MeasurementUnits.Ofr104MeasurementUnit { };

      CoronaPlusRemoteVisSingleBeamDevice.CreateChildComponents(this, channel);
      // The internal reference is refreshed at least every 86400 s (24 h) and the external one
      // every 3600 s (1 h).
      channel.MaxRefreshTimeInSecondsForInternalReference = 86400;
      channel.MaxRefreshTimeInSecondsForExternalReference = 3600;
      channel.AutomaticExternalReferenceMeasurement = true;
      channel.DeltaTemperatureInGrad = 2; // heating needed for stable signal
      channel.CriticalIntegrationTime = 200; // critical limit is 200ms
      channel.CriticalDarkLevelPercent = 5;
      // Unlike the triple beam devices, dark is measured again only when a property changes.
      channel.DarkOnExternalReferenceBehavior = CALREFEN.Driver.DarkOnExternalReferenceBehavior.RefreshOnlyIfAPropertyChanged;

      this.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.On;
      this.SetDefaultLampStateToOn(); // OFR104 must have LampState=On at connection
      // Lamp index 2 is the halogen lamp, which starts in the On state at connection.
      this.SetDefaultLampIndex(2); // halogen needed for OFR104
      channel.HasBlueLed = true; // Commercialized device with blue led

      channel.Type = CALREFEN.Driver.MeasurementUnits.OfrType.Ofr155;

      this.MoveDioChannelsToMeasurementUnit(channel);
      // No input bits are passed here, unlike in the combined beam devices.
      this.PrepareSwivelingWhite(channel, WordBitMask.None, WordBitMask.None);
      this.PrepareOthers(channel);
      this.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.Halogen10W_10000h_95pct_nom; // OFR 104 lamp
      this.LampShutterSwitchingTimeMs =  500; // vis: on OFR104 short on time needed, so other brighter OFRs are also fast if not too bright --> 500
      this.LampShutterSwitchingOffTimeMs = 1000;
            // The certificate is loaded from an embedded resource under the same name as its file.
            channel.MaximumCertificateData = new NamedByteData() { Name = "Ideal white standard (for absolute reflection probes).dat", Data = CALREFEN.Common.Utility.ResourceHelper.ExtractFile("Ideal white standard (for absolute reflection probes).dat") }; // only Ofr155 for now
        }

        // MCS600 ethernet hardware
        [CALREFEN.Composables.Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description", IsPersisted = false, EditorType = CALREFEN.Common.Constants.EditorType.TextWideElli, SortOrder = 3, MayAffectOtherProperties = true)]
      public override string DeviceAddress
      {
            get { return Mcs600DeviceBase.GetDeviceAddress(this); }

            set { Mcs600DeviceBase.SetDeviceAddress(this, value); }
        }

        public override string[] GetAvailableDeviceAdresses() => // used for all devices
        CALREFEN.Driver.Spectrometer.HardwareScan.HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();
  }
}
