/*
 * Reads or writes the lamp intensity in percent as a single-precision float, and pauses 1 ms after
 * a failed attempt while retries remain.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  public class LampIntensityCmd : DeviceCmdBase
  {
    public LampIntensityCmd()
    {
      CmdNr = 0xB0;       // LampVoltage          = 176,
      CmdSubNr = 0xA3;    // LampVoltageSubLamp2  = 163
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
    }

    public float IntensityInPercent { get; set; }

    protected override void InsertOutgoingDataIntoProtocol()
    {
      // A set sends the four float bytes in host order; for example, 50.0 becomes 00 00 48 42 on a
      // little-endian machine. A get sends nothing.
      _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(IntensityInPercent) : new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 4)                // float
        throw new System.ArgumentException("Too few bytes in data block".Localize());

      IntensityInPercent = BitConverter.ToSingle(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }

    /// <summary>
    /// It returns at once on success, or once retryCount exceeds MaxRetryCount; otherwise it sleeps
    /// 1 ms.
    /// </summary>
    public override void PostExecution(ref bool isOk, uint retryCount)
    {
      if (isOk == true)
        return;

      if (retryCount > MaxRetryCount)
        return;

      Thread.Sleep(1);
    }
  }
}
