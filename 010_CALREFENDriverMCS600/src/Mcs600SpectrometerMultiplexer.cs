/*
 * Controls a two-channel shutter multiplexer in a slot of an MCS600/CORONA PLUS frame through the
 * first linked frame. After base initialization succeeds, it reads the slot information and then
 * switches to channel 0 while flagged as initializing. Each switch sets two shutters on the frame
 * according to the channel number. The slot information read during initialization is later
 * written to an ini section.
 */
namespace CALREFEN.Driver.MCS600
{
  using System.Collections.Generic;
  using System.Linq;
  using CALREFEN.Common;
  using CALREFEN.Common.Constants;
  using CALREFEN.Common.Data;
  using CALREFEN.Composables;
  using CALREFEN.Driver.Core;
  using CALREFEN.Driver.Exceptions;

  [ComposableType(ComposableKind.SpectrometerMultiplexer, "MCS600|CORONA PLUS Multiplexer")]

  public class Mcs600SpectrometerMultiplexer : SpectralMultiplexerBase
  {
    private EthspecOem.slot_information_t _info;

    [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "MCS600|CORONA PLUS Frame" }, 0, 1, 1)]
    public IComposableCollection<Mcs600SpectrometerFrame> Frames { get; set; }

    [Property("channelcount", "Channel count", "Hardware Reference", "Number of channels", 2U, IsVisible = false)]
    public override uint MuxChannelCount { get; set; }

    [Property("candark", "Can dark", "Hardware Reference", "Can close a channel", true, IsVisible = false)]
    public override bool MuxCanDark { get; set; }

    [Property("slotindex", "Slot index", "Hardware Reference", "SlotIndex_Description", 3U, EditorType = EditorType.ListBox)]
    public uint SlotIndex { get; set; }

    /// <summary>
    /// Offers slot indices 0 to 4 with labels 1 to 5, which matches the range that
    /// PreSubcomponentsInit accepts.
    /// </summary>
    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      properties = base.UpdateComposableProperties(properties);

      properties.First(x => x.Name == "slotindex").AvailableValues = new object[]
      {
        new AnnotatedValue(0U, "1"),
        new AnnotatedValue(1U, "2"),
        new AnnotatedValue(2U, "3"),
        new AnnotatedValue(3U, "4"),
        new AnnotatedValue(4U, "5"),
      };

      return properties;
    }

    internal Mcs600SpectrometerFrame Frame
    {
      get { return this.Frames.FirstOrDefault(); }
    }

    public override void PreSubcomponentsInit()
    {
      base.PreSubcomponentsInit();

      // This check runs after base initialization, and unlike the module, slot 4 is valid here.
      if (this.SlotIndex > 4)
      {
        throw new MissingObjectException(
          this.UniqueID,
          "Invalid slot index for multiplexer",
          this.Name);
      }
    }

    public override bool PostSubcomponentsInit()
    {
      if (!base.PostSubcomponentsInit())
      {
        return false;
      }

      this._info = new EthspecOem.slot_information_t();
      // The slot info is read before the first switch and kept for WriteHardwareInfoToIni.
      this.Frame.GetSlotInfo(this.SlotIndex, ref this._info);
      this.IsInitializing = true;
      this.ChannelIndex = 0;
      this.Switch();
      this.IsInitializing = false;
      return true;
    }

    /// <summary>
    /// Shutter 0 receives true only for channel 1, and shutter 1 only for channel 2. For channel 0,
    /// or any value above 2, both receive false.
    /// </summary>
    protected override void Switch(uint channel)
    {
      this.Frame.SwitchShutter(this.SlotIndex, 0, channel == 1);  //  reference channel ctrl

      this.Frame.SwitchShutter(this.SlotIndex, 1, channel == 2);  // reflection channel ctrl
    }

    public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
    {
      if (this._info.ident_info.device_present == 0)
      {
        return;
      }

      ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(this._info));
      ini.WriteIniValue(section, "FW-version", EthspecOem.GetFirmwareVersion(ref this._info));
      ini.WriteIniValue(section, "Logic-version", EthspecOem.GetLogicVersion(ref this._info));
      // The slot is written zero-based here, whereas the module writes it one-based.
      ini.WriteIniValue(section, "Slot", this.SlotIndex.ToString());
      ini.WriteIniValue(section, "Descriptor", EthspecOem.GetLampDescriptor(ref this._info));
    }
  }
}
