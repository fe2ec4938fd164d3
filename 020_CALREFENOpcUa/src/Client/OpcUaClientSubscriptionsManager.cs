using CALREFEN.Opc.Ua;
using Opc.UaFx;
using Opc.UaFx.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Opc.UA.Client
{
    /// <summary>
    /// Spreads monitored nodes round-robin over at most MaxSubscriptionsNumber server
    /// subscriptions, one item per node.
    /// </summary>
    internal class OpcUaClientSubscriptionsManager
    {
        public const int MaxSubscriptionsNumber = 100;
        private readonly IDictionary<long, OpcSubscription> _subscriptionsDictionary;
        private readonly OpcClient _client;
        private readonly IList<OpcMonitoredItem> _monitoredItemsList;

        public OpcUaClientSubscriptionsManager(OpcClient client)
        {
            _client = client;
            _subscriptionsDictionary = new Dictionary<long, OpcSubscription>();
            _monitoredItemsList = new List<OpcMonitoredItem>();
        }

        /// <summary>
        /// Subscribes node to value changed event and returns the subscription ID.
        /// </summary>
        /// <param name="nodeId">The ID of node to subscribe.</param>
        /// <returns>The ID of subscription to value changed event.</returns>
        /// <exception cref="ArgumentNullException">
        /// The ID of node to subscribe should not be null or empty.
        /// </exception>
        public long SubscribeNodeToValueChangedEvent(OpcNodeId nodeId, OpcDataChangeReceivedEventHandler dataChangedEventHandler)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            // Nodes are matched by their original string, so one node can be watched only once
            // across all subscriptions; a repeat throws.
            if (_monitoredItemsList.Any(x => nodeId.OriginalString.Equals(x.NodeId.OriginalString)))
            {
                throw new InvalidOperationException($"Node with ID '{nodeId.ValueAsString}' is already subscribed.");
            }

            OpcMonitoredItem monitoredItem;
            long subscriptionId;
            // Picks the slot by count of watched items. With 100 slots, items 0 to 99 each open
            // their own subscription, item 100 joins slot 0, item 101 joins slot 1, and so on.
            var subscriptionOrder = _monitoredItemsList.Count % MaxSubscriptionsNumber;

            // A slot at or beyond the number of subscriptions means no subscription exists there yet,
            // so a new one is opened.
            if (subscriptionOrder >= _subscriptionsDictionary.Keys.Count)
            {
                var subscription = _client.SubscribeDataChange(
                    nodeId,
                    OpcAttribute.Value,
                    dataChangedEventHandler);

                // A fresh data-change subscription carries the single item just requested.
                monitoredItem = subscription.MonitoredItems.FirstOrDefault();
                subscriptionId = subscription.Id;

                _subscriptionsDictionary.Add(subscriptionId, subscription);
            }
            else
            {
                // Reuses the subscription at that position in key enumeration order.
                subscriptionId = _subscriptionsDictionary.Keys.ElementAt(subscriptionOrder);
                monitoredItem = _subscriptionsDictionary[subscriptionId].AddMonitoredItem(
                    nodeId,
                    OpcAttribute.Value,
                    dataChangedEventHandler);

                // Added items reach the server only after ApplyChanges.
                _subscriptionsDictionary[subscriptionId].ApplyChanges();
            }

            // Recorded only after the server call returns, so a failed call leaves the list
            // unchanged.
            _monitoredItemsList.Add(monitoredItem);

            return subscriptionId;
        }

        /// <summary>
        /// Unsubscribes from value changed event of node specified by ID.
        /// </summary>
        /// <param name="nodeId">The ID of node to unsubscribe.</param>
        /// <param name="subscriptionId">The ID of subscription.</param>
        /// <exception cref="ArgumentNullException">
        /// The ID of node to subscribe should not be null or empty.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Unsubscribes from value changed event of node with specified ID is only allowed if subscription maintains,
        /// in other words node with such ID must be added to monitored list, otherwise throws exception.  
        /// </exception>
        public void UnsubscribeNode(OpcNodeId nodeId, long subscriptionId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            if (!_subscriptionsDictionary.ContainsKey(subscriptionId))
            {
                throw new InvalidOperationException($"Subscription with ID '{subscriptionId}' doesn't exist.");
            }

            // The item is found by node alone, wherever it sits.
            var monitoredItem = _monitoredItemsList.FirstOrDefault(x => nodeId.OriginalString.Equals(x.NodeId.OriginalString));

            if (monitoredItem == null)
            {
                throw new InvalidOperationException($"Node with ID '{nodeId.ValueAsString}' doesn't subscribed.");
            }

            var subscription = _subscriptionsDictionary[subscriptionId];

            subscription.RemoveMonitoredItem(monitoredItem);
            // The removal reaches the server only after ApplyChanges.
            subscription.ApplyChanges();

            // A subscription left with no items is closed on the server and dropped, so its slot
            // can be opened again later.
            if (!subscription.MonitoredItems.Any())
            {
                subscription.Unsubscribe();
                _subscriptionsDictionary.Remove(subscriptionId);
            }

            _monitoredItemsList.Remove(monitoredItem);
        }
    }
}
