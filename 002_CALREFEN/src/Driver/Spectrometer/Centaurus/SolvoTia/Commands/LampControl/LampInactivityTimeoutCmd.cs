/*
 * Reads or writes the lamp inactivity timeout as one 32-bit unsigned value. A set sends the value
 * and a get sends an empty payload; the replies to both write the value back into
 * TimeoutInSeconds.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_SetInactivityTime = 0x234F
  /// Set the lamp inactivity timeout in seconds.
  /// </summary>
  [Command("LampInactivityTimeoutCmd", "LampInactivityTimeoutCmd", "LampControl", "Gets or sets the inactivity timeout of the lamp.")]
  public class LampInactivityTimeoutCmd : DeviceCmdBase
  {
    #region Constructors

    public LampInactivityTimeoutCmd()
    {
      CmdNr = 0xB0;             // 176
      CmdSubNr = 0x4C;          // 76
      CmdClassGet = 0x18;       // 24
      CmdClassSet = 0x19;       // 25

      IsSetCmd = true;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      TimeoutInSeconds = 0;
    }

    #endregion

    #region Public properties

    [Property("TimeoutInSeconds", "TimeoutInSeconds", "Parameter")]
    public uint TimeoutInSeconds { get; set; }

    #endregion

    #region Overrides

    protected override void InsertOutgoingDataIntoProtocol()
    {
      // The value is sent as four host-order bytes; for example, 300 becomes 2C 01 00 00 on a
      // little-endian machine.
      _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(TimeoutInSeconds) : new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 4)
        throw new ArgumentException("Too few bytes in data block".Localize());

      // After a set, the property is replaced by whatever the reply carries, so reading
      // TimeoutInSeconds afterwards gives the device's value, not the one sent.
      TimeoutInSeconds = BitConverter.ToUInt32(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }

    #endregion
  }
}
