/*
 * Reads the lamp status word and splits it into four state enums: lifetime, electric current,
 * output voltage and temperature. The request payload is empty, and before any reply every state
 * reads as its OK value. PreExecution does nothing. PostExecution only yields the thread after a
 * failed attempt while retries remain.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_GetLampStatusInformation = 0x233D
  /// </summary>
  [Command("LampGetStatusCmd", "LampGetStatusCmd", "LampControl", "Get lamp status.")]
  public class LampGetStatusCmd : DeviceCmdBase
  {
    #region Construtor
    public LampGetStatusCmd()
    {
      CmdNr = 0xB0;                       // 176
      CmdSubNr = 0x3D;                    // 61
      CmdClassGet = 0x18;                 // 24

      IsSetCmd = false;
      SetCmdBehaviourPossible = false;

      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Callers see these OK values whenever no reply has been decoded yet or decoding threw.
      ElectricCurrentState = LampElectricCurrentState.LampCurrentIsOK;
      LifetimeState = LampLifetimeState.LampLifeTimeIsOK ;
      OutputVoltageState = LampOutputVoltageState.LampOutputVoltageIsOK;
      TemperatureState = LampTemperatureState.LampTemperatureIsOK;

      _deviceComProtocol.Data = new byte[0];
    }
    #endregion

    #region Public properties
    [Property("ElectricCurrentState", "ElectricCurrentState", "Parameter", @"Gets the electric state. " + 
      "LampCurrentIsOK = 0, LampCurrentIsToLow = 1, LampCurrentIsToHigh = 2, LampCurrentLampNotActivated = 3", IsReadonly = true)]
    public LampElectricCurrentState ElectricCurrentState { get; private set; }
    [Property("LifetimeState", "LifetimeState", "Parameter", @"Gets the lifetime state. " + 
      "LampLifeTimeIsOK = 0, LampHasToChange = 1, LampLifeTimeIsExpired = 2", IsReadonly = true)]
    public LampLifetimeState LifetimeState { get; private set; }
    [Property("OutputVoltageState", "OutputVoltageState", "Parameter", @"Gets the output voltage state. " +
      "LampOutputVoltageIsOK = 0, LampOutputVoltageIsToLow = 1, LampOutputVoltageIsToHigh = 2, LampOutputVoltageLampNotActivated = 3", IsReadonly = true)]
    public LampOutputVoltageState OutputVoltageState { get; private set; }
    [Property("TemperatureState", "TemperatureState", "Parameter", @"Gets the temperature state. " +
      "LampTemperatureIsOK = 0, LampTemperatureIsHigh = 1, LampTemperatureIsToHigh = 2", IsReadonly = true)]
    public LampTemperatureState TemperatureState { get; private set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 4)               
        throw new ArgumentException("Too few bytes in data block".Localize());

      // Nibbles are taken from the low end: bits 0–3 give lifetime, 4–7 current and 8–11 output
      // voltage. The final shift by 8 skips bits 12–15, so bits 16–19 give temperature. For
      // example, 0x00020021 gives lifetime 1, current 2, voltage 0 and temperature 2.
      int status = BitConverter.ToInt32(dcp.Data, 0);
      // These casts do not check the enum members, so a nibble that matches no defined member
      // becomes an unnamed enum value.
      LifetimeState = (LampLifetimeState)(status & 0xF);
      status = status >> 4;
      ElectricCurrentState = (LampElectricCurrentState)(status & 0xF);
      status = status >> 4;
      OutputVoltageState = (LampOutputVoltageState)(status & 0xF);
      status = status >> 8;
      TemperatureState = (LampTemperatureState)(status & 0xF);

      _dataReceivingFinished.Set();
    }

    /// <summary>
    /// This override is empty, so nothing runs before execution for this command.
    /// </summary>
    public override void PreExecution()
    {
    }

    public override void PostExecution(ref bool isOk, uint retryCount)
    {
      // It returns at once on success, or once retryCount exceeds MaxRetryCount. Otherwise
      // Thread.Sleep(0) gives up the rest of the current time slice.
      if (isOk == true)
        return;

      if (retryCount > MaxRetryCount)
        return;

      System.Threading.Thread.Sleep(0);
    }
    #endregion
  }
}
