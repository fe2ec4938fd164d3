/*
 * Reads a lamp time value as a get-only command with an empty payload. Unlike the inactivity-time
 * read, it stores the reply's first four bytes in TimeInSeconds without any conversion.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{  
  public class LampGetOnTimeCmd : DeviceCmdBase
  {
    #region Construtor
    public LampGetOnTimeCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x4A;
      CmdClassGet = 0x18;

      IsSetCmd = false;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      _deviceComProtocol.Data = new byte[0];
      TimeInSeconds = 0;
    }
    #endregion

    #region Public properties
    public uint TimeInSeconds { get; set; }

    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // A reply shorter than four bytes throws, so TimeInSeconds keeps its old value and
      // _dataReceivingFinished is not set.
      if (dcp.Data.Length < 4)
        throw new ArgumentException("Too few bytes in data block".Localize());

      TimeInSeconds = BitConverter.ToUInt32(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
