/*
 * Builds and decodes the payload of a command that gets or sets a CAN acceptance filter. Before
 * sending, InsertOutgoingDataIntoProtocol writes the payload into the shared _deviceComProtocol,
 * and IsSetCmd decides its layout. ExtractIncomingData parses the reply, writes Number and
 * CANIdentifier back, and only then signals _dataReceivingFinished.
 */
using System;
using System.Text;
using CALREFEN.Composables;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
  /// <summary>
  /// 0xB3, 0x0E IDL_CO_GetCANCtrlAcceptanceFilter = 0x3D1A 
  /// 0xB3, 0x0E IDL_CO_SetCANCtrlAcceptanceFilter = 0x3D19 
  /// </summary>
  [Command("JdfCANAcceptanceFilterCmd", "JdfCANAcceptanceFilterCmd", "JdFilterPlatine", "CAN acceptance filter")]
  public class JdfCANAcceptanceFilterCmd : DeviceCmdBase
  {
    #region Construtor
    public JdfCANAcceptanceFilterCmd()
    {
      CmdNr = 0xB3;             // 179
      CmdSubNr = 0x0E;          // 14
      CmdClassGet = 0x18;
      CmdClassSet = 0x19;

      IsSetCmd = true;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;
    }
    #endregion

    #region Public properties
    [Property("Number", "Number", "Parameter", @"Gets or sets the filter number.")]
    public UInt16 Number { get; set; }
    [Property("CANIdentifier", "CANIdentifier", "Parameter", @"Gets or sets the CAN identifier.")]
    public UInt32 CANIdentifier { get; set; }
    #endregion

    #region Overrides
    protected override void InsertOutgoingDataIntoProtocol()
    {
      if (IsSetCmd == true)
      {
        // The set layout is six bytes: Number in bytes 0–1 and CANIdentifier in bytes 2–5, each in
        // BitConverter's host byte order. For example, Number 3 and identifier 0x123 give 03 00 23
        // 01 00 00 on a little-endian machine. A get sends only the two Number bytes.
        _deviceComProtocol.Data = new byte[6];
        Array.Copy(BitConverter.GetBytes(Number), 0, _deviceComProtocol.Data, 0, 2);
        Array.Copy(BitConverter.GetBytes(CANIdentifier), 0, _deviceComProtocol.Data, 2, 4);
      }
      else
        _deviceComProtocol.Data = BitConverter.GetBytes(Number);
    }
    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // A reply shorter than six bytes throws before any property changes, so
      // _dataReceivingFinished is not set. Longer replies are accepted and the extra bytes are
      // ignored.
      if (dcp.Data.Length < 6)                // Number 2 byte, CAN ID 4 byte
        throw new ArgumentException("Too few bytes in data block".Localize());

      Number = BitConverter.ToUInt16(dcp.Data, 0);
      CANIdentifier = BitConverter.ToUInt32(dcp.Data, 2);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
