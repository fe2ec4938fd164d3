/*
 * Turns the lamp inactivity timeout on or off, or reads whether it is on, using a one-byte flag.
 * By default it is a set that enables the timeout on device 1.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// Enables or disables the inactivity timeout of the lamp.
  /// </summary>
  [Command("LampInactivityEnableCmd", "LampInactivityEnableCmd", "LampControl", "Enables or disables the inactivity timeout of the lamp.")]
  public class LampInactivityEnableCmd : DeviceCmdBase
  {
    #region Constructors

    public LampInactivityEnableCmd()
    {
      CmdNr = 0xB0;             // 176
      CmdSubNr = 0x4B;          // 75
      CmdClassGet = 0x18;       // 24
      CmdClassSet = 0x19;       // 25

      IsSetCmd = true;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      InactivityEnabled = true;
    }

    #endregion

    #region Public properties

    [Property("InactivityEnabled", "InactivityEnabled", "Parameter")]
    public bool InactivityEnabled { get; set; }

    #endregion

    #region Overrides

    protected override void InsertOutgoingDataIntoProtocol()
    {
      // A set sends 1 for true and 0 for false; a get sends an empty payload.
      _deviceComProtocol.Data = IsSetCmd ? new byte[] { (byte)(InactivityEnabled ? 1 : 0) } : new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 1)
        throw new ArgumentException("Too few bytes in data block".Localize());

      // Any nonzero first byte reads as enabled, so 0x02 or 0xFF also give true. Extra bytes are
      // ignored.
      InactivityEnabled = (dcp.Data[0] != 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
