/*
 * Queries the chip ID identifier as a string. The request payload is empty apart from the device
 * ID added through IsAddDeviceIDToData. The reply is decoded as ASCII with its final byte dropped.
 * InsertOutgoingDataIntoProtocol clears IdentifierString before each send, so an empty reply
 * leaves it empty.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(GetIdChipSerialNumberCmd), "GetIdChipSerialNumber", "Device Management", "Gets the Chip-ID from the device")]
    public class GetIdChipSerialNumberCmd : DeviceCmdBase
    {
        #region Properties

        [Property("IdentifierString", "IdentifierString", "Parameter", "The identifier of the Chip-ID as a string", IsReadonly = true)]
        public string IdentifierString { get; private set; }

        #endregion

        #region Constructors

        public GetIdChipSerialNumberCmd()
        {
            CmdNr = 0xb0;           // 176
            CmdSubNr = 0xd8;        // 216
            CmdClassGet = 0x18;     // 24
            // Only CmdClassGet is assigned. Unlike the BIOS and application queries,
            // SetCmdBehaviourPossible is not changed here.
            IsSetCmd = false;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            _deviceComProtocol.Data = new byte[0];
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The device id will set by the class member 'IsAddDeviceIDToData'
            // From the specification, no additional data is needed
            IdentifierString = string.Empty;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length != 0)
            {
                // Length - 1 removes exactly one last byte, so other NULs remain. Example: a
                // 9-byte reply yields 8 characters.
                IdentifierString = System.Text.Encoding.ASCII.GetString(dcp.Data, 0, dcp.Data.Length - 1);
            }

            // The handle is set even when the reply is empty.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
