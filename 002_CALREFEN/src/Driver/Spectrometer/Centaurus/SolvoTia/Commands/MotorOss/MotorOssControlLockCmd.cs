namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System;

  /// <summary>
  /// Command to lock controllers motor controler.
  /// </summary>
  [CommandAttribute("MotorOssControlLockCmd", "MotorOssControlLockCmd", "RevolverMuxOss", "Activate or deactivate motor control.")]
  public class MotorOssControlLockCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets or sets the lock state.
    /// </summary>
    [Property("Automatic", "Automatic", "Parameter", "Gets or sets the lock state. LockState = 0 (Regelung deaktiviert, manuelles Drehen möglich), LockState = 1 (Regelung aktiviert, manuelles Drehen nicht erlaubt)")]
    public byte Automatic { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssControlLockCmd"/> class.
    /// </summary>
    public MotorOssControlLockCmd()
      : base()
    {
      // Defaults to set with Automatic = 1, so a command sent unchanged turns motor control on.
      CmdNr = 0x00B0;
      CmdSubNr = 0x64;
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      // set up properties
      Automatic = 1;
    }

    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // A get sends no payload; the reply always refreshes Automatic.
      if (IsSetCmd)
      {
        _deviceComProtocol.Data = new byte[1];
        _deviceComProtocol.Data[0] = Automatic;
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
      // The first reply byte is the lock state; any further bytes are ignored.
      if (dcp.Data.Length < sizeof(byte))
      {
        throw new ArgumentException("Too few bytes in data block".Localize());
      }

      Automatic = dcp.Data[0];
      _dataReceivingFinished.Set();
    }
  }
}
