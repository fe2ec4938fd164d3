/*
 * Raises one process-wide event when any network interface changes from not up to up. The two
 * system NetworkChange events are hooked only while at least one handler is attached: a usage
 * count decides when to hook and when to unhook. A per-interface table of last-seen up states,
 * guarded by a lock, is used to detect the transitions.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace CALREFEN.Toolkit.Network
{
    public static class NetworkNotification
    {
        private static readonly object _syncRoot = new object();
        private static int _usageCount;
        private static Dictionary<string, bool> _networkStates;

        /// <summary>
        /// Private backing delegate; the public event routes add and remove through the counting
        /// methods below.
        /// </summary>
        private static event EventHandler _newNetworkAvailableHandler;

        public static event EventHandler NewNetworkAvailable
        {
            add { AddEventHandler(value); }
            remove { RemoveEventHandler(value); }
        }

        private static void RemoveEventHandler(EventHandler value)
        {
            lock (_syncRoot)
            {
                _newNetworkAvailableHandler -= value;
                // Only the last removal unhooks the system events and drops the state table.
                if (--_usageCount != 0) return;
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailablilityChanged;
                NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                _networkStates.Clear();
                _networkStates = null;
            }
        }

        private static void AddEventHandler(EventHandler value)
        {
            lock (_syncRoot)
            {
                _newNetworkAvailableHandler += value;
                // The first handler creates an empty table, so on the first update every interface
                // that is already up counts as newly available.
                if (_usageCount++ != 0) return;
                _networkStates = new Dictionary<string, bool>();
                NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailablilityChanged;
                NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            }
        }

        private static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            UpdateNetworkStates();
        }

        private static void OnNetworkAvailablilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            UpdateNetworkStates();
        }

        private static void UpdateNetworkStates()
        {
            bool changed = false;

            lock (_syncRoot)
            {
                // Null means every handler has been removed; a system event already queued is then
                // ignored.
                if (_networkStates == null) return;

                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // An interface seen for the first time is recorded as down, so if it is
                    // already up it is reported as new.
                    if (!_networkStates.ContainsKey(nic.Id))
                        _networkStates.Add(nic.Id, false);

                    bool wasUp;
                    if (!_networkStates.TryGetValue(nic.Id, out wasUp))
                        continue;
                    var isUp = nic.OperationalStatus == OperationalStatus.Up;
                    _networkStates[nic.Id] = isUp;
                    // Only a change from down to up counts: for example, a table value of false
                    // with status Up sets changed, while true with Up does not.
                    if (!isUp || wasUp) continue;

                    changed = true;
                }
            }

            // Raised after the lock is released, so handlers, which may block, do not hold it.
            if (changed)
                OnNewNetworkAvailable();
        }

        private static void OnNewNetworkAvailable()
        {
            _newNetworkAvailableHandler?.Invoke(null, EventArgs.Empty);
        }
    }
}
