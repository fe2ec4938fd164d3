/*
 * Serial-port access to filter changer units chosen by address index. String commands return an
 * answer after a wait given in milliseconds, and reading the status also resets it.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Composables;

namespace CALREFEN.Driver.TestEquipment
{
    public interface IFilterChangerHardwareInterface : IComposable, IUnique, IDisposable, IInitializable
    {
        string SerialPort
        {
            get; set;
        }

        uint AddressIndexForInit
        {
            get; set;
        }

        bool IsSimulated
        {
            get; set;
        }

        bool ExecuteCommand(uint addrIndex, string command, int readAfterMs, out string answer);

        bool GetAndResetStatus(uint addrIndex, out int status);
    }
}
