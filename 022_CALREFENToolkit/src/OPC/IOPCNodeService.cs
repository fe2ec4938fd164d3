using System;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Reads and writes OPC tags by name; DataChanged carries the name of a tag whose value changed.
    /// </summary>
    public interface IOPCNodeService
    {
        void Register(string tagName, Type type, bool writable = false);

        void Register<TType>(string tagName, bool writable = false);

        void Unregister(string tagName);

        void Write(string tagName, object value);

        object Read(string tagName);

        TType Read<TType>(string tagName);

        event EventHandler<EventArgs<string>> DataChanged;
    }
}
