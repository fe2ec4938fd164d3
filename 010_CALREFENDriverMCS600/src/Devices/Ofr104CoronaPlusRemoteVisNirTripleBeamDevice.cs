/*
 * Defines a composable triple-beam spectrometer device. The constructor caps halogen integration
 * time. CreateChildComponents builds one measurement unit, passes it with this device to a shared
 * static setup, then overrides thresholds, default addresses, lamp type and DIO wiring. The two
 * address properties keep no value of their own: each resolves a frame by channel type through
 * Mcs600DeviceBase.GetFrame, Transmission for DeviceAddress and Db for IpAddress. While no frame
 * of that type is found, reads give an empty string and writes are dropped.
 */
namespace CALREFEN.Driver.MCS600.Devices
{
  using System.Linq;
  using Composables;
  using Core;
  using CALREFEN.Common.Data;
  using Spectrometer;
  using Spectrometer.Centaurus.Devices;

  [CALREFEN.Composables.ComposableType(ComposableKind.Device, "Spectrometer.OFR104.CORONA PLUS.Remote VIS-NIR TB", "Spectrometer.OFR 104|155.OFR 104 CORONA PLUS Remote VIS-NIR SB|DB combination")]
  public class Ofr104CoronaPlusRemoteVisNirTripleBeamDevice : Ofr104155Base
  {
    public Ofr104CoronaPlusRemoteVisNirTripleBeamDevice()
    {
      this.MaxIntegMsHalogen = 150; // vis halogen is ok with 150ms
    }

    public override void CreateChildComponents()
    {
      // The unit is configured only after the shared setup below, so every property assigned after
      // that call overrides whatever the setup put there.
      var channel = new MeasurementUnits.Ofr104MeasurementUnit { };

      CoronaPlusVisNirTripleBeamDevice.CreateChildComponents(this, channel);

      // Both defaults pass through the frame-backed setters below, so they only land if GetFrame
      // already finds a Db and a Transmission frame at this point.
      IpAddress = "192.168.0.101"; // used for all devices which where not saved
      DeviceAddress = "192.168.0.100"; // used for all devices which where not saved
      // At 240 this sits above the constructor's halogen cap of 150.
      channel.CriticalIntegrationTime = 240;
      channel.CriticalNettoSignalInInterpolRangeLevelPercent = 1; // For the NIR halogen lamp the resulting netto signal in the interpol range for non accumulation is about 3% 0f the full scale.
      channel.WarningMinSignalLevelPercent = 75;
      channel.DarkOnExternalReferenceBehavior = CALREFEN.Driver.DarkOnExternalReferenceBehavior.AlwaysRefresh;
      channel.HasBlueLed = true; // Commercialized device with blue led

      channel.Type = CALREFEN.Driver.MeasurementUnits.OfrType.Ofr104;
      this.MoveDioChannelsToMeasurementUnit(channel);
      // Both masks are InputBit04 here, while the single-beam devices pass None for both.
      this.PrepareSwivelingWhite(channel, WordBitMask.InputBit04, WordBitMask.InputBit04);
      this.PrepareOthers(channel);
      this.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.Halogen10W_10000h_95pct_nom; // OFR 104 lamp
    }

      /// <summary>
      /// Overridden only to attach the link attribute; as an auto-property, the override has its
      /// own backing field instead of using the base accessors.
      /// </summary>
      [Composables.ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 2)]
      public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

      [Composables.ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 2)]
      public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

      [CALREFEN.Composables.Property("ipaddressSB", "IP address SB", "Hardware Settings", "IpAddressSb_Description", IsPersisted = false, EditorType = CALREFEN.Common.Constants.EditorType.TextWideElli)]
      public override string DeviceAddress
      {
            get
            {
                Mcs600SpectrometerFrame frame = Mcs600DeviceBase.GetFrame(this, CALREFEN.Common.Constants.SpectralMeasurementChannelType.Transmission);
                return frame != null ? frame.IpAddress : string.Empty;
            }
            set
            {
                Mcs600SpectrometerFrame frame = Mcs600DeviceBase.GetFrame(this, CALREFEN.Common.Constants.SpectralMeasurementChannelType.Transmission);
                // Without a Transmission frame the value is discarded, so a later read yields an
                // empty string.
                if (frame != null) frame.IpAddress = value;
            }
        }

        [CALREFEN.Composables.Property("ipaddress", "IP address DB", "Hardware Settings", "IpAddressDb_Description", IsPersisted = false, EditorType = CALREFEN.Common.Constants.EditorType.TextWideElli)]
      public string IpAddress
      {
            get
            {
                // Reads the Db frame, unlike DeviceAddress, which reads the Transmission frame.
                Mcs600SpectrometerFrame frame = Mcs600DeviceBase.GetFrame(this, CALREFEN.Common.Constants.SpectralMeasurementChannelType.Db);
                return frame != null ? frame.IpAddress : string.Empty;
            }
            set
            {
                Mcs600SpectrometerFrame frame = Mcs600DeviceBase.GetFrame(this, CALREFEN.Common.Constants.SpectralMeasurementChannelType.Db);
                if (frame != null) frame.IpAddress = value;
            }
        }

        /// <summary>
        /// Scans interfaces matching the hardware pattern and returns the IP address of each hit,
        /// in scan order.
        /// </summary>
        public override string[] GetAvailableDeviceAdresses() => // used for all devices
        CALREFEN.Driver.Spectrometer.HardwareScan.HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();

    }
}
