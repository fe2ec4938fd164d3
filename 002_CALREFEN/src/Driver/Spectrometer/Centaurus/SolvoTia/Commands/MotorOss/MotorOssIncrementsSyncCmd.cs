namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to move increments relative to the zeropoint.
  /// </summary>
  [CommandAttribute("MotorOssIncrementsSyncCmd", "MotorOssIncrementsSyncCmd", "RevolverMuxOss", "Move increments relative to the zeropoint and return current position after reaching it.")]
  public class MotorOssIncrementsSyncCmd : DeviceCmdBase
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
    /// Initializes a new instance of the <see cref="MotorOssIncrementsSyncCmd"/> class.
    /// </summary>
    public MotorOssIncrementsSyncCmd()
      : base()
    {
      // Sync variant with a longer timeout, since the reply is sent only once the position is
      // reached.
      CmdNr = 0x00B0;
      CmdSubNr = 0x62;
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
      if (IsSetCmd)
      {
        _deviceComProtocol.Data = BitConverter.GetBytes(Increments);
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
      if (dcp.Data.Length < sizeof(Int32))
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      // The reply reports the position reached, which overwrites the requested Increments.
      Increments = BitConverter.ToInt32(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
  }
}
