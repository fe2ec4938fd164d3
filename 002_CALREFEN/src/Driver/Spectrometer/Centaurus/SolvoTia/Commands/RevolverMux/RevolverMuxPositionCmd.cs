namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMux
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;
  using System.Net;

  /// <summary>
  /// Command to sets and gets position.
  /// </summary>
  [CommandAttribute("RevolverMuxPositionCmd", "RevolverMuxPositionCmd", "RevolverMux", "Gets or sets the average position.")]
  public class RevolverMuxPositionCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets and sets the position.
    /// </summary>
    /// <value>
    /// The position to set.
    /// </value>
    [Property("Position","Position","Parameter", "Gets or sets the average.")]
    public UInt16 Position { get; set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="RevolverMuxPositionCmd"/> class.
    /// </summary>
    public RevolverMuxPositionCmd()
      : base()
    {
      // Get and set share this command; IsSetCmd picks the class byte and the payload layout
      // below.
      CmdNr = 0x0051;
      CmdSubNr = 0x2;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = false;
      IsAddStatusToData = false;
      TimeoutMs = 2000;

      // Defaults to 1, so a set sent without assigning Position moves to position 1.
      Position = 1;
    }

    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      if (IsSetCmd)
      {
        _deviceComProtocol.Data = new byte[3];
        _deviceComProtocol.Data[0] = this.DeviceId;
        // Position goes out big-endian after the id byte: e.g. 0x0102 is sent as 0x01 at offset 1
        // and 0x02 at offset 2, assuming a little-endian host.
        Array.Copy(BitConverter.GetBytes(Position), 0, _deviceComProtocol.Data, 2, 1);
        Array.Copy(BitConverter.GetBytes(Position), 1, _deviceComProtocol.Data, 1, 1);
      }
      else
      {
        // A get sends only the device id.
        _deviceComProtocol.Data = new byte[1];
        _deviceComProtocol.Data[0] = this.DeviceId;
      }
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 3)
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      // The position is read big-endian from bytes 1 and 2; byte 0 is skipped.
      Int16 tmp = BitConverter.ToInt16(dcp.Data, 1);
      tmp = IPAddress.HostToNetworkOrder(tmp);

      // Convert.ToUInt16 throws OverflowException for values of 0x8000 and above, because tmp is
      // signed.
      Position = Convert.ToUInt16(tmp);

      _dataReceivingFinished.Set();
    }
  }
}
