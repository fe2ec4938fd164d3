/*
 * Sets or reads one digital output of the lamp. A set sends the channel and the value, a get sends
 * only the channel, and the reply carries both. The payload layout matches the external status LED
 * command, but this class derives from ManualIdentifyCmd and uses its own sub-command number.
 */
using CALREFEN.Composables;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_SetExtControlOut = 0x2335
  /// parameter: 0 - Lamp 1 actuation = 1 -> DIG_IN_1 = 0
  ///            1 - Lamp 2 actuation
  ///            2 - fault = 1 -> DIG_IN_1 = 1
  ///            3 - reserved
  ///            LED: nothing if 1
  ///            Lamp light if 0
  /// </summary>
  [Command("LampSetOutCmd", "LampSetOutCmd", "LampControl", "Get or set current digitial out of the lamp.")]
  public class LampSetOutCmd : ManualIdentifyCmd
  {
    #region Construtor
    public LampSetOutCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x35;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;

      IsSetCmd = true;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      Channel = 0;
      Value = 0;
    }
    #endregion

    #region Public properties
    /// <summary>
    /// The 0–3 range in the description is not checked; any byte is sent as given.
    /// </summary>
    [Property("Channel", "Channel", "Parameter", @"Gets or sets the digital input channel (0 - 3).")]
    public byte Channel { get; set; }
    [Property("Value", "Value", "Parameter", @"Gets or sets the value (1 -> Setzen, 0 -> Rücksetzen)")]
    public byte Value { get; set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      if (IsSetCmd == true)
      {
        // The set payload is [Channel, Value]; for example, channel 2 with value 1 gives 02 01.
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
      // Both fields are taken from the reply, so Channel can change to the channel the device
      // answered for.
      if (dcp.Data.Length < 2)
        throw new System.ArgumentException("Too few bytes in data block".Localize());

      Channel = dcp.Data[0];
      Value = dcp.Data[1];

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
