namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMuxOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to move 0,5 degrees.
  /// </summary>
  [CommandAttribute(@"MotorOssDriveDegreeCmd", @"MotorOssDriveDegreeCmd", @"RevolverMuxOss", "Move motor 0,5 degrees by the given direction.")]
  public class MotorOssDriveDegreeCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets or sets the moving direction.
    /// </summary>
    /// <value>
    /// Direction: 0 - forward; 1 - backward.
    /// </value>
    [Property("Direction", "Direction", "Parameter", "Get or set moving direction: 0 - forward, 1 - backward.")]
    public byte Direction { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssDriveDegreeCmd"/> class.
    /// </summary>
    public MotorOssDriveDegreeCmd()
      : base()
    {
      // Get and set share this command; a get sends an empty payload and the reply always reports
      // the direction.
      CmdNr = 0x00B0;
      CmdSubNr = 0x67;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up properties.
      Direction = 0;

      // Overwrite class default timeout
      TimeoutMs = 6000;
    }

    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // A set sends one direction byte; values other than 0 and 1 are passed on unchecked.
      if (IsSetCmd)
      {
        _deviceComProtocol.Data = new byte[1];
        _deviceComProtocol.Data[0] = Direction;
      }
      else
      {
        _deviceComProtocol.Data = new byte[0];
      }
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // A reply needs at least the direction byte, which overwrites Direction.
      if (dcp.Data.Length < 1)
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      Direction = dcp.Data[0];

      _dataReceivingFinished.Set();
    }
  }
}
