/*
 * Answers ASCII text commands received over UDP on a fixed port, using the configured network
 * link's current Ethernet profile. It can report this machine's name and addressing, acknowledge a
 * stop request, change the link's IP address and mask, or acknowledge a reset; the last two then
 * reboot the machine. OnInit starts the bus and subscribes to network notifications, and OnDeinit
 * reverses both. Each time a new network comes up, the bus is rebuilt. Commands that name a
 * specific machine match only when they contain this machine's name.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Network;
using CALREFEN.Common.Network.UdpTransport;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Network
{
    public class EthernetConfigurationService : InitializableBase
    {
        /// <summary>
        /// UDP port used both for listening and for sending replies.
        /// </summary>
        public const int Port = 7891;

        /// <summary>
        /// Messages beginning with this prefix are replies, and incoming ones are ignored.
        /// </summary>
        private const string ResponseMessageStart = "#";
        private const string InfoECCURequestMessage = "INFO ECCU";
        private const string InfoECCUResponseMessage = "#INFO ECCU";
        /// <summary>
        /// Filled in order with machine name, IP address, subnet mask, gateway and DHCP flag.
        /// </summary>
        private const string InfoECCUDataResponseMessage = "#UID {0} IPADDR {1} MASK {2} GATEWAY {3} DHCP {4} 2 11";
        private const string StopSendRequestMessage = "UID {0} STOPSEND";
        private const string StopSendResponseMessage = "#UID {0} STOPSEND";
        private const string ChangeAddressRequestMessageStart = "UID {0} IPADDR";
        private const string ResetRequestMessage = "UID {0} RESET";
        private const string ResetResponseMessage = "#UID {0} RESET";

        private readonly IEthernetConfigurationSettings _settings;

        private string _computerName;
        private UDPBus _udpBus;
        private EthernetProfile _ethernetProfile;

        public EthernetConfigurationService(IEthernetConfigurationSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// The machine name must be set before the bus starts, because every per-machine command is
        /// matched against it.
        /// </summary>
        protected override bool OnInit()
        {
            _computerName = Environment.MachineName;
            // If the profile cannot be read, no bus is created and no commands are received until
            // a later network notification.
            StartUdpBus();
            NetworkNotification.NewNetworkAvailable += OnNewNetworkAvailable;
            return true;
        }

        protected override void OnDeinit()
        {
            NetworkNotification.NewNetworkAvailable -= OnNewNetworkAvailable;
            StopUdpBus();
        }

        private void StartUdpBus()
        {
            if (TryGetEthernetProfile())
            {
                _udpBus = new UDPBus(Port);
                _udpBus.DataReceived += OnUDPDataReceived;
                _udpBus.Start();
            }
        }

        private void StopUdpBus()
        {
            if (_udpBus != null)
            {
                _udpBus.Stop();
                _udpBus = null;
            }
        }

        /// <summary>
        /// Runs on the thread that raised the notification and blocks it for ten seconds before
        /// rebuilding the bus on the current profile.
        /// </summary>
        private void OnNewNetworkAvailable(object sender, EventArgs e)
        {
            // Establish transport channel delayed.  
            System.Threading.Thread.Sleep(10000);
            StopUdpBus();
            StartUdpBus();
        }

        /// <summary>
        /// A decode failure is logged and leaves message null, so the packet is dropped by the
        /// check below.
        /// </summary>
        private void OnUDPDataReceived(object s, EventArgs<byte[], EndPoint> e)
        {
            var data = e.Value1;
            string message = null;
            try
            {
                message = Decode(data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            if (message == null || message.StartsWith(ResponseMessageStart))
                return;

            Trace.WriteLine(string.Format("{0} - {1}", DateTime.Now, message));

            // Sends a header packet, then the same data packet ten times in a row.
            if (InfoECCURequestMessage.Equals(message))
            {
                _udpBus.Send(Encode(InfoECCUResponseMessage));
                var response = string.Format(InfoECCUDataResponseMessage, _computerName,
                    _ethernetProfile.IPAddress,
                    _ethernetProfile.Subnet,
                    _ethernetProfile.Gateway,
                    _ethernetProfile.DhcpEnabled ? "ON" : "OFF");
                for (int i = 0; i < 10; i++)
                    _udpBus.Send(Encode(response));
            }

            else if (message.Equals(string.Format(StopSendRequestMessage, _computerName)))
            {
                _udpBus.Send(Encode(string.Format(StopSendResponseMessage, _computerName)));
            }

            if (message.StartsWith(string.Format(ChangeAddressRequestMessageStart, _computerName)))
            {
                var messageSplit = message.Split(' ');
                var proposedIPAddress = messageSplit[3];
                var proposedMask = messageSplit[5];

                ChangeIPAddress(proposedIPAddress, proposedMask);

                // Runs the Windows shutdown command with /r /t 0, which restarts the machine
                // immediately; this happens even when ChangeIPAddress logged a failure.
                ProcessStart.Execute("shutdown", "/r /t 0");
            }

            if (message.Equals(string.Format(ResetRequestMessage, _computerName)))
            {
                _udpBus.Send(Encode(string.Format(ResetResponseMessage, _computerName)));
                ProcessStart.Execute("shutdown", "/r /t 0");
            }
        }

        /// <summary>
        /// Replaces the cached profile; on a null result or an exception, the method returns false
        /// and the bus is not started.
        /// </summary>
        private bool TryGetEthernetProfile()
        {
            try
            {
                _ethernetProfile = NetworkUtilities.GetEthernetProfile(_settings.LinkName);
                return _ethernetProfile != null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _ethernetProfile = null;
                return false;
            }
        }

        private void ChangeIPAddress(string newAddress, string newSubnetMask)
        {
            try
            {
                NetworkUtilities.SetIPAddressForNetworkInterface(
                    _settings.LinkName,
                    newAddress,
                    newSubnetMask);
                // Reads the profile again, so later INFO replies report the new address.
                _ethernetProfile = NetworkUtilities.GetEthernetProfile(_settings.LinkName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Single-byte ASCII in both directions, so characters outside ASCII do not survive a round
        /// trip.
        /// </summary>
        private static string Decode(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        private static byte[] Encode(string message)
        {
            return Encoding.ASCII.GetBytes(message);
        }
    }
}
