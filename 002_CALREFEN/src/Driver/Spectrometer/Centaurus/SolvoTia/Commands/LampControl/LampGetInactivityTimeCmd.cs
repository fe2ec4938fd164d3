/*
 * Reads the lamp inactivity time as a get-only command with an empty payload. It converts the
 * minute count the device reports into seconds.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_GetInactivityTime = 0x234D
  /// Receives the lamp inactivity time in minutes.
  /// </summary>
  [Command("LampGetInactivityTimeCmd", "LampGetInactivityTimeCmd", "LampControl", "Gets the current inactivity time of the lamp.")]
  public class LampGetInactivityTimeCmd : DeviceCmdBase
  {
    #region Construtor
    public LampGetInactivityTimeCmd()
    {
      CmdNr = 0xB0;             // 176
      CmdSubNr = 0x4D;          // 77
      CmdClassGet = 0x18;       // 24

      IsSetCmd = false;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      _deviceComProtocol.Data = new byte[0];
      TimeInSeconds = 0;
    }
    #endregion

    #region Public properties

    /// <summary>
    /// The device reports minutes; the value is stored converted to seconds.
    /// </summary>
    [Property("TimeInSeconds", "TimeInSeconds", "Parameter", IsReadonly = true)]
    public uint TimeInSeconds { get; set; }

    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 4)
        throw new ArgumentException("Too few bytes in data block".Localize());

      // Minutes are multiplied by 60; for example, 15 minutes arrive as 0F 00 00 00 and are stored
      // as 900. The product is a uint, so any count above 71,582,788 minutes overflows. It wraps
      // in an unchecked context and throws in a checked one.
      TimeInSeconds = BitConverter.ToUInt32(dcp.Data, 0) * 60;

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
