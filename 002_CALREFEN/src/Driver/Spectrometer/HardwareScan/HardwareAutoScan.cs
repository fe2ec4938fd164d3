/*
 * Finds, reconfigures and resets network devices over a UDP request socket opened on port 7891 of
 * a local IPv4 interface address. ScanInterface turns the replies on one interface into device
 * records. ScanInterfaces runs it over every interface outside the 169.254 range, filters the
 * devices by a regular expression on their ID and drops repeated IDs. ModifyIP sends a device's
 * new address and mask through the device's interface address, and ResetInterface searches the
 * interfaces for the device with a given address and resets it. Every method that opens the socket
 * closes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer.HardwareScan
{
    public class HardwareAutoScan
    {
        /// <summary>
        /// The port the UDP request socket is opened on for every scan, change and reset.
        /// </summary>
        private const ushort UDP_REQUEST_PORT = 7891;

        public HardwareAutoScan()
        {
        }

        /// <summary>
        /// A failure to open the socket is thrown to the caller; any other failure while reading
        /// replies is logged, so the caller gets the devices collected so far, possibly none.
        /// </summary>
        public static IList<EthDevice> ScanInterface(EthInterface ethInterface)
        {
            var devs = new List<EthDevice>();
            var ifIpAddress = ethInterface.InterfaceIPV4Address;
            // scan this interface
            var eccus = new EccuSocket();
            try
            {
                var reval = eccus.Open(UDP_REQUEST_PORT, ifIpAddress);
                // Open reports success with 0; any other value is turned into a SocketException.
                if (reval == 0)
                {
                    var answer = new List<AsciiUdpReply>();
                    eccus.GetEccus(answer);
                    foreach (var udpReply in answer)
                    {
                        // Each reply becomes one device bound to the scanned interface, taking its
                        // address, mask, ID, SapNr and SerialNr from the reply fields.
                        var dev = new EthDevice(ethInterface)
                                      {
                                          DeviceIPAddress = udpReply._ipAddress,
                                          DeviceIPMask = udpReply._subnetMask,
                                          DeviceID = udpReply._sUID,
                                          SapNr = udpReply._sapNr,
                                          SerialNr = udpReply._serialNr,
                                      };
                        devs.Add(dev);
                    }
                }
                else
                {
                    throw new SocketException();
                }
            }
            catch (Exception e) when (!(e is SocketException))
            {
                // Only non-socket failures reach this log. Every SocketException, including one
                // raised while reading replies, passes the filter to the caller instead of
                // yielding a partial list.
                Logger.Warning("ScanInterface", e.Message + " IF " + ethInterface);
            }
            finally
            {
                eccus.Close();
            }

            return devs;
        }

        /// <summary>
        ///     modify ip settings of the device
        /// </summary>
        /// <param name="device">The device to modify</param>
        public static void ModifyIP(EthDevice device)
        {
            var ifIpAddress = device.InterfaceIPV4Address;
            // scan this interface
            var eccus = new EccuSocket();
            // The reply object carries the new settings: the device's address, mask and ID.
            var answer = new AsciiUdpReply();
            try
            {
                var reval = eccus.Open(UDP_REQUEST_PORT, ifIpAddress);
                if (reval == 0)
                {
                    answer._ipAddress = device.DeviceIPAddress;
                    answer._subnetMask = device.DeviceIPMask;
                    answer._sUID = device.DeviceID;
                    // A nonzero return counts as failure and is thrown to the caller, like an open
                    // failure.
                    var retval = eccus.SetIpAddressSubnetMask(answer);
                    if (retval != 0)
                    {
                        throw new SocketException();
                    }
                }
                else
                {
                    throw new SocketException();
                }
            }
            finally
            {
                eccus.Close();
            }
        }

        /// <summary>
        ///     Scans all network interfaces for devices
        /// </summary>
        /// <param name="regExPattern">The regex pattern matched against the device id</param>
        /// <param name="includePattern">True to keep matching devices, false to keep the others</param>
        /// <returns>List of devices</returns>
        public static IList<EthDevice> ScanInterfaces(string regExPattern, bool includePattern)
        {
            var ifs = EthInterface.QueryIPInterfaces();
            IList<EthDevice> scannedDevices = new List<EthDevice>();

            // A null, empty or blank pattern means no filtering.
            var regex = string.IsNullOrWhiteSpace(regExPattern) ? null : new Regex(regExPattern);

            foreach (var netIf in ifs)
            {
                IList<EthDevice> devicesPerEthIf = null;
                // Interfaces with a 169.254 address, the IPv4 link-local range, are not scanned.
                if (netIf.InterfaceIPV4Address.StartsWith(@"169.254")) continue;
                try
                {
                    devicesPerEthIf = ScanInterface(netIf);
                }
                catch (SocketException se)
                {
                    Logger.Warning("ScanInterface", se.Message + " IF " + netIf);
                    // A failing interface is logged and skipped so that the others are still
                    // scanned.
                    continue;
                }

                if (devicesPerEthIf != null && devicesPerEthIf.Count != 0)
                {
                    foreach (var device in devicesPerEthIf)
                    {
                        Logger.Information("ScanInterface", "Device " + device, false);
                        // A device is skipped when includePattern and the match result differ, so
                        // true keeps only matching IDs and false keeps only non-matching ones.
                        // Example: with pattern ^AB, ID AB12 is kept when includePattern is true
                        // and dropped when it is false.
                        if (regex != null && (includePattern ^ regex.IsMatch(device.DeviceID))) continue;
                        // IDs are compared without regard to case, so the device from the first
                        // interface that reported an ID is the one kept.
                        if (scannedDevices.All(knownDev => string.Compare(knownDev.DeviceID, device.DeviceID, true) != 0)) scannedDevices.Add(device);
                    }
                }
            }
            return scannedDevices;
        }

        /// <summary>
        ///     Resets the device with the given IP address
        /// </summary>
        /// <param name="ipAddress">The given ip address as a valid string</param>
        public static void ResetInterface(string ipAddress)
        {
            var found = false;
            IPAddress givenIp;
            // An address that does not parse ends the call without scanning.
            if (!IPAddress.TryParse(ipAddress, out givenIp)) return;
            var ifs = EthInterface.QueryIPInterfaces();

            foreach (var netIf in ifs)
            {
                try
                {
                    var ifIpAddress = netIf.InterfaceIPV4Address;
                    var eccus = new EccuSocket();
                    try
                    {
                        var reval = eccus.Open(UDP_REQUEST_PORT, ifIpAddress);
                        if (reval == 0)
                        {
                            var answer = new List<AsciiUdpReply>();
                            eccus.GetEccus(answer);
                            foreach (var ans in answer)
                            {
                                IPAddress scannedIp;
                                // Replies whose address does not parse are skipped; the rest are
                                // compared with the given address as IPAddress values.
                                if(!IPAddress.TryParse(ans._ipAddress, out scannedIp)) continue;
                                if (!scannedIp.Equals(givenIp)) continue;
                                eccus.ResetEccu(ans);
                                found = true;
                                // Only the first matching reply on an interface is reset.
                                break;
                            }
                        }
                        else
                        {
                            throw new SocketException();
                        }
                    }
                    catch (Exception e) when (!(e is SocketException))
                    {
                        Logger.Warning("ResetInterface", e.Message + " IF " + netIf);
                    }
                    finally
                    {
                        eccus.Close();
                    }
                }
                catch (SocketException se)
                {
                    // Open failures land here; they are logged and the next interface is tried.
                    Logger.Warning("ScanInterface", se.Message + " IF " + netIf);
                }
                // After a reset the remaining interfaces are not searched; the finally block has
                // already closed the socket.
                if(found) break;
            }
        }
    }
}
