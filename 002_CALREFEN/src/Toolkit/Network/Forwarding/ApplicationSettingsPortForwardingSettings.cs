/*
 * Reads port-forwarding configuration from application settings once, in the constructor. The
 * forwarding type decides how far reading goes: with None, both endpoints stay null; with
 * Ethernet, both a local and a remote endpoint are built; any other type gets only a local
 * endpoint.
 */
using System.Net;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Network.Forwarding
{
    /// <summary>
    /// Port-forwarding settings based on CALREFEN-specific application settings.
    /// </summary>
    public class ApplicationSettingsPortForwardingSettings : IPortForwardingSettings
    {
        private const string TypeApplicationSetting = "PortForwarding_Type";
        private const string LocalPortSetting = "PortForwarding_LocalPort";
        private const string RemoteIPSetting = "PortForwarding_RemoteIP";
        private const string RemotePortSetting = "PortForwarding_RemotePort";

        public ApplicationSettingsPortForwardingSettings()
        {
            PortForwardingType type;
            // A missing or unparsable type setting falls back to None instead of throwing.
            RemoteType = System.Enum.TryParse<PortForwardingType>(
                ApplicationSettings.GetAppSetting(TypeApplicationSetting), out type)
                ? type
                : PortForwardingType.None;

            if (RemoteType == PortForwardingType.None)
                return;

            // Listens on all local addresses at the configured port.
            LocalEndPoint = new IPEndPoint(IPAddress.Any, ApplicationSettings.GetAppSetting(LocalPortSetting).ToInteger());

            if (RemoteType != PortForwardingType.Ethernet)
                return;

            int remotePort = ApplicationSettings.GetAppSetting(RemotePortSetting).ToInteger();
            // IPAddress.Parse throws on a malformed address string, so a bad RemoteIP setting
            // makes the constructor fail.
            IPAddress remoteIP = IPAddress.Parse(ApplicationSettings.GetAppSetting(RemoteIPSetting));
            RemoteEndPoint = new IPEndPoint(remoteIP, remotePort);
        }

        /// <see cref="IPortForwardingSettings.RemoteType"/>
        public PortForwardingType RemoteType { get; }

        /// <see cref="IPortForwardingSettings.LocalEndPoint"/>
        public IPEndPoint LocalEndPoint { get; }

        /// <see cref="IPortForwardingSettings.RemoteEndPoint"/>
        public IPEndPoint RemoteEndPoint { get; }
    }
}
