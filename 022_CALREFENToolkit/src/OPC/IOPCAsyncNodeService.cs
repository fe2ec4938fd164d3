using System;

namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// An OPC node service that also queues registrations and writes, so callers are not blocked.
    /// </summary>
    public interface IOPCAsyncNodeService : IOPCNodeService
    {
        void EnqueueRegister(string tagName, Type type, bool writable = false);

        void EnqueueRegister<TType>(string tagName, bool writable = false);

        void EnqueueUnregister(string tagName);

        void EnqueueWrite(string tagName, object value);
    }
}
