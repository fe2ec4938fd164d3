using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_InitLedCurrentInit = 0x29FC
  ///This command is only implemented for compatibility reasons.
  ///You can use it but it will do nothing.
  /// </summary>
  public class LedCurrentInitCmd : DeviceCmdBase
  {
    /// <summary>
    /// Set-only command with an empty payload; the summary says the device does nothing with it.
    /// </summary>
    public LedCurrentInitCmd()
    {
      CmdNr = 0xB0;       // LampVoltage          = 176,
      CmdSubNr = 0xA4;    // 164
      CmdClassSet = 0x19;

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      _deviceComProtocol.Data = new byte[0];
    }

    protected override void InsertOutgoingDataIntoProtocol()
    {
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // The reply payload is ignored; MessageInPipe is cleared before reception is signalled.
      MessageInPipe = false;
      _dataReceivingFinished.Set();
    }
  }
}
