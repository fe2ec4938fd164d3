namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMuxOss
{
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to set the motor to relative increments.
  /// </summary>
  [Command("MotorOssIncrementsAsyncCmd", "MotorOssIncrementsAsyncCmd", "RevolverMuxOss", "Move increments relative to the zeropoint. Do not wait till target position is reached.")]
  public class MotorOssIncrementsAsyncCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets or sets the increments.
    /// </summary>
    /// <value>
    /// The increments.
    /// </value>
    [Property("Increments", "Increments", "Parameter", "Gets or sets the increments.")]
    public Int32 Increments { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssIncrementsAsyncCmd"/> class.
    /// </summary>
    public MotorOssIncrementsAsyncCmd()
      : base()
    {
      // The increments are sent in host byte order and the reply content is ignored.
      CmdNr = 0x00B0;
      CmdSubNr = 0x68;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up properties.
      Increments = 0;

      // Overwrite class default timeout
      TimeoutMs = 6000;
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // Always sends the four bytes, even when IsSetCmd is false.
      _deviceComProtocol.Data = BitConverter.GetBytes(Increments);
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Any reply ends the command, without waiting for the motor to reach the target.
      _dataReceivingFinished.Set();
    }
  }
}
