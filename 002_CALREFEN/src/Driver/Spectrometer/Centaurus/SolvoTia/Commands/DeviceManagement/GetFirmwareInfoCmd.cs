using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    /// <summary>
    /// Get-only command using class 0x19 for the get, with no payload apart from the device ID.
    /// </summary>
    [Command(nameof(GetFirmwareInfoCmd), "GetFirmwareInfo", "Device Management", "Gets the firmware info from the device")]
    public class GetFirmwareInfoCmd : DeviceCmdBase
    {
        #region Properties

        [Property("Info", "Info", "Parameter", "The firmware info", IsReadonly = true)]
        public string Info { get; private set; }

        #endregion

        #region Constructors

        public GetFirmwareInfoCmd()
        {
            CmdNr = 0xb0;           // 176
            CmdSubNr = 0x8c;        // 140
            CmdClassGet = 0x19;     // 25
            SetCmdBehaviourPossible = false;
            IsSetCmd = false;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            _deviceComProtocol.Data = new byte[0];
            DeviceId = 1;           // not defined by firmware might lead to errors, use value 1
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The device id will set by the class member 'IsAddDeviceIDToData'
            // From the specification, no additional data is needed
            Info = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // The last byte is dropped first, and the string is then cut at the first embedded
                // NUL below.
                Info = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length - 1);
            }

            // Firmware v1.0.17
            // Data is delivered with multiple zero characters (its a fix size array)
            int stringStart = Info.IndexOf((char)0x00);
            // If there is no NUL the whole string is kept.
            if (stringStart >= 0)
            {
                Info = Info.Substring(0, stringStart);
            }
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
