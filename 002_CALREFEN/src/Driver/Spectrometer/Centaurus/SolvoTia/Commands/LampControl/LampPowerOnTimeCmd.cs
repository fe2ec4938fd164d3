/*
 * Reads or writes the lamp power-on time in whole hours as one 32-bit unsigned value. A set sends
 * the value and a get sends an empty payload; both replies overwrite PowerOnTimeInHour.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl
{
  /// <summary>
  /// IDL_CO_SetMainOnTimeInH  = 0x2338
  /// </summary>
  [Command("LampPowerOnTimeCmd", "LampPowerOnTimeCmd", "LampControl", "Power on lamp.")]
  public class LampPowerOnTimeCmd : ManualIdentifyCmd
  {
    #region Constructors

    public LampPowerOnTimeCmd()
    {
      CmdNr = 0xB0;             // 176
      CmdSubNr = 0x38;          // 56
      CmdClassGet = 0x18;       // 24
      CmdClassSet = 0x19;       // 25

      IsSetCmd = true;
      DeviceId = 1;
      IsAddDeviceIDToData = true;
      IsAddStatusToData = true;

      PowerOnTimeInHour = 0;
    }

    #endregion

    #region Public properties

    [Property("PowerOnTimeInHour", "PowerOnTimeInHour", "Parameter", @"Gets or sets the life time in hours.")]
    public uint PowerOnTimeInHour { get; set; }

    #endregion

    #region Overrides

    protected override void InsertOutgoingDataIntoProtocol()
    {
      // The value is sent as four host-order bytes; for example, 1500 hours become DC 05 00 00 on
      // a little-endian machine.
      _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(PowerOnTimeInHour) : new byte[0];
    }

    protected override void ExtractIncomingData(DeviceComProtocol dcp)
    {
      // A reply with fewer than four bytes throws before the property changes, so the previous
      // value stays and _dataReceivingFinished is not set.
      if (dcp.Data.Length < 4)                // life time
        throw new ArgumentException("Too few bytes in data block".Localize());

      PowerOnTimeInHour = BitConverter.ToUInt32(dcp.Data, 0);

      _dataReceivingFinished.Set();
    }
    #endregion
  }
}
