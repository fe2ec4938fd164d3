namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement
{
  using CALREFEN.Composables;

  /// <summary>
  /// Command to init the spectrometer hardware.
  /// </summary>
  [CommandAttribute("InitCmd", "InitCmd", "SpectrometerManagement", "Init spectrometer.")]
  public class InitCmd : DeviceCmdBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InitCmd"/> class.
    /// </summary>
    public InitCmd()
      : base()
    {
      // A set command with an empty payload; the device runs its initialisation and only the reply
      // matters.
      CmdNr = 0x00B0;
      CmdSubNr = 0x81;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
      // Longer than usual timeout because the reply arrives only after initialisation completes.
      TimeoutMs = 7000;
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
      // Any reply, whatever its content, ends the command; the outcome is judged from Status
      // elsewhere.
      MessageInPipe = false;

      _dataReceivingFinished.Set();
    }
  }
}
