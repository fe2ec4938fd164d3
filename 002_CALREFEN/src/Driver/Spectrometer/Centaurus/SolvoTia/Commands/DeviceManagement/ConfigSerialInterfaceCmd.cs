/*
 * Sends a new baud rate and packet size to the device as a set-only command.
 * InsertOutgoingDataIntoProtocol packs both ints into eight bytes. WaitFinished returns true at
 * once, so the caller does not wait for a reply, and ExtractIncomingData reads nothing from it.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command("ConfigSerialInterfaceCmd", "Baud rate", "Device Management", "Set or get the baud rate of serial interface")]
    public class ConfigSerialInterfaceCmd : DeviceCmdBase
    {
        /// <summary>
        /// Set or get the baud rate of the serial interface
        /// </summary>
        [Property("Baudrate", "Baud rate", "Parameter", "Set or get the baud rate of the serial interface")]
        public int Baudrate { get; set; }

        /// <summary>
        /// Set or get the data packet size for the serial communication
        /// </summary>
        [Property("PacketSize", "Packet size", "Parameter", "Set or get the data packet size for the serial communication")]
        public int PacketSize { get; set; }

        public ConfigSerialInterfaceCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xa5;
            CmdClassSet = 0x1b;
            IsSetCmd = true;
            // The command is set-only: get behaviour is switched off and no CmdClassGet is
            // assigned.
            GetCmdBehaviourPossible = false;

            // These defaults are what goes out if the caller sends without changing either
            // property.
            Baudrate = 115200;
            PacketSize = 64;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        /// <summary>
        /// Returns true without waiting, whatever timeOutMs is, so the result does not show whether
        /// the device answered.
        /// </summary>
        public override bool WaitFinished(int timeOutMs)
        {
            // The response is not forseen.
            return true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Bytes 0-3 hold Baudrate and bytes 4-7 hold PacketSize, each in machine byte order.
            // On little-endian hardware, 115200 (0x0001C200) is sent as 00 C2 01 00 and 64 as 40
            // 00 00 00.
            _deviceComProtocol.Data = new byte[8];
            Array.Copy(BitConverter.GetBytes(Baudrate), 0, _deviceComProtocol.Data, 0, 4);
            Array.Copy(BitConverter.GetBytes(PacketSize), 0, _deviceComProtocol.Data, 4, 4);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            _dataReceivingFinished.Set();
        }
    }
}
