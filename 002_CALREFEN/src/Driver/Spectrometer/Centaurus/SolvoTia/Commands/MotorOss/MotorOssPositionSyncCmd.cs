/*
 * Moves a motor to a predefined position and reads back the position it reports. A set sends the
 * target position and a get sends nothing; the reply's first byte overwrites Position. The timeout
 * is 8000 ms.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  [Command("MotorOssPositionSyncCmd", "MotorOssPositionSyncCmd", "RevolverMuxOss", "Start motor movement to the given position and return current position after reaching it or Timeout.")]
  public class MotorOssPositionSyncCmd : DeviceCmdBase
  {
    #region Construtor
    public MotorOssPositionSyncCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x61;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      Position = 0;
      TimeoutMs = 8000;
    }
    #endregion

    #region Public properties
    /// <summary>
    /// The 0–9 range in the description is not checked here; any byte is sent.
    /// </summary>
    [Property("Position", "Position", "Parameter", @"Gets or sets the predefined motor position (0 - 9).")]
    public byte Position { get; set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      if(IsSetCmd == true)
      {
        _deviceComProtocol.Data = new byte[1];
        _deviceComProtocol.Data[0] = Position;
      }
      else
        _deviceComProtocol.Data = new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 1)               
        throw new ArgumentException("Too few bytes in data block".Localize());

      // This overwrites the requested value, so after a set Position holds what the device
      // reported rather than what was sent.
      Position = dcp.Data[0];

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
