namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMuxOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to get status.
  /// </summary>
  [CommandAttribute("MotorOssStatusCmd", "MotorOssStatusCmd", "RevolverMuxOss", "Get current motor status (moving or position reached).")]
  public class MotorOssStatusCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets the status.
    /// </summary>
    [Property("MotorStatus", "MotorStatus", "Parameter", "Gets the status. Motor position reached or not (1 -> position reached, 0 -> in movement).", IsReadonly = true)]
    public UInt16 MotorStatus { get; private set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssStatusCmd"/> class.
    /// </summary>
    public MotorOssStatusCmd()
      : base()
    {
      // Read-only: SetCmdBehaviourPossible is false and the request has no payload.
      CmdNr = 0x00B0;
      CmdSubNr = 0x6A;
      CmdClassGet = 0x18;
      IsSetCmd = false;
      SetCmdBehaviourPossible = false;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // set up properties
      MotorStatus = 0;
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
      // A two-byte reply is required; the status is read in host byte order.
      if (dcp.Data.Length < sizeof(UInt16))
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      MotorStatus = BitConverter.ToUInt16(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
  }
}
