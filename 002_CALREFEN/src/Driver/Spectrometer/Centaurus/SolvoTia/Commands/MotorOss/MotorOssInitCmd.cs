namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss
{
  using CALREFEN.Babel;
  using CALREFEN.Composables;
  using System.Threading;

  /// <summary>
  /// Command to perform a reset in the motor controller.
  /// </summary>
  [CommandAttribute("MotorOssInitCmd", "MotorOssInitCmd", "RevolverMuxOss", "Initialize motor controller.")]
  public class MotorOssInitCmd : DeviceCmdBase
  {
    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    /// <value>
    /// The mode: Mode = 0, Motorcontroller initialisiert ohne Nullpunktsuche;  Mode = 1, Motor initialisiert mit Nullpunktsuche.
    /// </value>
    [Property("Mode", "Mode", "Parameter", "Gets or sets the init mode: Mode = 0, Motorcontroller initialisiert ohne Nullpunktsuche;  Mode = 1, Motor initialisiert mit Nullpunktsuche.")]
    public byte Mode { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MotorOssInitCmd"/> class.
    /// </summary>
    public MotorOssInitCmd()
      : base()
    {
      CmdNr = 0x00B0;
      CmdSubNr = 0x63;
      CmdClassSet = 0x19;
      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
      // The longest timeout in this set, because Mode 1 includes a zero-point search before the
      // reply.
      TimeoutMs = 10000;

      // Set up properties.
      Mode = 1;
    }


    /// <summary>
    /// Can be overridden by command execution to add all relevant data.
    /// </summary>
    protected override void InsertOutgoingDataIntoProtocol()
    {
      // One mode byte; the default Mode = 1 asks for the zero-point search.
      _deviceComProtocol.Data = new byte[1];
      _deviceComProtocol.Data[0] = Mode;
    }

    /// <summary>
    /// Interpretes the incoming data.
    /// </summary>
    /// <param name="dcp">The device communication protocol object.</param>
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      MessageInPipe = false;

      _dataReceivingFinished.Set();
    }

    /// <summary>
    /// Can be overridden by command implementations
    /// </summary>
    public override void PostExecution(ref bool isOk, uint retryCount)
    {
      if (isOk)
      {
        // The low byte of Status is an error code; codes 0x01 and 0x7F skip the high-nibble check
        // and stay successful.
        int statusError = Status & 0xFF;

        if ((statusError != 0x01) && (statusError != 0x7F))
        {
          // For any other low byte, success requires the top nibble of Status (mask 0xF000) to be
          // clear.
          isOk = ((Status & 0xF000) == 0);
        }

        if (isOk) return;
      }

      // Once the retry count exceeds MaxRetryCount, control returns without yielding.
      if (retryCount > MaxRetryCount) return;

      // Sleep(0) only gives up the rest of the time slice before the next attempt; it adds no
      // fixed delay.
      Thread.Sleep(0);
    }
  }
}
