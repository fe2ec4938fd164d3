/*
 * Sends a lamp init request with an empty payload and a 10000 ms timeout, and reads no data from
 * the reply.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_ManualInit = 0x2334
  /// Init lamp.
  /// </summary>
  [Command("LampInitCmd", "LampInitCmd", "LampControl", "Init lamp.")]
  public class LampInitCmd : DeviceCmdBase
  {
    #region Constructors

    public LampInitCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x34;
      CmdClassSet = 0x19;

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      TimeoutMs = 10000;
      _deviceComProtocol.Data = new byte[0];
    }

    #endregion

    #region Overrides

    protected override void InsertOutgoingDataIntoProtocol()
    {
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Any reply, whatever its length, completes the command: nothing is parsed, MessageInPipe is
      // cleared, and then _dataReceivingFinished is set.
      MessageInPipe = false;
      _dataReceivingFinished.Set();
    }

    #endregion
  }
}
