/*
 * Reads the lamp temperature as a get-only command. The request is empty, and the reply's first
 * four bytes are an IEEE 754 single-precision value in °C.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_GetTemperature = 0x2337
  /// </summary>
  [Command("LampGetTemperatureCmd", "LampGetTemperatureCmd", "LampControl", "Get lamp temperature.")]
  public class LampGetTemperatureCmd : DeviceCmdBase
  {
    #region Construtor
    public LampGetTemperatureCmd()
    {
      CmdNr = 0xB0;               // 176
      CmdSubNr = 0x37;            // 55
      CmdClassGet = 0x18;         // 24

      IsSetCmd = false;
      SetCmdBehaviourPossible = false;            // a get command with "set" behaviour (after return it will be in Executed state) 
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      TemperatureInC = 0.0f;
      // Array.Empty returns a shared zero-length array. InsertOutgoingDataIntoProtocol does not
      // replace it, so this stays the outgoing payload.
      _deviceComProtocol.Data = Array.Empty<byte>();
    }
    #endregion

    #region Public properties
    [Property("TemperatureInC", "TemperatureInC", "Parameter", @"Gets the temperature in °C.", IsReadonly = true)]
    public float TemperatureInC { get; private set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 4)                // Temperature in °C
        throw new ArgumentException("Too few bytes in data block".Localize());

      // The four bytes are read in host order; for example, 00 00 C8 41 decodes to 25.0 on a
      // little-endian machine. A shorter reply throws above without signalling.
      TemperatureInC = BitConverter.ToSingle(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
