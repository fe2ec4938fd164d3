namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to get motor current.
  /// </summary>
  [CommandAttribute("MotorOssCurrentCmd", "MotorOssCurrentCmd", "RevolverMuxOss", "Get current current of the motor.")]
  public class MotorOssCurrentCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets the Current.
    /// </summary>
    /// <value>
    /// The Current.
    /// </value>
    [Property("Current", "Current", "Parameter", "Gets the current current in V.", IsReadonly = true)]
    public UInt32 Current { get; private set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssCurrentCmd"/> class.
    /// </summary>
    public MotorOssCurrentCmd()
      : base()
    {
      // Read-only: the request payload stays empty and the reply carries one UInt32.
      CmdNr = 0x00B0;
      CmdSubNr = 0x66;
      CmdClassGet = 0x18;
      IsSetCmd = false;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // Set up properties.
      Current = 0;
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
      // Four bytes are needed for the UInt32, read in host byte order.
      if (dcp.Data.Length < 4)
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      Current = BitConverter.ToUInt32(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
  }
}
