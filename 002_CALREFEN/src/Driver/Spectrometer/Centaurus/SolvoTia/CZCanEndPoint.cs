namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    using CALREFEN.Babel;
    using CALREFEN.Common.Extensions;
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Class that describes valid CZCan-connectionUris.
    /// </summary>
    /// <example>oss.can://usb:0x01:0x02</example>
    ///<example>oss.can://tcp://192.168.2.1/:0x01:0x02</example>
    public class CZCanEndPoint
    {
        /// <summary>
        /// Stays empty unless a USB Uri names a host other than auto.
        /// </summary>
        private string _usbName = "";

        private byte _localLogicalAddress;
        private byte _remoteLogicalAddress;
        /// <summary>
        /// Stays null unless the host parses as an IP address or resolves by DNS to at least one
        /// address.
        /// </summary>
        private IPAddress _ipAddress;

        /// <summary>
        /// The Uri used for building this object.
        /// </summary>
        public Uri Via { get; private set; }

        /// <summary>
        /// Gets the connectionType (Usb, TCP /IP
        /// </summary>
        public DeviceConnectionType ConnectionType { get; private set; }

        /// <summary>
        /// OSA-Bus local logical address.
        /// </summary>
        public byte LocalLogicalAddress { get { return this._localLogicalAddress; } }

        /// <summary>
        /// OSA-Bus remote logical address.
        /// </summary>
        public byte RemoteLogicalAddress { get { return this._remoteLogicalAddress; } }

        /// <summary>
        /// IP-Address to endpoint.
        /// </summary>
        public IPAddress IPAddress { get { return this._ipAddress; } }

        /// <summary>
        /// TCP-Port to endpoint.
        /// </summary>
        public int Port { get; private set; }

        public string UsbName { get { return this._usbName; } }

        /// <summary>
        /// Parses a CZCan-connectionUri.
        /// The expected format is "oss.can://eth://192.168.1.1/:0x02:0x03" or "oss.can://usb:0x02:0x03"
        /// where the middle cluster specifies the connection type and address and the right cluster
        /// assigns the bus addresses.
        /// </summary>
        public CZCanEndPoint(Uri via)
        {
            // Read before any check; Uri.Port is -1 when the Uri gives no port and the scheme has
            // no default port.
            Port = via.Port;
            // Uri returns Scheme in lower case, so this comparison accepts any casing of oss.can.
            if (via.Scheme != "oss.can")
                throw new ArgumentException("The specified Uri doesn't match the CZCanEndPoint-specification for Scheme.".Localize(), "via");

            // Splits on every colon and keeps empty parts, so usb:1:2 gives three parts while
            // usb:1 or usb:1:2:3 is rejected.
            string[] platformSpecific = via.UserInfo.Split(new string[] { ":" },
                                                            StringSplitOptions.None);
            if (platformSpecific.Length != 3)
                throw new ArgumentException("The specified Uri doesn't match the CZCanEndPoint-specification for ConnectionType and Addressing.", "via");

            // The kind is matched without regard to case. Any kind other than eth or usb becomes
            // Unknown, which is not rejected and takes the default branch below.
            switch (platformSpecific[0].ToLower())
            {
                case "eth":
                    ConnectionType = DeviceConnectionType.Tcp;
                    break;
                case "usb":
                    ConnectionType = DeviceConnectionType.Usb;
                    break;
                default:
                    ConnectionType = DeviceConnectionType.Unknown;
                    break;
            }

            switch (ConnectionType)
            {
                // A host of auto leaves UsbName empty; any other host is kept as the USB name as
                // given.
                case DeviceConnectionType.Usb:
                    //Second part is always auto so don't care about it
                    if (string.Compare(via.Host.ToLower(), "auto") == 0)
                        break;
                    //host is an USB Name like "USB_112"
                    this._usbName = via.Host;
                    break;

                case DeviceConnectionType.Tcp:
                    // A literal IP address is used directly; otherwise DNS resolves the host and
                    // the first returned address is taken. An empty address list leaves IPAddress
                    // null without error, while a SocketException is rethrown as an
                    // ArgumentException.
                    if (!IPAddress.TryParse(via.Host, out this._ipAddress))
                    {
                        try
                        {
                            IPHostEntry hostEntry = Dns.GetHostEntry(via.Host);
                            if (hostEntry.AddressList.Length>0)
                                this._ipAddress = hostEntry.AddressList[0];
                        }
                        catch (SocketException sex)
                        {
                            throw new ArgumentException("The supplied Uri-Host is not a valid IP-endpoint.".Localize(), sex);
                        }
                    }
                    break;

                // Unknown kinds try the same IP and DNS resolution, but skip it for an empty host
                // and ignore a SocketException, so IPAddress may stay null.
                default:
                    if (!IPAddress.TryParse(via.Host, out this._ipAddress))
                    {
                        if (!string.IsNullOrEmpty(via.Host))
                        {
                            try
                            {
                                IPHostEntry hostEntry = Dns.GetHostEntry(via.Host);
                                if (hostEntry.AddressList.Length > 0)
                                    this._ipAddress = hostEntry.AddressList[0];
                            }
                            catch (SocketException)
                            {
                            }
                        }

                    }
                    this.Port = via.Port;
                    break;
            }

            // Both logical addresses must parse as decimal bytes from 0 to 255; byte.TryParse
            // accepts no hex prefix. For user-info usb:1:2 they become 1 and 2.
            if (!byte.TryParse(platformSpecific[1], out this._localLogicalAddress))
                throw new ArgumentException("The specified Uri doesn't match the CZCanEndPoint-specification for Logical Addresses.".Localize(), "via");
            if (!byte.TryParse(platformSpecific[2], out this._remoteLogicalAddress))
                throw new ArgumentException("The specified Uri doesn't match the CZCanEndPoint-specification for Logical Addresses.".Localize(), "via");
            // Set only after every check has passed.
            Via = via;
        }

        /// <summary>
        /// The Uri constructor throws UriFormatException for a malformed string before any check
        /// here runs.
        /// </summary>
        public CZCanEndPoint(string connectionUri) : this(new Uri(connectionUri))
        {
        }
    }
}
