/*
 * Reads or writes the lamp's default target voltage in mV as one 32-bit unsigned value. A set
 * sends the value and allows 5000 ms; a get sends an empty payload.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_SetDefaultLampPoint   = 0x2339
  /// IDL_CO_GetDefaultLampPoint   = 0x2338
  /// </summary>
  [Command("LampDefaultVoltageCmd", "LampDefaultVoltageCmd", "LampControl", "Set or get target value of lamp voltage. (Get/Set DefaultSetPoint)")]
  public class LampDefaultVoltageCmd : ManualIdentifyCmd
  {
    #region Construtor
    public LampDefaultVoltageCmd()
    {
      CmdNr = 0xB0;               // 176
      CmdSubNr = 0x31;            // 49
      CmdClassGet = 0x18;         // 24
      CmdClassSet = 0x19;         // 25

      IsSetCmd = true;
      TimeoutMs = 5000;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      TargetVoltage = 0;
    }
    #endregion

    #region Public properties
    [Property("TargetVoltage", "TargetVoltage", "Parameter", @"Gets or sets the target voltage in mV.")]
    public uint TargetVoltage { get; set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // A set sends the four bytes of TargetVoltage in host byte order.
      _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(TargetVoltage) : new byte[0];
      // A get lowers TimeoutMs to 1000 on this instance, and nothing here raises it again. A later
      // set on the same object therefore waits only 1000 ms unless TimeoutMs is assigned again.
      if (!IsSetCmd)
        TimeoutMs = 1000;
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // The reply needs four bytes, which become TargetVoltage. For example, E8 03 00 00 gives
      // 1000 mV on a little-endian machine.
      if (dcp.Data.Length < 4)                // target voltage
        throw new ArgumentException("Too few bytes in data block".Localize());

      TargetVoltage = BitConverter.ToUInt32(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
