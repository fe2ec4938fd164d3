// Stand-in for the native FNL gateway class (an Ethernet Profibus master) that FNLDeviceInterface and
// NagyController drive through a pointer. No gateway is reached: the object holds the bus
// configuration and the send and receive process images in unmanaged memory. Its bus
// configuration is empty, so every slave reports state 5 (not configured) with no data bytes, and
// an I/O cycle succeeds once InitFnlDevice has been given an address.
using System;
using System.Runtime.InteropServices;

namespace CalraLin.Driver.Profibus.FNL
{
    public unsafe struct FNLBase
    {
        private const int SlaveCount = 128;
        private const int ImageSize = 512;
        private const byte SlaveStateNotConfigured = 5;

        /// <summary>
        /// Start of each slave's output bytes in the send image.
        /// </summary>
        public fixed int data_out_offset[SlaveCount];

        private fixed int _dataInOffset[SlaveCount];
        private fixed byte _noOfBytesSend[SlaveCount];
        private fixed byte _noOfBytesRecv[SlaveCount];
        private fixed byte _slaveState[SlaveCount];
        private fixed byte _sendData[ImageSize];
        private fixed byte _recvData[ImageSize];
        private bool _connected;

        public static FNLBase* Create()
        {
            FNLBase* fnl = (FNLBase*)NativeMemory.AllocZeroed((nuint)sizeof(FNLBase));
            for (int i = 0; i < SlaveCount; i++)
            {
                fnl->_slaveState[i] = SlaveStateNotConfigured;
            }

            return fnl;
        }

        public static void Destroy(FNLBase* fnl)
        {
            NativeMemory.Free(fnl);
        }

        public static void InitFnlDevice(FNLBase* fnl, string ipAddress)
        {
            fnl->_connected = true;
        }

        public byte getSlaveState(int slaveId) => _slaveState[Slave(slaveId)];

        public byte getNoOfBytesSend(int slaveId) => _noOfBytesSend[Slave(slaveId)];

        public byte getNoOfBytesRecv(int slaveId) => _noOfBytesRecv[Slave(slaveId)];

        public int getDataOffset(int slaveId) => _dataInOffset[Slave(slaveId)];

        public byte getRecvData(int index) => _recvData[Image(index)];

        public void setSendData(int index, byte value) => _sendData[Image(index)] = value;

        /// <summary>
        /// One bus cycle: 0 on success, 1 when no gateway address was given.
        /// </summary>
        public uint externalIO() => _connected ? 0u : 1u;

        private static int Slave(int slaveId) => (uint)slaveId < SlaveCount ? slaveId : throw new ArgumentOutOfRangeException(nameof(slaveId));

        private static int Image(int index) => (uint)index < ImageSize ? index : throw new ArgumentOutOfRangeException(nameof(index));
    }
}
