/*
 * Reads a six-byte lamp chip identifier and exposes it as a ulong and as two hex strings. The
 * constructor sets the empty request payload once, and InsertOutgoingDataIntoProtocol leaves it
 * untouched.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  [Command("LampGetIdChipSerialNumberCmd", "LampGetIdChipSerialNumber", "LampControl", "Gets the Chip-ID from the lamp")]
  public class LampGetIdChipSerialNumberCmd : DeviceCmdBase
  {
    #region Construtor
    public LampGetIdChipSerialNumberCmd()
    {
      CmdNr = 0xB0;
      CmdSubNr = 0x3B;
      CmdClassGet = 0x18;

      IsSetCmd = false;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
      _deviceComProtocol.Data = new byte[0];
    }
    #endregion
    #region Public properties
    [Property("IdentifierString", "IdentifierString", "Parameter", @"The identifier of the Chip-ID", IsReadonly = true)]
    public ulong Identifier { get; private set; }
    public string IdentifierString
    {
      get
      {
          // "X8" pads to at least eight uppercase hex digits but never truncates, so a six-byte
          // identifier can print as up to twelve digits.
          return Identifier.ToString("X8");
      }
    }
    [Property("IdentifierFormatedString", "IdentifierString (string)", "Parameter", @"The identifier of the lamp Chip-ID as a string", IsReadonly = true)]
    public string IdentifierFormatedString => string.Format("0x{0:X8}", Identifier);
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      if (dcp.Data.Length < 6)                  // Identifier (6 byte)
        throw new ArgumentException("To few bytes in data block".Localize());

      // The six received bytes fill the low end of an eight-byte buffer whose top two bytes stay
      // zero, so ToUInt64 yields a value below 2^48. For example, 01 02 03 04 05 06 gives
      // 0x060504030201 on a little-endian machine. Bytes past the sixth are ignored.
      byte[] identifierBytes = new byte[8];
      for (int i = 0; i < 6; i++)              // Identification pattern - 6 bytes
      {
        identifierBytes[i] = dcp.Data[i];
      }

      Identifier = BitConverter.ToUInt64(identifierBytes, 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
