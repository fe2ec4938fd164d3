/*
 * Defines a composable triple-beam spectrometer device whose halogen integration is capped in the
 * constructor. CreateChildComponents builds one measurement unit and runs a shared static setup
 * with it. It then sets dark, signal and integration limits, default addresses, DIO wiring, the
 * lamp type and lamp shutter timings. The two address properties store nothing themselves: each
 * reads or writes the IP of a frame found by channel type through Mcs600DeviceBase.GetFrame,
 * Transmission for DeviceAddress and Db for IpAddress. When no such frame exists, reads return an
 * empty string and writes are ignored.
 */
namespace CALREFEN.Driver.MCS600.Devices
{
  using System.Linq;
  using Composables;
  using Core;
  using CALREFEN.Common.Data;
  using Spectrometer;
  using Spectrometer.Centaurus.Devices;

  [CALREFEN.Composables.ComposableType(ComposableKind.Device, "Spectrometer.OFR104.CORONA PLUS.Remote VIS TB", "Spectrometer.OFR 104|155.OFR 104 CORONA PLUS Remote VIS SB|DB combination")]
  public class Ofr104CoronaPlusRemoteVisTripleBeamDevice : Ofr104155Base
  {    
    public Ofr104CoronaPlusRemoteVisTripleBeamDevice()
    {
      this.MaxIntegMsHalogen = 150; // vis halogen is ok with 150ms
    }

      public override void CreateChildComponents()
    {
      // Values assigned below the shared setup call override any the setup placed on the same
      // properties, so that call must stay first.
      var channel = new MeasurementUnits.Ofr104MeasurementUnit { };

      CoronaPlusVisTripleBeamDevice.CreateChildComponents(this, channel);

      channel.CriticalDarkLevelPercent = 5;
    channel.CriticalNettoSignalInInterpolRangeLevelPercent = 1; // For the NIR halogen lamp the resulting netto signal in the interpol range for non accumulation is about 3% 0f the full scale.
      channel.WarningMinSignalLevelPercent = 75;
      // This limit is lower than the constructor's halogen cap of 150, so integration times from
      // 101 to 150 ms stay within the cap yet exceed it.
      channel.CriticalIntegrationTime = 100; // critical limit is 100ms
      channel.DarkOnExternalReferenceBehavior = CALREFEN.Driver.DarkOnExternalReferenceBehavior.AlwaysRefresh;
      // These go through the frame-backed setters and only take effect if GetFrame finds the
      // matching frames at this point.
      IpAddress = "192.168.0.101"; // used for all devices which where not saved
      DeviceAddress = "192.168.0.100"; // used for all devices which where not saved
      channel.HasBlueLed = true; // Commercialized device with blue led

      channel.Type = CALREFEN.Driver.MeasurementUnits.OfrType.Ofr104;
      this.MoveDioChannelsToMeasurementUnit(channel);
      // InputBit04 is passed as both masks.
      this.PrepareSwivelingWhite(channel, WordBitMask.InputBit04, WordBitMask.InputBit04);
      this.PrepareOthers(channel);
      this.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.Halogen10W_10000h_95pct_nom; // OFR 104 lamp
      // Switching on is given 2500 ms, while switching off is given 1000 ms.
      this.LampShutterSwitchingTimeMs = 2500;
      this.LampShutterSwitchingOffTimeMs = 1000;
    }

      /// <summary>
      /// Overridden only to attach the link attribute; the auto-property keeps its own backing
      /// field.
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
                // A missing Transmission frame makes this write a no-op.
                if (frame != null) frame.IpAddress = value;
            }
        }

        [CALREFEN.Composables.Property("ipaddress", "IP address DB", "Hardware Settings", "IpAddressDb_Description", IsPersisted = false, EditorType = CALREFEN.Common.Constants.EditorType.TextWideElli)]
      public string IpAddress
      {
            get
            {
                Mcs600SpectrometerFrame frame = Mcs600DeviceBase.GetFrame(this, CALREFEN.Common.Constants.SpectralMeasurementChannelType.Db);
                return frame != null ? frame.IpAddress : string.Empty;
            }
            set
            {
                Mcs600SpectrometerFrame frame = Mcs600DeviceBase.GetFrame(this, CALREFEN.Common.Constants.SpectralMeasurementChannelType.Db);
                // A missing Db frame makes this write a no-op, and reads then return an empty
                // string.
                if (frame != null) frame.IpAddress = value;
            }
        }

        /// <summary>
        /// Returns the IP address of each interface that the scan matches to the hardware pattern.
        /// </summary>
        public override string[] GetAvailableDeviceAdresses() => // used for all devices
        CALREFEN.Driver.Spectrometer.HardwareScan.HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();

    }
}
