namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to get spectrometer state.
  /// </summary>
  [CommandAttribute("SystemStateCmd", "SystemStateCmd", "SpectrometerManagement", "Get system state.")]
  public class SystemStateCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets the system state.
    /// </summary>
    [Property("SystemState", "SystemState", "Parameter", "Gets the system state.", IsReadonly = true)]
    public Int16 SystemState { get; private set; }

    /// <summary>
    /// Gets the spectrometer state.
    /// </summary>
    [Property("ResultState", "ResultState", "Parameter", "Gets the result state.", IsReadonly = true)]
    public Int16 ResultState { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemStateCmd"/> class.
    /// </summary>
    public SystemStateCmd()
      : base()
    {
      CmdNr = 0x00B0;
      CmdSubNr = 0x80;
      CmdClassGet = 0x18;
      IsSetCmd = false;

      SetCmdBehaviourPossible = false;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
      _deviceComProtocol.Data = new byte[0];
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // empty
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Two Int16 fields are required, so any reply under four bytes is rejected.
      if (dcp.Data.Length < 2 * sizeof(Int16))
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      // Both fields are read in host byte order from offsets 0 and 2.
      SystemState = BitConverter.ToInt16(dcp.Data, 0);
      ResultState = BitConverter.ToInt16(dcp.Data, 2);

      _dataReceivingFinished.Set();
    }
  }
}
