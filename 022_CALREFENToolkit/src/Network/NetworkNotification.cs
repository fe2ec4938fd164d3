/*
 * Wraps the framework network-change events behind one static event. It fires only when some
 * interface is seen going Up after being down or unseen. Subscriptions are reference counted under
 * a lock: the first handler creates the state map and hooks both framework events, and the last
 * one unhooks them and drops the map.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace CALREFEN.Toolkit.Network
{
    /// <summary>
    ///     Replacement for <see cref="NetworkChange.NetworkAvailabilityChanged" /> and
    ///     <see cref="NetworkChange.NetworkAddressChanged" /> that notifies only on actual changes between:
    ///     No network availability vs. any network availability.
    /// </summary>
    public static class NetworkNotification
    {
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Number of attached handlers, which decides when the framework events are hooked and
        /// unhooked.
        /// </summary>
        private static int _usageCount;
        private static Dictionary<string, bool> _networkStates;
        private static event EventHandler _newNetworkAvailableHandler;

        /// <summary>The network availability was changed.</summary>
        public static event EventHandler NewNetworkAvailable
        {
            add => AddEventHandler(value);

            remove => RemoveEventHandler(value);
        }

        private static void RemoveEventHandler(EventHandler value)
        {
            lock (_syncRoot)
            {
                _newNetworkAvailableHandler -= value;
                // The framework events are detached only when the count drops to zero.
                if (--_usageCount != 0)
                {
                    return;
                }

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
                // Because of the post-increment, the setup below runs only for the first handler,
                // when the count was 0.
                if (_usageCount++ != 0)
                {
                    return;
                }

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
            var changed = false;
            lock (_syncRoot)
            {
                // The map is null after the last handler has left, so a late framework event does
                // nothing.
                if (_networkStates == null)
                {
                    return;
                }

                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // An interface is added as not Up when first seen, so one that is already Up
                    // at that point counts as newly available.
                    if (!_networkStates.ContainsKey(networkInterface.Id))
                    {
                        _networkStates.Add(networkInterface.Id, false);
                    }

                    // Only a transition from not Up to Up sets changed. Every other case just
                    // records the current status, so an interface that stays Up raises nothing.
                    if (_networkStates.TryGetValue(networkInterface.Id, out var old) &&
                        networkInterface.OperationalStatus == OperationalStatus.Up && old == false)
                    {
                        _networkStates[networkInterface.Id] = true;
                        changed = true;
                    }
                    else
                    {
                        _networkStates[networkInterface.Id] = networkInterface.OperationalStatus == OperationalStatus.Up;
                    }
                }
            }

            // The event is raised after the lock is released, with a null sender.
            if (changed)
            {
                OnNewNetworkAvailable();
            }
        }

        private static void OnNewNetworkAvailable()
        {
            _newNetworkAvailableHandler?.Invoke(null, EventArgs.Empty);
        }
    }
}
