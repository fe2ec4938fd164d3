/*
 * Declares a filter frame type with a hidden logical address offset of 0x7f. It can link to a Cen
 * USB, libusb or Ethernet interface and writes its hardware details to an INI section.
 */
using CALREFEN.Composables;
using CALREFEN.Common;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
  [ComposableType(ComposableKind.SpectrometerFrame, "JD Filter Frame")]
  public class JdFilterFrame : CenFrameBase
  {
    [Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference", "Offset for logical address of frame",
      0x7f, IsVisible = false)]
    public override uint LogicalAddressOffset { get; set; } // offset for filter == no differentiation with XL cen

    [ComposableLink(ComposableKind.HardwareInterface, 
      new[] { "Cen USB", "Cen libusb", "Cen Ethernet" }, 0, 1, 1)]
    public override IComposableCollection<ICenInterface> Interfaces { get; set; }

    /// <summary>
    /// The values go to the section passed in.
    /// </summary>
    public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
    {
      // The Address key takes the linked interface's connection string, followed by the frame's
      // three firmware values.
      ini.WriteIniValue(section, "Address",
        Interface.ConnectionString);
      ini.WriteIniValue(section, "FW-Name", FwName);
      ini.WriteIniValue(section, "FW-Version", FwVersion);
      ini.WriteIniValue(section, "FW-Date", FwDate);
    }
  }
}
