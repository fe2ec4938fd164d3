/*
 * Manages one Windows wireless adapter through the native WLAN client wrapper, switching it
 * between client use, a hosted access point and off, and in client mode scanning, listing,
 * connecting to and disconnecting from networks and managing their profiles. The scan, connect,
 * profile and mode operations take _lockConnect so they run one at a time, and many first check
 * the operation mode, throwing InvalidOperationModeException on a mismatch. The asynchronous
 * Connect path depends on three members sharing state: Connect resets a manual-reset event and
 * subscribes to WLAN notifications, TryConnect starts the attempt, and ConnectionChangeHandler
 * updates the volatile connection state and signals the event on completion. When a hardware id is
 * given, availability and enabling or disabling of the adapter go through the device utility
 * instead of the WLAN interface list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CALREFEN.Platform.Windows.Io.Wifi.API;

namespace CALREFEN.Platform.Windows.Io.Wifi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Threading;
    using Common.Logging;
    using API;

    internal class WifiAdapterManager : IWifiAdapterManager
    {
        /// <summary>
        /// Serializes the scan, connect, profile and mode operations; C# locks are reentrant, so
        /// methods already holding it can call GetWlanInfos or DisconnectAdapter, which take it
        /// again.
        /// </summary>
        private readonly object _lockConnect = new object();
        /// <summary>
        /// Guards only the lazy creation of the shared WlanClient in the WlanClient property.
        /// </summary>
        private readonly object _lockClient = new object();
        /// <summary>
        /// Stays empty unless the three-argument constructor sets it; when empty,
        /// TryEnableHardwareDevice does nothing and CheckIfConfiguredAdapterIsAvailable looks the
        /// adapter up by interface name instead.
        /// </summary>
        private readonly string _wifiAdapterHardwareId = string.Empty;
        /// <summary>
        /// Name used for every interface lookup; GetApiWlanInterfaceByName falls back to the first
        /// interface when none carries it.
        /// </summary>
        private string _wifiAdapterName;
        /// <summary>
        /// Changed only by SetOperationMode; CheckOperationMode compares against it, and State and
        /// GetWlanInfos return early when it is Off.
        /// </summary>
        private WifiOperationMode _wifiOperationMode;
        /// <summary>
        /// Volatile because ConnectionChangeHandler writes it from WLAN notifications while Connect
        /// reads it after its wait.
        /// </summary>
        private volatile WifiConnectionState _currentWifiConnectionState;
        private WlanClient _wlanClient;
        /// <summary>
        /// Set to 60 in Initialize; Connect waits this many seconds and ConnectSync converts it to
        /// milliseconds, 60 * 1000 = 60000.
        /// </summary>
        private int _connectTimeoutInSeconds;
        /// <summary>
        /// Manual-reset, so once set by ConnectionChangeHandler or by a rejected profile in
        /// TryConnect it stays signaled until Connect resets it for the next attempt.
        /// </summary>
        private ManualResetEvent _connectFinishedEvent;
        /// <summary>
        /// Created on first use by the VirtualRouterManager property.
        /// </summary>
        private VirtualRouterManager _virtualRouterManager;

        /// <summary>
        /// Raised by ConnectionChangeHandler for each ACM notification and by TryConnect when a
        /// profile is rejected.
        /// </summary>
        public event ConnectionStateHandler ConnectionStateEvent;

        #region ctor
        public WifiAdapterManager(string wifiAdapterName, WifiOperationMode wifiOperationMode)
        {
            Initialize(wifiAdapterName, wifiOperationMode);
        }

        public WifiAdapterManager(string adapterName, WifiOperationMode wifiOperationModeAdapter, string wifiAdapterHardwareId)
        {
            // Set before Initialize, which reads it through CheckIfConfiguredAdapterIsAvailable
            // and SetOperationMode.
            _wifiAdapterHardwareId = wifiAdapterHardwareId;
            Initialize(adapterName, wifiOperationModeAdapter);
        }

        private void Initialize(string wifiAdapterName,  WifiOperationMode wifiOperationMode)
        {
            _wifiAdapterName = wifiAdapterName;

            try
            {
                // Assignment inside the condition: IsAdapterAvailable records the check, and only
                // an available adapter gets the requested mode applied and its state set to
                // Unknown; otherwise the mode keeps its default value. SetOperationMode can
                // overwrite IsAdapterAvailable again when a hardware id makes it enable or disable
                // the device.
                if (IsAdapterAvailable = CheckIfConfiguredAdapterIsAvailable(wifiAdapterName, out _))
                {
                    SetOperationMode(wifiOperationMode);
                    CurrentWifiConnectionState = WifiConnectionState.Unknown;
                }
            }
            catch (WifiAdapterNotFoundException ex)
            {
                // Lookup and device failures are logged and swallowed, so construction still
                // completes.
                Logger.Error(ex);
            }
            catch (EnableDisableHwDeviceException ex)
            {
                Logger.Error(ex);
            }

            // Set after the try block, so the timeout and event exist even when the adapter check
            // failed and a later Connect does not meet a null event.
            _connectTimeoutInSeconds = 60;
            _connectFinishedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Written by Initialize and by TryEnableHardwareDevice; with a hardware id it holds the
        /// last device check or enable/disable result.
        /// </summary>
        public bool IsAdapterAvailable { get; set; }

        #endregion

        #region internal helper

        /// <summary>
        /// Creates the WlanClient on first access under _lockClient and returns the same instance
        /// afterwards, so all interface lookups share one client.
        /// </summary>
        private WlanClient WlanClient
        {
            get
            {
                WlanClient result;
                lock (_lockClient)
                {
                    var tmpResult = _wlanClient;
                    if (tmpResult != null)
                    {
                        result = tmpResult;
                    }
                    else
                    {
                        _wlanClient = tmpResult = new WlanClient();
                        result = tmpResult;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Lazily created without a lock, unlike WlanClient; State, SetOperationMode and the
        /// access-point members all create it on first use.
        /// </summary>
        private VirtualRouterManager VirtualRouterManager => _virtualRouterManager ?? (_virtualRouterManager = new VirtualRouterManager());
        #endregion internal helper

        /// <summary>
        /// Throws InvalidOperationModeException naming both modes unless the adapter is in the
        /// given mode; connection, profile and access-point methods call it before touching the
        /// hardware.
        /// </summary>
        private void CheckOperationMode(WifiOperationMode mode)
        {
            if (_wifiOperationMode != mode)
            {
                throw new InvalidOperationModeException($"Current Mode:{_wifiOperationMode}, Expected Mode:{mode}");
            }
        }
        
        /// <summary>
        /// In Off mode returns a fixed snapshot without querying the adapter; otherwise reads the
        /// interface state and fills ProfileName only while connected. A missing adapter surfaces
        /// as WifiAdapterNotFoundException from the lookup.
        /// </summary>
        public WifiAdapterInfo State
        {
            get
            {
                lock (_lockConnect)
                {
                    if (_wifiOperationMode==WifiOperationMode.Off)
                    {
                            return  new WifiAdapterInfo()
                            {
                                WifiOperationMode = WifiOperationMode.Off,
                                AdapterName = _wifiAdapterName,
                                IsConnected = false,
                                IsHostedNetworkStarted = false
                            };
                    }
                    var nativeWifi = GetApiWlanInterfaceByName(_wifiAdapterName);
                    var wlanInterfaceState = nativeWifi.InterfaceState;
                    var result = new WifiAdapterInfo();
                    result.AdapterName = _wifiAdapterName;
                    result.IsConnected = wlanInterfaceState == Wlan.WlanInterfaceState.Connected;
                    result.ProfileName = result.IsConnected ? nativeWifi.CurrentConnection.profileName : string.Empty;
                    // Reading this creates the VirtualRouterManager if needed, even in Connect
                    // mode.
                    result.IsHostedNetworkStarted = IsHostedNetworkStarted;
                    result.WifiOperationMode = _wifiOperationMode;
                    return result;
                }
            }
        }

        /// <summary>
        /// Builds one WlanInfo per connectable network from the adapter's available-network list,
        /// which can list an SSID more than once, as GetWlanSortedInfos expects; returns an empty
        /// list in Off mode or when no adapter is found.
        /// </summary>
        public List<WlanInfo> GetWlanInfos()
        {
            lock (_lockConnect)
            {
                if (_wifiOperationMode == WifiOperationMode.Off)
                {
                    return new List<WlanInfo>();
                }

                try
                {
                    List<WlanInfo> resultList = new List<WlanInfo>();
                    var adapter = GetApiWlanInterfaceByName(_wifiAdapterName);
                    Wlan.WlanInterfaceState interfaceState = adapter.InterfaceState;
                    string connectedProfile = null;
                    if (interfaceState == Wlan.WlanInterfaceState.Connected)
                    {
                        connectedProfile = adapter.CurrentConnection.profileName;
                    }

                    foreach (Wlan.WlanAvailableNetwork availableNetwork in
                        adapter.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles))
                    {
                        string ssidString = GetStringForSsid(availableNetwork.dot11Ssid);

                        // The display name is the profile name when one exists, else the SSID
                        // text. Example: no profile and an SSID of length 0 give an empty string,
                        // which counts as hidden and is shown as "Hidden Network".
                        string nameToDisplay = String.IsNullOrEmpty(availableNetwork.profileName)
                            ? ssidString
                            : availableNetwork.profileName;
                        // NUL characters at both ends are trimmed, so an SSID made only of zero
                        // bytes also counts as hidden.
                        bool isHidden = String.IsNullOrEmpty(nameToDisplay.Trim('\0'));
                        nameToDisplay = isHidden ? "Hidden Network" : nameToDisplay;
                        // Networks the adapter reports as not connectable are dropped entirely.
                        if (availableNetwork.networkConnectable)
                        {
                            WlanInfo wlanAvailableNetwork = new WlanInfo(
                                adapter.InterfaceName,
                                ssidString,
                                nameToDisplay,
                                availableNetwork.wlanSignalQuality,
                                availableNetwork.securityEnabled);
                            wlanAvailableNetwork.IsHidden = isHidden;
                            wlanAvailableNetwork.HasProfile = !string.IsNullOrEmpty(availableNetwork.profileName);
                            // Connection is matched by profile name, so an entry without a profile
                            // is never marked connected.
                            if (connectedProfile != null && connectedProfile.Equals(availableNetwork.profileName))
                            {
                                wlanAvailableNetwork.IsConnected = true;
                            }

                            // Profile flags are compared with ==, so each of the three properties
                            // is true only when the flags equal exactly that single value; with no
                            // matching profile all stay false.
                            if (GetProfileInfo(adapter, out var profileInfo, availableNetwork.profileName))
                            {
                                wlanAvailableNetwork.IsAllUserProfile = profileInfo.profileFlags == Wlan.WlanProfileFlags.AllUser;
                                wlanAvailableNetwork.HasProfileGroupPolicy = profileInfo.profileFlags == Wlan.WlanProfileFlags.GroupPolicy;
                                wlanAvailableNetwork.IsUserProfile = profileInfo.profileFlags == Wlan.WlanProfileFlags.User;
                            }

                            resultList.Add(wlanAvailableNetwork);
                        }
                    }

                    return resultList;
                }
                catch (WifiAdapterNotFoundException wifiAdapterNotFoundException)
                {
                    Logger.Error(wifiAdapterNotFoundException);
                    return new List<WlanInfo>();
                }
            }
        }

        /// <summary>
        /// Linear search of the interface's profiles for an exact, case-sensitive name; returns the
        /// first match, or false with a default struct when none matches.
        /// </summary>
        private bool GetProfileInfo(WlanClient.WlanInterface iFaceWlanInterface, out Wlan.WlanProfileInfo profileInfoFound, string profileName)
        {
            profileInfoFound = default(Wlan.WlanProfileInfo);
            foreach (Wlan.WlanProfileInfo profileInfo in iFaceWlanInterface.GetProfiles())
            {
                if (profileInfo.profileName.Equals(profileName))
                {
                    profileInfoFound = profileInfo;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the available wifi networks, one entry per SSID.
        /// Networks with an existing profile are preferred.
        /// </summary>
        /// <returns></returns>
        public List<WlanInfo> GetWlanSortedInfos()
        {
            lock (_lockConnect)
            {
                // OrderByDescending is a stable sort, so entries with a profile come first and
                // each group keeps scan order; the first entry seen for an SSID wins. Example: [A
                // without profile, B without profile, A with profile] sorts to [A with, A without,
                // B] and yields [A with, B].
                var unsortedWlans = GetWlanInfos().OrderByDescending(x => x.HasProfile).ToList();
                var resultList = new List<WlanInfo>();
                var seenSsid = new HashSet<string>();
                foreach (var value in unsortedWlans)
                {
                    if (!seenSsid.Contains(value.Ssid))
                    {
                        resultList.Add(value);
                    }
                    seenSsid.Add(value.Ssid);
                }

                return resultList;
            }
        }

        /// <summary>
        /// Requests a new scan on the adapter in any mode, including Off; results are read by later
        /// GetWlanInfos calls.
        /// </summary>
        public void Scan()
        {
            lock (_lockConnect)
            {
                GetApiWlanInterfaceByName(_wifiAdapterName).Scan();
            }
        }

        /// <summary>
        /// Attaches or detaches the connection and general notification handlers on the current
        /// interface; only Connect calls it, with true before an attempt and false afterwards.
        /// </summary>
        private void RegisterWlanListener(bool register = true)
        {
            var wlanClientInterface = GetApiWlanInterfaceByName(_wifiAdapterName);
            if (register)
            {
                wlanClientInterface.WlanConnectionNotification += ConnectionChangeHandler;
                wlanClientInterface.WlanNotification += OnWlanNotification;
            }
            else
            {
                wlanClientInterface.WlanConnectionNotification -= ConnectionChangeHandler;
                wlanClientInterface.WlanNotification -= OnWlanNotification;
            }
        }

        /// <summary>
        /// SetOperationMode always detaches first and attaches again only for AccessPoint, so the
        /// handlers are never attached twice; removing a handler that is not attached has no
        /// effect.
        /// </summary>
        private void RegisterAccessPointListener(bool register = true)
        {
            if (register)
            {
                VirtualRouterManager.HostedNetworkStarted += VirtualRouterManagerOnHostedNetworkStarted;
                VirtualRouterManager.HostedNetworkStopped += VirtualRouterManagerOnHostedNetworkStopped;
                VirtualRouterManager.HostedNetworkAvailable += VirtualRouterManagerOnHostedNetworkAvailable;
            }
            else
            {
                VirtualRouterManager.HostedNetworkStarted -= VirtualRouterManagerOnHostedNetworkStarted;
                VirtualRouterManager.HostedNetworkStopped -= VirtualRouterManagerOnHostedNetworkStopped;
                VirtualRouterManager.HostedNetworkAvailable -= VirtualRouterManagerOnHostedNetworkAvailable;
            }
        }

        /// <summary>
        /// Updated by the hosted-network event handlers and set to Stopped when SetOperationMode
        /// enters AccessPoint.
        /// </summary>
        public WifiHostedNetworkState HostedNetworkState { get; set; }


        private void VirtualRouterManagerOnHostedNetworkStopped(object sender, EventArgs e)
        {
            HostedNetworkState = WifiHostedNetworkState.Stopped;
        }

        private void VirtualRouterManagerOnHostedNetworkStarted(object sender, EventArgs e)
        {
            HostedNetworkState = WifiHostedNetworkState.Started;
        }

        private void VirtualRouterManagerOnHostedNetworkAvailable(object sender, EventArgs e)
        {
            HostedNetworkState = WifiHostedNetworkState.Available;
        }

        void OnWlanNotification(Wlan.WlanNotificationData notifydata)
        {
            System.Console.WriteLine(notifydata.notificationSource);
            if (notifydata.notificationSource == Wlan.WlanNotificationSource.All)
            {
                System.Console.WriteLine(notifydata.notificationSource);
            }
        }

        //handler for monitoring connection state change
        public void ConnectionChangeHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            // Only ACM notifications are handled; all others are ignored and raise no event.
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            {
                WifiConnectionStateEventArgs wifiConnectionState;
                // Each ACM code builds the event argument and, except a successful completion,
                // sets CurrentWifiConnectionState; unlisted codes map to Unknown.
                switch ((Wlan.WlanNotificationCodeAcm)notifyData.notificationCode)
                {
                    case Wlan.WlanNotificationCodeAcm.ConnectionStart:
                        wifiConnectionState = new WifiConnectionStateEventArgs(
                            WifiConnectionState.Connecting);
                        CurrentWifiConnectionState = WifiConnectionState.Connecting;
                        break;
                    // Only a failed completion updates CurrentWifiConnectionState (to Error);
                    // otherwise Connect sets it after the wait.
                    // This releases the Connect wait for any completion, successful or not.
                    case Wlan.WlanNotificationCodeAcm.ConnectionComplete:
                        bool connectSucceeded = connNotifyData.wlanReasonCode == Wlan.WlanReasonCode.Success;
                        wifiConnectionState = new WifiConnectionStateEventArgs(
                            connectSucceeded ? WifiConnectionState.Connected : WifiConnectionState.Error);
                        if (!connectSucceeded)
                        {
                            CurrentWifiConnectionState = WifiConnectionState.Error;
                        }
                        _connectFinishedEvent.Set();
                        break;
                    case Wlan.WlanNotificationCodeAcm.Disconnecting:
                        wifiConnectionState = new WifiConnectionStateEventArgs(
                            WifiConnectionState.Disconnecting);
                        CurrentWifiConnectionState = WifiConnectionState.Disconnecting;
                        break;
                    case Wlan.WlanNotificationCodeAcm.Disconnected:
                        wifiConnectionState = new WifiConnectionStateEventArgs(
                            WifiConnectionState.Disconnected);
                        CurrentWifiConnectionState = WifiConnectionState.Disconnected;
                        break;
                    default:
                        wifiConnectionState = new WifiConnectionStateEventArgs(
                            WifiConnectionState.Unknown);
                        CurrentWifiConnectionState = WifiConnectionState.Unknown;
                        break;
                }

                // Raised after the state update, so subscribers reading the state see the new
                // value.
                OnConnectionStateEvent(wifiConnectionState);
            }
        }

        protected void OnConnectionStateEvent( WifiConnectionStateEventArgs e)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op.
            ConnectionStateEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Private wrapper over the volatile field, read and written by the connect methods and the
        /// notification handler.
        /// </summary>
        private WifiConnectionState CurrentWifiConnectionState
        {
            get => _currentWifiConnectionState;
            set => _currentWifiConnectionState = value;
        }
        /// <summary>
        /// Starts a connection without waiting for it; Connect waits on _connectFinishedEvent for
        /// the outcome. A network with a usable profile is joined by DisplayName, which
        /// GetWlanInfos set to the profile name; otherwise a profile is built, stored for all users
        /// and joined by SSID.
        /// </summary>
        public void TryConnect(WlanInfo wlanInfo, Func<string> getPassword)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                var wlanInterface = GetApiWlanInterfaceByName(_wifiAdapterName);
                if (wlanInfo.HasProfile && !wlanInfo.UseGivenProfile)
                {
                    wlanInterface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, wlanInfo.DisplayName);
                }
                else
                {
                    // getPassword is called here even for a network without security.
                    string password = getPassword();
                    string profileXml = wlanInfo.GetProfileXml(password);
                    // The reason string is discarded. A rejected profile ends the attempt as a
                    // failed connect does: state Error, the event raised and the wait in Connect
                    // released.
                    WlanClient.GetStringForReasonCode(wlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true, out var reasonCode));
                    if (reasonCode != Wlan.WlanReasonCode.Success)
                    {
                        CurrentWifiConnectionState = WifiConnectionState.Error;
                        OnConnectionStateEvent(new WifiConnectionStateEventArgs(WifiConnectionState.Error));
                        _connectFinishedEvent.Set();
                        return;
                    }
                    wlanInterface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, wlanInfo.Ssid);
                }
            }
        }

        /// <summary>
        /// Synchronously connects to given `wlanInfo` while calling `getPassword` and using given`wlanInfo` if method requires it
        /// By "given" means a wlanInfo from Scan() result. Will return if connection is finishd  (successfully or not)
        /// </summary>
        /// <param name="wlanInfo"></param>
        /// <param name="passwordFunc"></param>
        /// <returns>True if connected successfully</returns>
        public bool ConnectSync(WlanInfo wlanInfo, [AllowNull] Func<string> passwordFunc, out string reason)
        {
            // Unlike Connect, this blocks in ConnectSynchronously and uses neither the
            // notification handlers nor _connectFinishedEvent; the final state is Connected or
            // Disconnected, and reason stays empty unless a profile had to be set.
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                var wlanInterface = GetApiWlanInterfaceByName(_wifiAdapterName);
                reason = string.Empty;
                CurrentWifiConnectionState = WifiConnectionState.Unknown;
                // For a network with a profile, DisplayName is that profile name.
                string profileNameToConnect = wlanInfo.DisplayName;
                //If we don't have a profile for this network or caller want to use given wlInfo, we need to create it
                bool noExistingProfile = !wlanInfo.HasProfile || wlanInfo.UseGivenProfile;
                if (noExistingProfile)
                {
                    profileNameToConnect = wlanInfo.Ssid;
                    string password = string.Empty;
                    // Only secured networks ask for a password; an open network gets an empty
                    // string, and a missing passwordFunc gives null.
                    if (wlanInfo.SecurityEnabled)
                    {
                        // password must be provided
                        password = passwordFunc != null ? passwordFunc.Invoke() : null;
                    }

                    var profileXml = wlanInfo.GetProfileXml(password);
                    reason = WlanClient.GetStringForReasonCode(wlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser,
                        profileXml, true, out var reasonCode));
                    // A rejected profile returns false with the reason text and state Error,
                    // without attempting to connect.
                    if (reasonCode != Wlan.WlanReasonCode.Success)
                    {
                        CurrentWifiConnectionState = WifiConnectionState.Error;
                        return false;
                    }
                }

                // Timeout in milliseconds: 60 seconds * 1000 = 60000 with the default.
                var result = wlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any,
                    profileNameToConnect, _connectTimeoutInSeconds * 1000);
                // A failed or timed-out attempt is recorded as Disconnected, not Error.
                CurrentWifiConnectionState = result ? WifiConnectionState.Connected : WifiConnectionState.Disconnected;

                return result;
            }
        }

        /// <summary>
        /// connect via existing profile (will fail if profile not exists - no password required)
        /// </summary>
        /// <param name="networkOrProfileName"></param>
        /// <param name="getPassword"></param>
        /// <returns></returns>
        public bool ConnectSync(string networkOrProfileName, [AllowNull] Func<string> getPassword)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                // Looks the network up by exact DisplayName in a fresh GetWlanInfos list, so only
                // a connectable network from the latest scan can be joined; no match returns
                // false.
                WlanInfo networkInfoToConnect = GetWlanInfos().FirstOrDefault(o => o.DisplayName.Equals(networkOrProfileName));
                if (networkInfoToConnect == null)
                {
                    return false;
                }

                // The reason text is discarded.
                return ConnectSync(networkInfoToConnect, getPassword, out _);
            }
        }

        /// <summary>
        /// connect via existing profile (will fail if profile not exists - no password required)
        /// </summary>
        /// <returns>true, if connected successfully</returns>
        public bool ConnectSync(string networkOrProfileName)
        {
            // No password function is passed, so a secured network without a profile gets a null
            // password.
            return ConnectSync(networkOrProfileName, null);
        }
        

        /// <summary>
        /// Switches the radio without a mode check; a Win32Exception gives false, while a missing
        /// adapter surfaces as WifiAdapterNotFoundException.
        /// </summary>
        public bool SetRadioOn(bool on = true)
        {
            lock (_lockConnect)
            {
                try
                {
                    var radioState = on ? Wlan.Dot11RadioState.On : Wlan.Dot11RadioState.Off;
                    GetApiWlanInterfaceByName(_wifiAdapterName).SetRadioState(radioState);
                    return true;
                }
                catch (Win32Exception)
                {
                    // check operation required
                    return false;
                }
            }
        }

        /// <summary>
        /// Waits up to the timeout for a ConnectionComplete notification. A failed completion
        /// counts as Error.
        /// </summary>
        public WifiConnectionState Connect(WlanInfo wlanInfo, Func<string> password)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                // Subscribing before TryConnect lets the handler see the ConnectionComplete for
                // this attempt.
                RegisterWlanListener(true);
                // Reset is done before TryConnect, so an early completion is not lost.
                _connectFinishedEvent.Reset();
                // Clearing a previous Error keeps an old failure from turning this attempt into
                // Error.
                CurrentWifiConnectionState = WifiConnectionState.Unknown;
                TryConnect(wlanInfo, password);
                // Example: no completion within 60 s leaves finished false and the result is
                // Error; a successful completion leaves the state Connecting, not Error, so the
                // result is Connected.
                bool finished = _connectFinishedEvent.WaitOne(TimeSpan.FromSeconds(_connectTimeoutInSeconds));
                CurrentWifiConnectionState = finished && CurrentWifiConnectionState != WifiConnectionState.Error
                    ? WifiConnectionState.Connected
                    : WifiConnectionState.Error;
                // After this, notifications from the interface no longer reach
                // ConnectionChangeHandler until the next Connect.
                RegisterWlanListener(false);
                return CurrentWifiConnectionState;
            }
        }

        /// <summary>
        /// Disconnect current connected wifi.
        /// </summary>
        /// <returns>true, if disconnecting could be processed</returns>
        public bool Disconnect()
        {
            lock (_lockConnect)
            {
                // Requires Connect mode; SetOperationMode calls DisconnectAdapter directly to drop
                // the connection before entering AccessPoint.
                CheckOperationMode(WifiOperationMode.Connect);
                return DisconnectAdapter();
            }
        }

        #region intern methods

        /// <summary>
        /// Logs and returns false when the adapter is gone or the native call fails; it has no mode
        /// check, so it serves both Disconnect and SetOperationMode.
        /// </summary>
        private bool DisconnectAdapter()
        {
            lock (_lockConnect)
            {
                try
                {
                    GetApiWlanInterfaceByName(_wifiAdapterName).Disconnect();
                    return true;
                }
                catch (WifiAdapterNotFoundException wifiAdapterNotFoundException)
                {
                    Logger.Error(wifiAdapterNotFoundException);
                    return false;
                }
                catch
                    (Win32Exception exc)
                {
                    Logger.Error(exc);
                    //check operation when error and get error code
                    return false;
                }
            }
        }

        #endregion intern methods
        #region profiles
        /// <summary>
        /// Copies the XML of the profile whose name matches exactly, read from the configured
        /// adapter; profileXml stays empty and the result is false when no profile matches or
        /// reading raises a Win32Exception.
        /// </summary>
        public bool GetProfileXml(string interfaceName, string profileName, out string profileXml)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                var wlanInterface = GetApiWlanInterfaceByName(_wifiAdapterName);
                profileXml = string.Empty;
                foreach (Wlan.WlanProfileInfo profileInfo in wlanInterface.GetProfiles())
                {
                    try
                    {
                        if (profileName.Equals(profileInfo.profileName))
                        {
                            profileXml = wlanInterface.GetProfileXml(profileInfo.profileName);
                            return true;
                        }
                    }
                    catch (Win32Exception)
                    {
                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// DisplayName is the profile name only for networks that have one; for others it is the
        /// SSID or "Hidden Network".
        /// </summary>
        public bool DeleteProfile(WlanInfo wlanInfo)
        {
            lock (_lockConnect)
            {
                return DeleteProfile(wlanInfo.DisplayName);
            }
        }

        /// <summary>
        /// Requires Connect mode; a Win32Exception from the native delete gives false.
        /// </summary>
        public bool DeleteProfile(string profileName)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                var wlanInterface = GetApiWlanInterfaceByName(_wifiAdapterName);
                try
                {
                    wlanInterface.DeleteProfile(profileName);
                    return true;
                }

                catch
                    (Win32Exception)
                {
                    // check operation required
                    return false;
                }
            }
        }
        #endregion profiles
        #region OperationMode

        /// <summary>
        /// Returns true when the adapter ends in the requested mode. Asking for the current mode
        /// only re-applies the hardware enable (any mode but Off) or disable.
        /// </summary>
        public bool SetOperationMode(WifiOperationMode destinationMode)
        {
            lock (_lockConnect)
            {
                if (_wifiOperationMode == destinationMode)
                {
                    TryEnableHardwareDevice(destinationMode != WifiOperationMode.Off);
                    return true;
                }

                
                // Access-point handlers are detached before every change and reattached only when
                // entering AccessPoint.
                RegisterAccessPointListener(false);
                switch (destinationMode)
                {
                    case WifiOperationMode.AccessPoint:
                        TryEnableHardwareDevice();
                        // Any client connection is dropped before the adapter serves as access
                        // point; a failure here is only logged.
                        DisconnectAdapter();
                        _wifiOperationMode = WifiOperationMode.AccessPoint;
                        // Entering AccessPoint does not start the hosted network; that is left to
                        // StartHostedNetwork.
                        HostedNetworkState = WifiHostedNetworkState.Stopped;
                        RegisterAccessPointListener(true);
                        break;
                    case WifiOperationMode.Connect:
                        TryEnableHardwareDevice();
                        if (VirtualRouterManager.IsHostedNetworkStarted)
                        {
                            VirtualRouterManager.StopHostedNetwork();
                            // If the hosted network still runs after the stop request, the mode
                            // stays unchanged and false is returned, with the access-point
                            // handlers left detached.
                            if (VirtualRouterManager.IsHostedNetworkStarted)
                            {
                                return false;
                            }
                        }

                        _wifiOperationMode = WifiOperationMode.Connect;
                        break;
                    case WifiOperationMode.Off:
                        if (VirtualRouterManager.IsHostedNetworkStarted)
                        {
                            // Unlike the Connect case, the hosted network is not re-checked after
                            // stopping.
                            VirtualRouterManager.StopHostedNetwork();
                        }
                        _wifiOperationMode = WifiOperationMode.Off;
                        // The hardware is disabled last, after the hosted network is stopped and
                        // the mode set.
                        TryEnableHardwareDevice( false );
                        break;
                }

                // A destination the switch does not handle leaves the mode unchanged, so the
                // result is false.
                return _wifiOperationMode == destinationMode;
            }
        }

        /// <summary>
        /// Does nothing without a hardware id; otherwise enables or disables the device and stores
        /// the returned value in IsAdapterAvailable.
        /// </summary>
        private void TryEnableHardwareDevice( bool enable = true)
        {
            if (!string.IsNullOrEmpty(_wifiAdapterHardwareId))
            {
                IsAdapterAvailable = EnableDisableHwDevice(enable);
            }
        }

        /// <summary>
        /// Selects devices whose id string, with trailing NULs removed, contains the configured
        /// hardware id as a substring; null strings never match.
        /// </summary>
        public bool EnableDisableHwDevice( bool enable = true)
        {
            return EnableDisableHwDeviceUtil.EnableDevice(
                (s) =>
                {
                    return s != null && s.TrimEnd('\0').Contains(_wifiAdapterHardwareId);
                }, enable);
        }
        #endregion
        #region Helper
        /// <summary>
        /// With a hardware id, only the device existence check decides and adapterNameUsed stays
        /// empty. Otherwise an empty name accepts the first WLAN interface and reports its name,
        /// and a given name must match an interface exactly. Example: no hardware id, empty name
        /// and one interface return true with that interface's name.
        /// </summary>
        public bool CheckIfConfiguredAdapterIsAvailable( string givenAdapterName, out string adapterNameUsed )
        {
            adapterNameUsed = string.Empty;
            if (!string.IsNullOrEmpty(_wifiAdapterHardwareId))
            {
                return EnableDisableHwDeviceUtil.CheckDeviceExists(
                    s =>
                    {
                        var trimmed = s?.TrimEnd('\0');
                        return trimmed != null && trimmed.Contains(_wifiAdapterHardwareId);
                    });
            }

            if (string.IsNullOrEmpty(givenAdapterName))
            {
                if (WlanClient.Interfaces.Length > 0)
                {
                    adapterNameUsed = WlanClient.Interfaces[0].InterfaceName;
                    return true;
                }
                return false;
            }

            foreach (WlanClient.WlanInterface wlanIface in WlanClient.Interfaces)
            {
                if (givenAdapterName.Equals(wlanIface.InterfaceName))
                {
                    adapterNameUsed = givenAdapterName;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive name match first; otherwise logs and falls back to the first
        /// interface, so a wrong or empty name still works while any adapter exists. Throws
        /// WifiAdapterNotFoundException only when there are no interfaces.
        /// </summary>
        private WlanClient.WlanInterface GetApiWlanInterfaceByName(string interfaceName)
        {
            foreach (WlanClient.WlanInterface wlanIface in WlanClient.Interfaces)
            {
                if (interfaceName.Equals(wlanIface.InterfaceName))
                {
                    return wlanIface;
                }
            }

            if (WlanClient.Interfaces.Length > 0)
            {
                Logger.Information("Fallback WIFI Interface ! Configured WIFI Interface name: " +
                                   interfaceName + " not found. Current used WIFI Interface: " +
                                   WlanClient.Interfaces[0].InterfaceName, false);
                return WlanClient.Interfaces[0];
            }

            throw new WifiAdapterNotFoundException("Adapter Name=" + interfaceName + " not found (was probably removed in the meantime)");
        }

        /// <summary>
        /// Lists interface names in the order the client reports them, regardless of mode.
        /// </summary>
        public List<string> GetWifiAdapters()
        {
            var wifiAdapters = new List<string>();
            foreach (WlanClient.WlanInterface iface in WlanClient.Interfaces)
            {
                wifiAdapters.Add(iface.InterfaceName);
            }

            return wifiAdapters;
        }

        /// <summary>
        /// Decodes only the first SSIDLength bytes as ASCII; bytes above 127 become '?', and a
        /// length of 0 gives an empty string.
        /// </summary>
        public static string GetStringForSsid(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }
        #endregion

        /// <summary>
        /// The access-point members check for AccessPoint mode but, unlike the client operations,
        /// do not take _lockConnect.
        /// </summary>
        public void SetConnectionSettings(string networkName, int maxNumberOfPeers)
        {
            CheckOperationMode(WifiOperationMode.AccessPoint);
            VirtualRouterManager.SetConnectionSettings(networkName, maxNumberOfPeers);
        }

        public void SetPassword(string password)
        {
            CheckOperationMode(WifiOperationMode.AccessPoint);
            VirtualRouterManager.SetSecondaryKey(password);
        }
        public void QueryConnectionSettings(out string ssid, out int maxNumberOfPeers)
        {
            CheckOperationMode(WifiOperationMode.AccessPoint);
            VirtualRouterManager.QueryConnectionSettings(out ssid, out maxNumberOfPeers);
        }

        public void StartHostedNetwork()
        {
            CheckOperationMode(WifiOperationMode.AccessPoint);
            VirtualRouterManager.StartHostedNetwork();
        }

        public void StopHostedNetwork()
        {
            CheckOperationMode(WifiOperationMode.AccessPoint);
            VirtualRouterManager.StopHostedNetwork();
        }

        /// <summary>
        /// No mode check; reading it creates the VirtualRouterManager on first use.
        /// </summary>
        public bool IsHostedNetworkStarted => VirtualRouterManager.IsHostedNetworkStarted;
    }
}
