namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMux
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;
  using System.Net;

  /// <summary>
  /// Command to get state.
  /// </summary>
  [CommandAttribute("RevolverMuxStatusCmd", "RevolverMuxStatusCmd", "RevolverMux", "Gets or sets the state of revolver mux.")]
  public class RevolverMuxStatusCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets the state.
    /// </summary>
    [Property("MuxStatus", "MuxStatus", "Parameter", @"Gets the status of the command. Unterstes Byte ignorieren:
            0x0100  -> Power On
            0x0200  -> Initialized
            0x0400  -> Running
            0x0800  -> in position
            0x1000  -> Init-Delay läuft
            0x2000  -> Position wurde korrigiert
            D.h. nach dem Init auf 0x0b00 testen, wobei das unterste Byte zu ignorieren ist.", IsReadonly = true)]
    public UInt16 MuxStatus { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RevolverMuxStatusCmd"/> class.
    /// </summary>
    public RevolverMuxStatusCmd()
      : base()
    {
      CmdNr = 0x0051;
      CmdSubNr = 0x1;
      CmdClassGet = 0x18;
      IsSetCmd = false;
      IsAddDeviceIDToData = false;
      IsAddStatusToData = false;
      // One-byte payload allocated once; only the device id byte is refreshed per send.
      _deviceComProtocol.Data = new byte[1];
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      _deviceComProtocol.Data[0] = this.DeviceId;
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

      // Bytes 1 and 2 are read big-endian, and masking with 0xFFFF turns the sign-extended Int16
      // back into 0 to 65535, so Convert cannot overflow.
      int tmp = IPAddress.HostToNetworkOrder(BitConverter.ToInt16(dcp.Data, 1)) & 0xFFFF;

      MuxStatus = Convert.ToUInt16(tmp);

      _dataReceivingFinished.Set();
    }
  }
}
