/*
 * Exposes an OPC UA server as a tag-mapped communication service. Each tag is a variable node
 * whose server-side changes are reported as property changes. Instances are shared through a
 * static registry, one per endpoint. Registering a tag creates its node and then subscribes to it,
 * and unregistering undoes both in reverse order. The server is started on open and stopped on
 * close, and the change handler is attached and detached with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Opc.Ua;
using CALREFEN.Opc.Ua.Server;
using CALREFEN.Toolkit.Composables;
using CALREFEN.Toolkit.Interfaces;

namespace CALREFEN.Opc.UA
{
    public class OpcUaServerTagMappedProcessCommunicationService : TagMappedCommunicationServiceBase
    {
        /// <summary>
        /// Shared across all callers and guarded by locking the list itself inside
        /// GetOrCreateService.
        /// </summary>
        private static List<OpcUaServerTagMappedProcessCommunicationService> Services { get; } =
            new List<OpcUaServerTagMappedProcessCommunicationService>();

        private readonly OpcUaServer _server;
        private readonly OpcUaProtocol _protocol;
        private readonly string _netnode;
        private readonly int _port;
        private readonly string _serverName;
        private readonly string _rootNodeName;
        private readonly string _namespaceUri;
        public OpcUaServerTagMappedProcessCommunicationService(OpcUaProtocol protocol,
                                                               string netnode,
                                                               int port,
                                                               string serverName,
                                                               string rootNodeName,
                                                               string namespaceUri)
        {
            if (string.IsNullOrEmpty(netnode))
            {
                throw new ArgumentException("Netnode not configured.", nameof(netnode));
            }
            // Only the lower bound is checked here; zero and negative ports are rejected.
            if (port < 1)
            {
                throw new ArgumentException("Invalid port configured.", nameof(port));
            }

            if (string.IsNullOrEmpty(serverName))
            {
                throw new ArgumentException("Server name not configured.", nameof(serverName));
            }
            if (string.IsNullOrEmpty(rootNodeName))
            {
                throw new ArgumentException("Root node name not configured.", nameof(rootNodeName));
            }
            if (string.IsNullOrEmpty(namespaceUri))
            {
                throw new ArgumentException("Namespace URI not configured.", nameof(namespaceUri));
            }

            OpcUaFxAdvancedHelper.SetLicense();

            _protocol = protocol;
            _netnode = netnode;
            _port = port;
            _serverName = serverName;
            _rootNodeName = rootNodeName;
            _namespaceUri = namespaceUri;

            // The endpoint is assembled from the protocol's scheme string, host and port.
            var endpoint = new UriBuilder(protocol.ToProtocolString(), netnode, port).Uri;
            _server = new OpcUaServer(serverName,
                                      endpoint,
                                      OpcUaFxAdvancedHelper.GetGenericCertificateStore(),
                                      namespaceUri, "PelbeVel");
        }

        /// <summary>
        /// Matches only on netnode, port and protocol. A second call for the same endpoint returns
        /// the first instance, even if it asks for a different server name, root node name or
        /// namespace.
        /// </summary>
        public static OpcUaServerTagMappedProcessCommunicationService GetOrCreateService(OpcUaProtocol protocol,
                                                                                         string netnode,
                                                                                         int port, string serverName,
                                                                                         string rootNodeName,
                                                                                         string namespaceUri)
        {
            lock (Services)
            {
                var service = Services.FirstOrDefault(x => x._netnode == netnode &&
                                                           x._port == port &&
                                                           x._protocol == protocol);
                if (service == null)
                {
                    service = new OpcUaServerTagMappedProcessCommunicationService(protocol, netnode, port, serverName,
                                                                                  rootNodeName, namespaceUri);
                    Services.Add(service);
                }

                return service;
            }
        }

        protected override void OnOpen()
        {
            if (!_server.IsStarted)
            {
                _server.Start();
                // Attaching the handler only when the server actually starts keeps a repeated open
                // from adding a second subscription.
                _server.NodeDataChanged += OnNodeDataChanged;
            }
        }

        private void OnNodeDataChanged(object sender, EventArgs<string> e)
        {
            OnPropertyChanged(e.Value);
        }

        protected override void OnClose()
        {
            if (_server.IsStarted)
            {
                _server.Stop();
                _server.NodeDataChanged -= OnNodeDataChanged;
            }
        }

        protected override void OnRegisterTag<T>(TagMappedCommunicationTag tag)
        {
            // The node must exist before RegisterNode subscribes to it.
            _server.CreateVariableNode<T>(tag.Name);
            _server.RegisterNode(tag.Name, typeof(T));
        }

        protected override void OnUnregisterTag(string tagName)
        {
            // The subscription is dropped before the node is deleted.
            _server.UnregisterNode(tagName);
            _server.RemoveNode(tagName);
        }

        protected override T OnReadTag<T>(TagMappedCommunicationTag tag, bool refresh)
        {
            var value = _server.ReadNode(tag.Name);

            if (value == null)
            {
                // A missing value or node yields default(T) rather than an error.
                return default;
            }

            // This is a type test, not a conversion: a boxed int read with T = long throws here.
            if (!(value is T result))
            {
                throw new InvalidCastException($"The value of tag '{tag.Name}' is not of type {typeof(T).Name}.");
            }

            return result;
        }

        protected override void OnWriteTag(TagMappedCommunicationTag tag, object value)
        {
            _server.WriteNode(tag.Name, value);
        }
    }
}
