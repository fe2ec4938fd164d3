namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.RevolverMux
{
  using CALREFEN.Composables;

  /// <summary>
  /// Command to init revolver mux.
  /// </summary>
  [CommandAttribute("RevolverMuxInitCmd", "RevolverMuxInitCmd", "RevolverMux", "Initialize revolver mux.")]
  public class RevolverMuxInitCmd : DeviceCmdBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RevolverMuxInitCmd"/> class.
    /// </summary>
    public RevolverMuxInitCmd()
      : base()
    {
      // The mux commands under 0x0051 carry the device id in the payload instead of having it
      // added by the framing.
      CmdNr = 0x0051;
      CmdSubNr = 0x0;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      // Both flags are off; the payload is just the device id byte set in
      // InsertOutgoingDataIntoProtocol.
      IsAddDeviceIDToData = false;
      IsAddStatusToData = false;
      TimeoutMs = 2000;
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      _deviceComProtocol.Data = new byte[1];
      // The payload is rebuilt on every send, so a changed DeviceId is picked up.
      _deviceComProtocol.Data[0] = this.DeviceId;
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // Any answer finishes the command.
      _dataReceivingFinished.Set();
    }
  }
}
