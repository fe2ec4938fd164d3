namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to set or get default motor positions.
  /// </summary>
  [CommandAttribute("MotorOssDefaultPositionCmd", "MotorOssDefaultPositionCmd", "RevolverMuxOss", "Get or set default motor positions.")]
  public class MotorOssDefaultPositionCmd : DeviceCmdBase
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
    /// Gets or sets the increments.
    /// </summary>
    /// <value>
    /// The increments.
    /// </value>
    [Property("Increments", "Increments", "Parameter", "Gets or sets the increments.")]
    public Int32 Increments { get; set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssDefaultPositionCmd"/> class.
    /// </summary>
    public MotorOssDefaultPositionCmd()
      : base()
    {
      // Position has no explicit default here, so it starts at 0, its field default.
      CmdNr = 0x00B0;
      CmdSubNr = 0x65;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up properties.
      Increments = 0;
      TimeoutMs = 2000;
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // A set sends the slot plus its Int32 increments; a get sends only the slot to query.
      if (IsSetCmd)
      {
        // Layout is one position byte then the increments in host byte order, five bytes in all.
        _deviceComProtocol.Data = new byte[1 + sizeof(Int32)];
        _deviceComProtocol.Data[0] = Position;
        Array.Copy(BitConverter.GetBytes(Increments), 0, _deviceComProtocol.Data, 1, sizeof(Int32));
      }
      else
      {
        _deviceComProtocol.Data = new byte[1];
        _deviceComProtocol.Data[0] = Position;
      }
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // The reply mirrors the set layout, so five bytes are required.
      if (dcp.Data.Length < 1 + sizeof(Int32))
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      Position = dcp.Data[0];
      Increments = BitConverter.ToInt32(dcp.Data, 1);

      _dataReceivingFinished.Set();
    }
  }
}
