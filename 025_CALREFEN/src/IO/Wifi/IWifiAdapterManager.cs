/*
 * Defines the operations on a Wi-Fi adapter: scanning and listing networks, connecting by network
 * or stored profile, and managing profiles. It also switches the radio, the device and the
 * operation mode, and runs a hosted network. Changes in connection state are published through
 * ConnectionStateEvent.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.IO.Wifi
{
    public interface IWifiAdapterManager
    {
        event ConnectionStateHandler ConnectionStateEvent;


        WifiAdapterInfo State { get; }

        List<WlanInfo> GetWlanInfos();

        List<WlanInfo> GetWlanSortedInfos();

        void Scan();

        /// <summary>
        /// The password arrives as a Func&lt;string&gt; rather than a string, so whether and when
        /// it is invoked is left to the implementation.
        /// </summary>
        void TryConnect(WlanInfo wlanInfo, Func<string> password);

        bool ConnectSync(WlanInfo wlanInfo, Func<string> passwordFunc, out string reason);

        bool ConnectSync(string profileName, Func<string> passwordFunc);

        bool ConnectSync(string profileName);

        bool Disconnect();

        bool GetProfileXml(string interfaceName, string profileName, out string profileXml);

        bool DeleteProfile(WlanInfo wlanInfo);

        bool DeleteProfile(string profileName);

        bool SetOperationMode(WifiOperationMode wifiOperationMode);

        bool SetRadioOn(bool on = true);


        bool EnableDisableHwDevice(bool enable = true);

        WifiConnectionState Connect(WlanInfo wlanInfo, Func<string> password);

        List<string> GetWifiAdapters();

        void SetConnectionSettings(string networkName, int maxNumberOfPeers = 10);

        void SetPassword(string password);

        void QueryConnectionSettings(out string ssid, out int maxNumberOfPeers);

        void StartHostedNetwork();

        void StopHostedNetwork();

        bool IsHostedNetworkStarted { get; }

    }

    /// <summary>
    /// Handler for ConnectionStateEvent, receiving the sender and the connection-state arguments.
    /// </summary>
    public delegate void ConnectionStateHandler(object sender, WifiConnectionStateEventArgs e);



}
