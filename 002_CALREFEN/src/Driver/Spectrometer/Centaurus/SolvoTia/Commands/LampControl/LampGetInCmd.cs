using CALREFEN.Composables;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_GetExtControlIn = 0x2336
  /// parameter: 0 - Power Main Lamp
  /// parameter: 1 - Sample Light Lamp 
  /// parameter: 2 - Reference Light Lamp 
  /// parameter: 3 - ON/Off-key 
  /// The input of pin 4 of LEMO connector is read out.
  /// Signal at input = 1 -> DIG_IN_1 == 1
  /// Signal at input = 0 -> DIG_IN_1 == 0
  /// </summary>
  [Command("LampGetInCmd", "LampGetInCmd", "LampControl", "Get current digitial ins of the lamp.")]
  public class LampGetInCmd : ManualIdentifyCmd
  {
    #region Construtor
    /// <summary>
    /// Reads one digital input, channels 0 to 3, chosen by Channel before sending.
    /// </summary>
    public LampGetInCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x36;
      CmdClassGet = 0x18;
      CmdClassSet = 0x00;

      IsSetCmd = false;
      SetCmdBehaviourPossible = false;            // a get command with "set" behaviour (after return it will be in Executed state) 
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      Channel = 0;
      Value = 0;
    }
    #endregion

    #region Public properties
    [Property("Channel", "Channel", "Parameter", @"Gets or sets the digital input channel (0 - 3).")]
    public byte Channel { get; set; }
    [Property("Value", "Value", "Parameter", @"Gets the value (1 -> Setzen, 0 -> Rücksetzen)", IsReadonly = true)]
    public byte Value { get; protected set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // Always a get: the request carries only the channel number.
      _deviceComProtocol.Data = new byte[1] { Channel };
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Reply is the echoed channel followed by the input value; fewer than two bytes throws.
      if (dcp.Data.Length < 2)
        throw new System.ArgumentException("Too few bytes in data block".Localize());

      // Channel takes the echoed value, so the property holds what the device answered for.
      Channel = dcp.Data[0];
      Value = dcp.Data[1];      

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
