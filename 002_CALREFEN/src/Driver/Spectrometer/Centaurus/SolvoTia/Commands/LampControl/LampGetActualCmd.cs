/*
 * Queries the lamp's present voltage in mV and current in mA as a read-only command. CmdClassSet
 * is 0, IsSetCmd is false, SetCmdBehaviourPossible is off, and the outgoing payload is always
 * empty.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// command: IDL_CO_GetLampVICurrentVoltage   = 0x2330
  /// </summary>
  [Command("LampGetActualCmd", "LampGetActualCmd", "LampControl", "Get current value of lamp voltage and current.")]
  public class LampGetActualCmd : ManualIdentifyCmd
  {
    #region Construtor
    public LampGetActualCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x30;
      CmdClassGet = 0x18;
      CmdClassSet = 0x00;

      IsSetCmd = false;
      SetCmdBehaviourPossible = false;            // a get command with "set" behaviour (after return it will be in Executed state) 
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      Voltage = 0;
      Current = 0;
    }
    #endregion

    #region Public properties
    /// <summary>
    /// The setter is protected, so only ExtractIncomingData here or a subclass writes this value.
    /// </summary>
    [Property("Voltage", "Voltage", "Parameter", @"Gets the current voltage in mV.", IsReadonly = true)]
    public uint Voltage { get; protected set; }
    [Property("Current", "Current", "Parameter", @"Gets the Current in mA.", IsReadonly = true)]
    public uint Current { get; protected set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      _deviceComProtocol.Data = new byte[0];
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // The reply needs eight bytes: bytes 0–3 are the voltage and bytes 4–7 the current, each an
      // unsigned 32-bit host-order value. For example, 10 27 00 00 F4 01 00 00 gives 10000 mV and
      // 500 mA.
      if (dcp.Data.Length < 8)                // Voltage, current
        throw new ArgumentException("Too few bytes in data block".Localize());

      Voltage = BitConverter.ToUInt32(dcp.Data, 0);
      Current = BitConverter.ToUInt32(dcp.Data, 4);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
