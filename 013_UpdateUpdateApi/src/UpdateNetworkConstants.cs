/*
 * Shared constants for the update service's network endpoint: the contract name, XML namespace,
 * address format and port.
 */
using System.ServiceModel;

namespace Update.UpdateApi
{
    public static class UpdateNetworkConstants
    {
        internal const string ContractName = "Update";
        public const string Namespace = "http://www.vendor.example/spectroscopy/update/v1";
        /// <summary>
        /// The first placeholder takes the host and the second takes the port.
        /// </summary>
        internal const string NetworkAddressFormatString = "http://{0}:{1}";
        public const int Port = 7200;
    }
}
