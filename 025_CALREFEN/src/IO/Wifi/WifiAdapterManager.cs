/*
 * Drives one Wi-Fi adapter in one of three operation modes: Connect (client), AccessPoint (hosted
 * network through VirtualRouterManager) and Off. Initialize checks that the adapter exists and
 * switches to the requested mode. After that, most public calls first pass CheckOperationMode for
 * their mode and then run under _lockConnect, so adapter work is done one call at a time.
 * Interfaces are looked up by the configured name, and the first interface is used when that name
 * is not found. Connect registers for WLAN notifications, starts an attempt and waits on
 * _connectFinishedEvent, which ConnectionChangeHandler or a rejected profile sets; ConnectSync
 * uses the wrapper's blocking connect instead. When a hardware id is given, mode changes also
 * enable or disable the device.
 */
using CALREFEN.Common.Logging;
using CALREFEN.IO.Wifi.API;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace CALREFEN.IO.Wifi
{
    internal class WifiAdapterManager : IWifiAdapterManager
    {
        /// <summary>
        /// Serializes adapter operations. C# lock is reentrant on the same thread, so Disconnect
        /// can call DisconnectAdapter and ConnectSync(string) can call GetWlanInfos while already
        /// holding it. ConnectionChangeHandler does not take it, so notifications still get through
        /// while Connect waits inside the lock.
        /// </summary>
        private readonly object _lockConnect = new object();
        /// <summary>
        /// Guards only the lazy creation of the WLAN client.
        /// </summary>
        private readonly object _lockClient = new object();
        /// <summary>
        /// Stays empty with the two-argument constructor. In that case device enable/disable is
        /// skipped and availability is judged by interface names.
        /// </summary>
        private readonly string _wifiAdapterHardwareId = string.Empty;

        public WifiAdapterManager(string wifiAdapterName, WifiOperationMode wifiOperationMode)
        {
            Initialize(wifiAdapterName, wifiOperationMode);
        }

        /// <summary>
        /// The hardware id is assigned before Initialize because the availability check and
        /// SetOperationMode's TryEnableHardwareDevice both read it.
        /// </summary>
        public WifiAdapterManager(string adapterName, WifiOperationMode wifiOperationModeAdapter, string wifiAdapterHardwareId)
        {
            _wifiAdapterHardwareId = wifiAdapterHardwareId;
            Initialize(adapterName, wifiOperationModeAdapter);
        }

        private void Initialize(string wifiAdapterName, WifiOperationMode wifiOperationMode)
        {
            _wifiAdapterName = wifiAdapterName;

            try
            {
                string usedWifiAdapterName;
                // The adapter name found here is discarded. _wifiAdapterName keeps the given name,
                // and later lookups fall back to the first interface if that name does not match.
                IsAdapterAvailable = CheckIfConfiguredAdapterIsAvailable(wifiAdapterName, out usedWifiAdapterName);

                if (IsAdapterAvailable)
                {
                    // _wifiOperationMode still holds its default value here. If the requested mode
                    // equals it, SetOperationMode only toggles the hardware device and returns
                    // true.
                    SetOperationMode(wifiOperationMode);
                    CurrentWifiConnectionState = WifiConnectionState.Unknown;
                }
            }
            catch (WifiAdapterNotFoundException e)
            {
                Logger.Error(e);
            }
            catch (EnableDisableHwDeviceException e)
            {
                Logger.Error(e);
            }

            // Runs whether or not the adapter was found, so the event and timeout always exist.
            // The 60 s timeout is used by Connect's WaitOne and, as 60000 ms, by ConnectSync.
            _connectTimeoutInSeconds = 60;
            _connectFinishedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Also overwritten by TryEnableHardwareDevice with the result of each enable or disable.
        /// </summary>
        public bool IsAdapterAvailable { get; set; }


        /// <summary>
        /// Created once on first use. The null-coalescing assignment returns either the existing
        /// client or the newly stored one, and _lockClient keeps two threads from both creating it.
        /// </summary>
        private API.WlanClient WlanClient
        {
            get
            {
                lock (_lockClient)
                {
                    return _wlanClient ?? (_wlanClient = new API.WlanClient());
                }
            }
        }

        /// <summary>
        /// Created lazily without any lock.
        /// </summary>
        private VirtualRouterManager VirtualRouterManager
        {
            get { return _virtualRouterManager ?? (_virtualRouterManager = new VirtualRouterManager()); }
        }

        /// <summary>
        /// Throws InvalidOperationModeException naming both modes, for example "Current Mode:Off,
        /// Expected Mode:Connect".
        /// </summary>
        private void CheckOperationMode(WifiOperationMode mode)
        {
            if (_wifiOperationMode != mode)
            {
                throw new InvalidOperationModeException(string.Format("Current Mode:{0}, Expected Mode:{1}", _wifiOperationMode, mode));
            }
        }

        /// <summary>
        /// In Off mode the snapshot is built without touching the WLAN client. In other modes the
        /// interface lookup can throw WifiAdapterNotFoundException, which is not caught here.
        /// Hosted network status is read from VirtualRouterManager in every mode except Off.
        /// </summary>
        public WifiAdapterInfo State
        {
            get
            {
                lock (_lockConnect)
                {
                    if (_wifiOperationMode == WifiOperationMode.Off)
                    {
                        return new WifiAdapterInfo { WifiOperationMode = WifiOperationMode.Off, AdapterName = _wifiAdapterName, IsConnected = false, IsHostedNetworkStarted = false };
                    }

                    API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                    Wlan.WlanInterfaceState isState = wlanIface.InterfaceState;
                    WifiAdapterInfo info = new WifiAdapterInfo();
                    info.AdapterName = _wifiAdapterName;
                    info.IsConnected = isState == Wlan.WlanInterfaceState.Connected;

                    if (info.IsConnected)
                    {
                        Wlan.WlanConnectionAttributes conAttr = wlanIface.CurrentConnection;
                        info.ProfileName = conAttr.profileName;
                    }
                    else
                    {
                        info.ProfileName = string.Empty;
                    }

                    info.IsHostedNetworkStarted = IsHostedNetworkStarted;
                    info.WifiOperationMode = _wifiOperationMode;
                    return info;
                }
            }
        }

        /// <summary>
        /// Returns one entry per connectable network in the available list. The list is empty in
        /// Off mode or when no interface exists.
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
                    List<WlanInfo> listResult = new List<WlanInfo>();
                    API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                    Wlan.WlanInterfaceState isState = wlanIface.InterfaceState;
                    // Stays null when not connected, so no entry gets IsConnected.
                    string profileNameConnected = null;
                    if (isState == Wlan.WlanInterfaceState.Connected)
                    {
                        profileNameConnected = wlanIface.CurrentConnection.profileName;
                    }

                    Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles);
                    foreach (Wlan.WlanAvailableNetwork network in networks)
                    {
                        string ssid = GetStringForSsid(network.dot11Ssid);
                        // The profile name is preferred over the SSID. A name that is empty after
                        // trimming NULs becomes "Hidden Network" with IsHidden set. For example,
                        // SSIDLength 0 gives ssid "", no profile gives name "", and so the entry
                        // is shown as "Hidden Network".
                        string name = string.IsNullOrEmpty(network.profileName) ? ssid : network.profileName;
                        bool isNameSetToDefault = string.IsNullOrEmpty(name.Trim('\0'));
                        name = isNameSetToDefault ? "Hidden Network" : name;

                        if (network.networkConnectable)
                        {
                            WlanInfo wlanInfo = new WlanInfo(wlanIface.InterfaceName, ssid, name, network.wlanSignalQuality, network.securityEnabled);
                            wlanInfo.IsHidden = isNameSetToDefault;
                            // HasProfile depends only on the network reporting a profile name, so
                            // an entry listed under its SSID has no stored profile.
                            wlanInfo.HasProfile = !string.IsNullOrEmpty(network.profileName);

                            if (profileNameConnected != null && profileNameConnected.Equals(network.profileName))
                            {
                                wlanInfo.IsConnected = true;
                            }

                            Wlan.WlanProfileInfo wlanProfileInfo;
                            // The full profile list is fetched again for each connectable network.
                            if (GetProfileInfo(wlanIface, out wlanProfileInfo, network.profileName))
                            {
                                // Each flag is compared with ==, so at most one of the three
                                // becomes true, and only when profileFlags holds exactly that
                                // single value.
                                wlanInfo.IsAllUserProfile = wlanProfileInfo.profileFlags == Wlan.WlanProfileFlags.AllUser;
                                wlanInfo.HasProfileGroupPolicy = wlanProfileInfo.profileFlags == Wlan.WlanProfileFlags.GroupPolicy;
                                wlanInfo.IsUserProfile = wlanProfileInfo.profileFlags == Wlan.WlanProfileFlags.User;
                            }

                            listResult.Add(wlanInfo);
                        }
                    }

                    return listResult;
                }
                catch (WifiAdapterNotFoundException x)
                {
                    Logger.Error(x);
                    return new List<WlanInfo>();
                }
            }
        }

        /// <summary>
        /// Linear search for the first profile whose name equals profileName exactly. It returns
        /// false and a default struct when no profile matches.
        /// </summary>
        private bool GetProfileInfo(API.WlanClient.WlanInterface iFaceWlanInterface, out Wlan.WlanProfileInfo profileInfoFound, string profileName)
        {
            profileInfoFound = new Wlan.WlanProfileInfo();
            Wlan.WlanProfileInfo[] profiles = iFaceWlanInterface.GetProfiles();
            foreach (Wlan.WlanProfileInfo wlanProfileInfo in profiles)
            {
                if (wlanProfileInfo.profileName.Equals(profileName))
                {
                    profileInfoFound = wlanProfileInfo;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts entries that have a stored profile first, then keeps the first entry per SSID.
        /// OrderByDescending is stable, so [A(no profile), A(profile), B] sorts to [A(profile),
        /// A(no profile), B] and yields [A(profile), B].
        /// </summary>
        public List<WlanInfo> GetWlanSortedInfos()
        {
            lock (_lockConnect)
            {
                List<WlanInfo> sortedList = GetWlanInfos().OrderByDescending(x => x.HasProfile).ToList();
                List<WlanInfo> result = new List<WlanInfo>();
                HashSet<string> foundNames = new HashSet<string>();
                foreach (WlanInfo sorted in sortedList)
                {
                    if (!foundNames.Contains(sorted.Ssid))
                    {
                        result.Add(sorted);
                    }

                    foundNames.Add(sorted.Ssid);
                }

                return result;
            }
        }

        /// <summary>
        /// No mode check, so a scan can be requested in any mode.
        /// </summary>
        public void Scan()
        {
            lock (_lockConnect)
            {
                API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                wlanIface.Scan();
            }
        }

        /// <summary>
        /// Resolves the interface again on each call. Connect pairs a register with an unregister
        /// around one attempt; an unpaired register would add the handlers a second time.
        /// </summary>
        private void RegisterWlanListener(bool register = true)
        {
            API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
            if (register)
            {
                wlanIface.WlanConnectionNotification += ConnectionChangeHandler;
                wlanIface.WlanNotification += OnWlanNotification;
            }
            else
            {
                wlanIface.WlanConnectionNotification -= ConnectionChangeHandler;
                wlanIface.WlanNotification -= OnWlanNotification;
            }
        }

        /// <summary>
        /// SetOperationMode always unregisters first and registers again only when entering
        /// AccessPoint, so the handlers are never attached twice. Removing handlers that were never
        /// added has no effect.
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
        /// Updated by the three router event handlers below. SetOperationMode sets it to Stopped on
        /// entering AccessPoint.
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

        private void OnWlanNotification(Wlan.WlanNotificationData notifydata)
        {
            Console.WriteLine(notifydata.notificationSource);
            if (notifydata.notificationSource == Wlan.WlanNotificationSource.All)
            {
                Console.WriteLine(notifydata.notificationSource);
            }
        }

        /// <summary>
        /// Only ACM notifications are handled. Only a failed ConnectionComplete updates
        /// CurrentWifiConnectionState (to Error); otherwise Connect sets it after the wait ends.
        /// </summary>
        public void ConnectionChangeHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            WifiConnectionStateEventArgs args;
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            {
                // The notification code is cast only after checking that the source is ACM, so it
                // is read as an ACM code.
                Wlan.WlanNotificationCodeAcm notificationCodeAcm = (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode;

                switch (notificationCodeAcm)
                {
                    case Wlan.WlanNotificationCodeAcm.ConnectionStart:
                        args = new WifiConnectionStateEventArgs(WifiConnectionState.Connecting);
                        CurrentWifiConnectionState = WifiConnectionState.Connecting;
                        break;
                    case Wlan.WlanNotificationCodeAcm.ConnectionComplete:
                        bool connectSucceeded = connNotifyData.wlanReasonCode == Wlan.WlanReasonCode.Success;
                        args = new WifiConnectionStateEventArgs(connectSucceeded ? WifiConnectionState.Connected : WifiConnectionState.Error);
                        if (!connectSucceeded)
                            CurrentWifiConnectionState = WifiConnectionState.Error;
                        // Releases Connect's WaitOne for success and failure alike.
                        _connectFinishedEvent.Set();
                        break;
                    case Wlan.WlanNotificationCodeAcm.Disconnecting:
                        args = new WifiConnectionStateEventArgs(WifiConnectionState.Disconnecting);
                        CurrentWifiConnectionState = WifiConnectionState.Disconnecting;
                        break;
                    case Wlan.WlanNotificationCodeAcm.Disconnected:
                        args = new WifiConnectionStateEventArgs(WifiConnectionState.Disconnected);
                        CurrentWifiConnectionState = WifiConnectionState.Disconnected;
                        break;
                    default:
                        args = new WifiConnectionStateEventArgs(WifiConnectionState.Unknown);
                        CurrentWifiConnectionState = WifiConnectionState.Unknown;
                        break;
                }

                // Raised for every ACM code, including Unknown for codes not listed above.
                OnConnectionStateEvent(args);
            }
        }

        protected void OnConnectionStateEvent(WifiConnectionStateEventArgs e)
        {
            // The null-conditional call makes having no subscribers a no-op.
            ConnectionStateEvent?.Invoke(this, e);
        }

        public event ConnectionStateHandler ConnectionStateEvent;

        /// <summary>
        /// Backed by a volatile field because ConnectionChangeHandler writes it and Connect reads
        /// it after its wait.
        /// </summary>
        private WifiConnectionState CurrentWifiConnectionState
        {
            get { return _currentWifiConnectionState; }
            set { _currentWifiConnectionState = value; }
        }

        /// <summary>
        /// Only starts the attempt and does not wait for the outcome; Connect does the waiting on
        /// _connectFinishedEvent. If the lock is already held by Connect on this thread, reentrancy
        /// lets this call proceed.
        /// </summary>
        public void TryConnect(WlanInfo wlanInfo, Func<string> getPassword)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                // A stored profile that is not overridden is used by its DisplayName. Otherwise an
                // all-user profile is written from the password and the connect uses Ssid as the
                // profile name.
                if (wlanInfo.HasProfile && !wlanInfo.UseGivenProfile)
                {
                    wlanIface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, wlanInfo.DisplayName);
                }
                else
                {
                    // getPassword is always invoked on this path, even for open networks, and must
                    // not be null.
                    string password = getPassword();
                    string profileXml = wlanInfo.GetProfileXml(password);

                    Wlan.WlanReasonCode reasonCode;
                    // The result of SetProfile is converted to text and then discarded. A rejected
                    // profile ends the attempt as a failed connect does: state Error, the event
                    // raised and the wait in Connect released.
                    API.WlanClient.GetStringForReasonCode(wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true, out reasonCode));
                    if (reasonCode != Wlan.WlanReasonCode.Success)
                    {
                        CurrentWifiConnectionState = WifiConnectionState.Error;
                        OnConnectionStateEvent(new WifiConnectionStateEventArgs(WifiConnectionState.Error));
                        _connectFinishedEvent.Set();
                        return;
                    }

                    wlanIface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, wlanInfo.Ssid);
                }
            }
        }

        /// <summary>
        /// Blocks for at most the 60 s timeout. reason is filled only when a profile is written;
        /// otherwise it stays empty.
        /// </summary>
        public bool ConnectSync(WlanInfo wlanInfo, Func<string> passwordFunc, out string reason)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                reason = string.Empty;
                CurrentWifiConnectionState = WifiConnectionState.Unknown;
                string ssidOrFriendlyName = wlanInfo.DisplayName;
                if (!wlanInfo.HasProfile || wlanInfo.UseGivenProfile)
                {
                    ssidOrFriendlyName = wlanInfo.Ssid;
                    string password = string.Empty;
                    if (wlanInfo.SecurityEnabled)
                    {
                        // A null passwordFunc gives a null password for a secured network. Open
                        // networks get an empty string.
                        password = passwordFunc != null ? passwordFunc.Invoke() : null;
                    }

                    string profileXml = wlanInfo.GetProfileXml(password);

                    Wlan.WlanReasonCode reasonCode;
                    Wlan.WlanReasonCode setProfileResult = wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true, out reasonCode);
                    // reason is the text of SetProfile's return value, but success is judged from
                    // the out reasonCode.
                    reason = API.WlanClient.GetStringForReasonCode(setProfileResult);

                    if (reasonCode != Wlan.WlanReasonCode.Success)
                    {
                        CurrentWifiConnectionState = WifiConnectionState.Error;
                        return false;
                    }
                }

                // 60 s × 1000 = 60000 ms. The final state is set only from this boolean.
                bool success = wlanIface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssidOrFriendlyName, _connectTimeoutInSeconds * 1000);

                CurrentWifiConnectionState = success ? WifiConnectionState.Connected : WifiConnectionState.Error;
                return success;
            }
        }

        /// <summary>
        /// Matches DisplayName exactly (profile name, SSID or "Hidden Network") against a fresh
        /// network list. It returns false when no entry matches, and the reason text is dropped.
        /// </summary>
        public bool ConnectSync(string networkOrProfileName, Func<string> getPassword)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                WlanInfo wlanInfo = GetWlanInfos().FirstOrDefault(o => o.DisplayName.Equals(networkOrProfileName));
                if (wlanInfo == null)
                {
                    return false;
                }

                string reason;
                return ConnectSync(wlanInfo, getPassword, out reason);
            }
        }

        /// <summary>
        /// Without a password function, a secured network that has no profile gets a null password.
        /// </summary>
        public bool ConnectSync(string networkOrProfileName)
        {
            return ConnectSync(networkOrProfileName, null);
        }

        /// <summary>
        /// No mode check. A Win32Exception yields false, but a missing adapter still throws
        /// WifiAdapterNotFoundException.
        /// </summary>
        public bool SetRadioOn(bool on = true)
        {
            lock (_lockConnect)
            {
                try
                {
                    Wlan.Dot11RadioState radioState = on ? Wlan.Dot11RadioState.On : Wlan.Dot11RadioState.Off;
                    API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                    wlanIface.SetRadioState(radioState);
                    return true;
                }
                catch (Win32Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Holds _lockConnect through the whole wait, so every other locked call blocks for up to
        /// 60 s. The order is register, reset, start, wait, map the state, unregister.
        /// </summary>
        public WifiConnectionState Connect(WlanInfo wlanInfo, Func<string> password)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                RegisterWlanListener();
                // Reset runs before TryConnect, so an early ConnectionComplete is not lost.
                _connectFinishedEvent.Reset();
                CurrentWifiConnectionState = WifiConnectionState.Unknown;
                TryConnect(wlanInfo, password);

                // Returns false when nothing calls Set within 60 s. The next line maps false to
                // ConnectTimeout. A true result maps to Error when the handler or TryConnect
                // recorded Error, and to Connected for any other state, including Disconnected.
                bool result = _connectFinishedEvent.WaitOne(TimeSpan.FromSeconds(_connectTimeoutInSeconds));

                // A failed completion counts as Error.
                CurrentWifiConnectionState = !result ? WifiConnectionState.ConnectTimeout : CurrentWifiConnectionState == WifiConnectionState.Error ? WifiConnectionState.Error : WifiConnectionState.Connected;
                // Detaches the handlers, so notifications after the attempt no longer change the
                // state or raise events.
                RegisterWlanListener(false);
                return CurrentWifiConnectionState;
            }
        }

        /// <summary>
        /// The mode check lives here; DisconnectAdapter has none, which lets SetOperationMode use
        /// it when switching to AccessPoint.
        /// </summary>
        public bool Disconnect()
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                return DisconnectAdapter();
            }
        }

        /// <summary>
        /// A missing adapter and Win32 failures are logged and turned into false.
        /// </summary>
        private bool DisconnectAdapter()
        {
            lock (_lockConnect)
            {
                try
                {
                    API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                    wlanIface.Disconnect();
                    return true;
                }
                catch (WifiAdapterNotFoundException e)
                {
                    Logger.Error(e);
                    return false;
                }
                catch (Win32Exception e)
                {
                    Logger.Error(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Searches the configured adapter's profiles for an exact name match. profileXml stays
        /// empty and the result is false when there is no match or reading the XML throws
        /// Win32Exception.
        /// </summary>
        public bool GetProfileXml(string interfaceName, string profileName, out string profileXml)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                profileXml = string.Empty;
                Wlan.WlanProfileInfo[] profiles = wlanIface.GetProfiles();
                foreach (Wlan.WlanProfileInfo wlanProfileInfo in profiles)
                {
                    try
                    {
                        if (profileName.Equals(wlanProfileInfo.profileName))
                        {
                            profileXml = wlanIface.GetProfileXml(wlanProfileInfo.profileName);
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
        /// Deletes the profile named by DisplayName, which is the profile name when the entry has
        /// one.
        /// </summary>
        public bool DeleteProfile(WlanInfo wlanInfo)

        {
            lock (_lockConnect)
            {
                return DeleteProfile(wlanInfo.DisplayName);
            }
        }

        /// <summary>
        /// The interface lookup sits outside the try, so a missing adapter throws; only a
        /// Win32Exception from the delete becomes false.
        /// </summary>
        public bool DeleteProfile(string profileName)
        {
            lock (_lockConnect)
            {
                CheckOperationMode(WifiOperationMode.Connect);
                API.WlanClient.WlanInterface wlanIface = GetApiWlanInterfaceByName(_wifiAdapterName);
                try
                {
                    wlanIface.DeleteProfile(profileName);
                    return true;
                }
                catch (Win32Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// If the mode is already the requested one, the device is only enabled (or disabled for
        /// Off) and the result is true. Otherwise the access point handlers are detached, the
        /// transition runs, and the result reports whether _wifiOperationMode reached the requested
        /// mode.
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

                RegisterAccessPointListener(false);
                switch (destinationMode)
                {
                    case WifiOperationMode.AccessPoint:
                        TryEnableHardwareDevice();
                        // Any client connection is dropped before hosting. The disconnect result
                        // is ignored.
                        DisconnectAdapter();
                        _wifiOperationMode = WifiOperationMode.AccessPoint;
                        HostedNetworkState = WifiHostedNetworkState.Stopped;
                        RegisterAccessPointListener();
                        break;
                    case WifiOperationMode.Connect:
                        TryEnableHardwareDevice();
                        if (VirtualRouterManager.IsHostedNetworkStarted)
                        {
                            VirtualRouterManager.StopHostedNetwork();
                            // If the hosted network is still running after the stop request, the
                            // call returns false and the mode stays unchanged.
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
                            VirtualRouterManager.StopHostedNetwork();
                        }

                        // The mode is set to Off before the device is disabled, so the result is
                        // true even if disabling fails. The disable result still lands in
                        // IsAdapterAvailable.
                        _wifiOperationMode = WifiOperationMode.Off;
                        TryEnableHardwareDevice(false);
                        break;
                }

                return _wifiOperationMode == destinationMode;
            }
        }

        /// <summary>
        /// Does nothing without a hardware id. Otherwise IsAdapterAvailable takes the utility's
        /// return value, for disabling as well as enabling.
        /// </summary>
        private void TryEnableHardwareDevice(bool enable = true)
        {
            if (!string.IsNullOrEmpty(_wifiAdapterHardwareId))
            {
                IsAdapterAvailable = EnableDisableHwDevice(enable);
            }
        }

        public bool EnableDisableHwDevice(bool enable = true)
        {
            // A device matches when its string, with trailing NULs trimmed, contains the hardware
            // id as a substring. Null strings never match.
            return EnableDisableHwDeviceUtil.EnableDevice((s => s != null && s.TrimEnd('\0').Contains(_wifiAdapterHardwareId)), enable);
        }

        /// <summary>
        /// With a hardware id, only the device's existence is checked and adapterNameUsed stays
        /// empty. Without a name, the first interface is used. Otherwise the result requires an
        /// interface with exactly that name.
        /// </summary>
        public bool CheckIfConfiguredAdapterIsAvailable(string givenAdapterName, out string adapterNameUsed)
        {
            adapterNameUsed = string.Empty;

            if (!string.IsNullOrEmpty(_wifiAdapterHardwareId))
            {
                return EnableDisableHwDeviceUtil.CheckDeviceExists((s => s != null && s.TrimEnd('\0').Contains(_wifiAdapterHardwareId)));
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

            foreach (API.WlanClient.WlanInterface wlanIface in WlanClient.Interfaces)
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
        /// Returns the exact name match, or else the first interface with an information log entry.
        /// For example, a configured "WLAN 2" with only "WLAN" present returns "WLAN". The method
        /// throws only when no interface exists at all.
        /// </summary>
        private API.WlanClient.WlanInterface GetApiWlanInterfaceByName(string interfaceName)
        {
            foreach (API.WlanClient.WlanInterface wlanIface in WlanClient.Interfaces)
            {
                if (interfaceName.Equals(wlanIface.InterfaceName))
                {
                    return wlanIface;
                }
            }

            if (WlanClient.Interfaces.Length > 0)
            {
                Logger.Information("Fallback WIFI Interface ! Configured WIFI Interface name: " + interfaceName + " not found. Current used WIFI Interface: " + WlanClient.Interfaces[0].InterfaceName, false);
                return WlanClient.Interfaces[0];
            }

            throw new WifiAdapterNotFoundException("Adapter Name=" + interfaceName + " not found (was probably removed in the meantime)");
        }

        /// <summary>
        /// Names are listed in the order the WLAN client reports its interfaces.
        /// </summary>
        public List<string> GetWifiAdapters()
        {
            List<string> resultAdapterList = new List<string>();
            API.WlanClient.WlanInterface[] interfaces = WlanClient.Interfaces;
            foreach (API.WlanClient.WlanInterface wlanInterface in interfaces)
            {
                resultAdapterList.Add(wlanInterface.InterfaceName);
            }

            return resultAdapterList;
        }

        /// <summary>
        /// Decodes the first SSIDLength bytes as ASCII. Bytes above 0x7F become '?' under
        /// Encoding.ASCII's default replacement.
        /// </summary>
        public static string GetStringForSsid(Wlan.Dot11Ssid ssid)
        {
            return System.Text.Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// This and the access point methods below check for AccessPoint mode and delegate to
        /// VirtualRouterManager without taking _lockConnect.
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
        /// Reads the router state in any mode; State and SetOperationMode rely on it.
        /// </summary>
        public bool IsHostedNetworkStarted => VirtualRouterManager.IsHostedNetworkStarted;

        private string _wifiAdapterName;
        private WifiOperationMode _wifiOperationMode;
        private volatile WifiConnectionState _currentWifiConnectionState;
        private API.WlanClient _wlanClient;
        private int _connectTimeoutInSeconds;
        /// <summary>
        /// Manual reset: it stays signalled until Connect resets it before the next attempt.
        /// </summary>
        private ManualResetEvent _connectFinishedEvent;
        private VirtualRouterManager _virtualRouterManager;
    }
}
