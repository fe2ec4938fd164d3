/*
 * Extends the IO, composition, identity, initialization and disposal contracts with a settable
 * server name, network node and integer refresh rate.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Services
{
    public interface IOpcInterface : IIOInterface, IComposable, IUnique, IDisposable,
        IInitializable, IIsInitialized
    {
        string ServerName { set; get; }
        string NetNode { set; get; }
        int RefreshRate { set; get; }
    }
}
