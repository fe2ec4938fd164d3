/*
 * Finds devices on the local Ethernet segments by UDP broadcast and changes their network
 * settings. Search sends one query through each up Ethernet adapter. It turns every reply that
 * arrives before 50 ms pass in silence into a Context holding the device MAC, its reported address
 * fields and the local adapter it answered on. ChangeIP needs such a Context, because it sends
 * through that adapter and addresses the device by that MAC; it then re-runs Search to confirm the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CALREFEN.Driver.Nagy
{
    public class CcuEthAccess
    {
        /// <summary>
        /// One discovered device; LocalAdapterIP is the local address ChangeIP must bind to in
        /// order to reach it again.
        /// </summary>
        public class Context
        {
            public IPAddress LocalAdapterIP;
            public byte[] Mac;
            public string Ip;
            public string Netmask;
            public string Gateway;

            public string MacAsString()
            {
                // Bytes are printed in hex without zero padding, so 00-1A-05-FF-10-0B gives
                // "0:1A:5:FF:10:B"; ChangeIP compares MACs through this string, and Mac must hold
                // at least six bytes.
                return string.Format("{0:X}:{1:X}:{2:X}:{3:X}:{4:X}:{5:X}", Mac[0], Mac[1], Mac[2], Mac[3], Mac[4], Mac[5]);
            }
        }

        public static List<Context> Search()
        {
            var adapterIPs = GetAdapterIPs();
            var contextList = new List<Context>();
            foreach (var adapterIP in adapterIPs) {
                var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Port 0 lets the system choose a free port; binding to the adapter address makes
                // the broadcast leave through that adapter, so replies can be tagged with it.
                udp.Bind(new IPEndPoint(adapterIP, 0));
                var endPoint = new IPEndPoint(IPAddress.Broadcast, 50001);
                udp.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.Broadcast,
                    1);

                var sendingDataBuffer = new List<byte>();
                sendingDataBuffer.AddRange(Encoding.ASCII.GetBytes("MA"));
                // Six 0xFF bytes fill the slot where ChangeIP puts the target device's MAC.
                sendingDataBuffer.Add(255);
                sendingDataBuffer.Add(255);
                sendingDataBuffer.Add(255);
                sendingDataBuffer.Add(255);
                sendingDataBuffer.Add(255);
                sendingDataBuffer.Add(255);
                sendingDataBuffer.AddRange(Encoding.ASCII.GetBytes("\r\n"));
                sendingDataBuffer.AddRange(Encoding.ASCII.GetBytes("PW \r\n" +
                                                                   "LI\r\n" +
                                                                   "SM\r\n" +
                                                                   "GW\r\n"));

                // Any SocketException in this block, the receive timeout included, ends the loop
                // for this adapter and keeps the replies already added; the socket is closed
                // either way.
                try {
                    udp.SendTo(sendingDataBuffer.ToArray(), endPoint);
                    // Set after sending and applied to each Receive, so collecting goes on until
                    // 50 ms pass without a datagram.
                    udp.ReceiveTimeout = 50;
                    while (true) {
                        var data = new byte[1024];
                        udp.Receive(data);
                        var context = new Context();
                        context.Mac = new byte[6];
                        // Bytes 2 to 7 of each reply are taken as the MAC, the same position the
                        // MAC has in the request.
                        Array.Copy(data, 2, context.Mac, 0, 6);
                        string dataAsString = Encoding.ASCII.GetString(data);
                        foreach (var item in dataAsString.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries)) {
                            if (item.StartsWith("LI")) {
                                context.Ip = item.Substring(2);
                            }
    
                            if (item.StartsWith("SM")) {
                                context.Netmask = item.Substring(2);
                            }
    
                            if (item.StartsWith("GW")) {
                                context.Gateway = item.Substring(2);
                            }
                        }
    
                        context.LocalAdapterIP = adapterIP;
                        contextList.Add(context);
                    }
                } catch (SocketException) {
                    // Exception is thrown after receive time out
                    // continue with next network adapter
                    continue;
                } finally {
                    udp.Close();
                }
            }
            return contextList;
        }
        
        public static bool ChangeIP(Context context, string ip, string netmask, string gateway)
        {
            var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(new IPEndPoint(context.LocalAdapterIP, 0));
            var endPoint = new IPEndPoint(IPAddress.Broadcast, 50001);
            udp.SetSocketOption(
                SocketOptionLevel.Socket,
                SocketOptionName.Broadcast,
                1);

            var sendingDataBuffer = new List<byte>();
            sendingDataBuffer.AddRange(Encoding.ASCII.GetBytes("MA"));
            sendingDataBuffer.AddRange(context.Mac);
            sendingDataBuffer.AddRange(Encoding.ASCII.GetBytes("\r\n"));
            sendingDataBuffer.AddRange(Encoding.ASCII.GetBytes("PW \r\n" +
                                                               "LI" + ip + "\r\n" +
                                                               "SM" + netmask + "\r\n" +
                                                               "GW" + gateway + "\r\n" +
                                                               "SV\r\n" +
                                                               "RT\r\n"));

            try {
                udp.SendTo(sendingDataBuffer.ToArray(), endPoint);
            } finally {
                udp.Close();
            }

            // Gives the device time to act before the verifying Search, which waits only 50 ms per
            // adapter.
            Thread.Sleep(1000);
            foreach (var responseContext in Search()) {
                if (responseContext.MacAsString() == context.MacAsString() &&
                    responseContext.Ip == ip &&
                    responseContext.Netmask == netmask &&
                    responseContext.Gateway == gateway) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps the first IPv4 address of each interface that is up and of Ethernet type; an
        /// adapter with several IPv4 addresses is probed on only one of them.
        /// </summary>
        private static List<IPAddress> GetAdapterIPs()
        {
            var adapterIPs = new List<IPAddress>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces()) {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) {
                    foreach (var ip in networkInterface.GetIPProperties().UnicastAddresses) {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
                            adapterIPs.Add(ip.Address);
                            break;
                        }
                    }
                }
            }

            return adapterIPs;
        }
    }
}
