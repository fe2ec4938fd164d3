/*
 * Reads a motor-unit temperature in °C as a get-only command. The request is empty, and the
 * reply's first four bytes are a single-precision float.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  [Command("MotorOssTempInternCmd", "MotorOssTempInternCmd", "RevolverMuxOss", "Get current temperature in °C.")]
  public class MotorOssTempInternCmd : DeviceCmdBase
  {
    #region Construtor
    public MotorOssTempInternCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x60;
      CmdClassGet = 0x18;

      IsSetCmd = false;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      TemperatureInC = 0.0f;
      // The payload is set once here, and InsertOutgoingDataIntoProtocol does not replace it.
      _deviceComProtocol.Data = new byte[0];
    }
    #endregion

    #region Public properties
    [Property("TemperatureInC", "TemperatureInC", "Parameter", @"Gets the temperature in °C.")]
    public float TemperatureInC { get; private set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 4)                // temperature in °C
        throw new ArgumentException("Too few bytes in data block".Localize());

      // The bytes are read in host order; for example, 00 00 20 42 decodes to 40.0 on a
      // little-endian machine.
      TemperatureInC = BitConverter.ToSingle(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
