/*
 * Holds string constants used as service names.
 */
namespace CALREFEN.Common.Network.Constants
{
    public class ServiceNames
    {
        public const string All = "All";
        public const string PortForwardingService = "PortForwarding";
    }
}
