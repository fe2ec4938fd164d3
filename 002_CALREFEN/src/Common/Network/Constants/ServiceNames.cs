/*
 * Holds string constants naming services, including one that stands for all of them.
 */
namespace CALREFEN.Common.Network.Constants
{
    public class ServiceNames
    {
        public const string All = "All";
        
        public const string PortForwardingService = "PortForwarding";
    }
}
