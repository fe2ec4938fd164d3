namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMuxOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;

  /// <summary>
  /// Command to set the motor to predefined position.
  /// </summary>
  [CommandAttribute("MotorOssPositionAsyncCmd", "MotorOssPositionAsyncCmd", "RevolverMuxOss", "Start motor movement to the given position. Do not wait till target position is reached.")]
  public class MotorOssPositionAsyncCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets or sets the position.
    /// </summary>
    /// <value>
    /// Position (0 - 9).
    /// </value>
    [Property("Position", "Position", "Parameter", "Gets or sets the predefined motor position (0 - 9).")]
    public byte Position { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssPositionAsyncCmd"/> class.
    /// </summary>
    public MotorOssPositionAsyncCmd()
      : base()
    {
      // Async variant; the reply comes before the motor reaches the target, so poll
      // MotorOssStatusCmd for completion.
      CmdNr = 0x00B0;
      CmdSubNr = 0x69;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up properties.
      Position = 0;

      // Overwrite class default timeout
      TimeoutMs = 6000;
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // On a get the payload is left as it was, which may still hold the bytes of an earlier set.
      if (IsSetCmd)
      {
        // SET
        _deviceComProtocol.Data = new byte[1];
        // The 0 to 9 range is not enforced here; other values go to the device unchanged.
        _deviceComProtocol.Data[0] = Position;
      }
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Any reply ends the command; the reply payload is not read.
      _dataReceivingFinished.Set();
    }
  }
}
