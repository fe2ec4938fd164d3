using System.Net;

namespace CALREFEN.Toolkit.Interface
{
    public static class ServiceConnectionProviderExtensions
    {
        /// <summary>
        /// A service reported by its loopback address string counts as local. Any other name,
        /// including a host name for this machine, counts as remote.
        /// </summary>
        public static bool IsCurrentServiceOnRemoteMachine(this IServiceConnectionProvider m) =>
            m.CurrentService != null && m.CurrentService.ComputerName != IPAddress.Loopback.ToString();
    }
}
