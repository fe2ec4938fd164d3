/*
 * Encodes and decodes the external status LED command. A set sends the channel and the value, a
 * get sends only the channel, and the reply carries both. By default it targets device 1 with
 * channel 0 and value 0.
 */
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_SetExtStatusLed   = 0x237B
  /// parameter: 0 - OUT1 Display Light
  /// parameter: 1 - OUT2 Dark Light
  /// parameter: 2 - OUT3  
  /// IDL_CO_GetExtStatusLed  = 0x237A
  /// </summary>
  [Command("ExtStatusLedCmd", "ExtStatusLedCmd", "LampControl", "set external status led state.")]
  public class ExtStatusLedCmd : DeviceCmdBase
  {
    #region Construtor
    public ExtStatusLedCmd()
    {
      CmdNr = 0xB0;             // 176
      CmdSubNr = 0x39;          // 57
      CmdClassGet = 0x18;       // 24
      CmdClassSet = 0x19;       // 25

      IsSetCmd = true;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      Channel = 0;
      Value = 0;
    }
    #endregion

    #region Public properties
    [Property("Channel", "Channel", "Parameter", @"Gets or sets the output channel (0 - 2).")]
    public byte Channel { get; set; }
    [Property("Value", "Value", "Parameter", @"Gets or sets the value (1 -> Setzen, 0 -> Rücksetzen)")]
    public byte Value { get; set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      if (IsSetCmd == true)
      {
        // The set payload is [Channel, Value]. The get branch below sends [Channel] alone, which
        // selects the output whose state is read.
        _deviceComProtocol.Data = new byte[2];
        _deviceComProtocol.Data[0] = Channel;
        _deviceComProtocol.Data[1] = Value;
      }
      else
      {
        _deviceComProtocol.Data = new byte[1] { Channel };
      }
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Get and set replies both need at least two bytes. Channel is also overwritten from the
      // reply, so after a call it holds the channel the device answered for.
      if (dcp.Data.Length < 2)
        throw new System.ArgumentException("Too few bytes in data block".Localize());

      Channel = dcp.Data[0];
      Value = dcp.Data[1];

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
