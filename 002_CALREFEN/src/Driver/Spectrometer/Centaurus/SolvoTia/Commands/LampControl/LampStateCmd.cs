/*
 * Reads or writes the lamp state byte that switches the lamps on and off. A set sends the byte and
 * a get sends nothing; the reply's first byte is stored back into State.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// command: IDL_CO_SetLampState              = 0x2332,
  /// command: IDL_CO_GetLampState              = 0x2331
  /// parameter: 0 - all lamps off
  /// parameter: 1 - lamp 1. on
  /// parameter: 2 - lemp 2 on
  /// parameter: 3 - lamp 1 and 2 on
  /// </summary>
  [Command("LampStateCmd", "LampStateCmd", "LampControl", "Get or set lamp state (switch one or multiple lamps on or off).")]
  public class LampStateCmd : ManualIdentifyCmd
  {
    #region Constructors

    public LampStateCmd()
    {
      CmdNr = 0xB0;             // 176
      CmdSubNr = 0x32;          // 50
      DeviceId = 1;
      CmdClassGet = 0x18;       // 24
      CmdClassSet = 0x19;       // 25

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      State = 0;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Only values 0–3 are described, but nothing here rejects other values, so any byte is sent
    /// unchanged.
    /// </summary>
    [Property("State", "State", "Parameter", @"Get or set lamp state. (0 -> all lamps off, 1 -> lamp 1 on, 2 -> lamp 2 on, 3 -> lamp 1 and 2 on)")]
    public byte State { get; set; }

    #endregion

    #region Overrides

    protected override void InsertOutgoingDataIntoProtocol()
    {
      // The set payload is the single State byte, so 3 is sent as 03; the get payload is empty.
      _deviceComProtocol.Data = IsSetCmd ? new byte[] { State } : new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // The reply must carry at least one byte; any extra bytes are ignored.
      if (dcp.Data.Length < 1)
        throw new ArgumentException("Too few bytes in data block".Localize());

      State = dcp.Data[0];

      _dataReceivingFinished.Set();
    }

    #endregion
  }
}
