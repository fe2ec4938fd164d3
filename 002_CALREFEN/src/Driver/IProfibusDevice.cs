/*
 * Profibus access per slave id, with an offset address lookup for each slave.
 */
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver
{
    public interface IProfibusDevice : IComposable, IInitializable
    {
        /// <summary>
        /// recvData is ref, so the callee may replace the array itself.
        /// </summary>
        void SendReceive(byte[] sendData, ref byte[] recvData, int offsetAddress, int slaveId);

        void Send(byte[] sendData, int offsetAddress, int slaveId);

        int GetSlavesOffsetAddress(int slaveId);
    }
}
