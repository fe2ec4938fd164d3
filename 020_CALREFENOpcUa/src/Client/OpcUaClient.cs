using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Opc.UaFx;
using Opc.UaFx.Client;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace CALREFEN.Opc.Ua.Client
{
    /// <summary>
    /// An object type used for communication with a UA server.
    /// </summary>
    internal class OpcUaClient
    {
        #region Private Fields

        private OpcClient _client;
        private OpcUaClientNodeManager _nodeManager;
        private readonly Uri _serverUri;
        private readonly NamedByteData _certificate;
        private string _certificatePath;

        #endregion

        #region Public Events

        /// <summary>
        /// Event fired when the connection to the server is established.
        /// </summary>
        public event EventHandler Connected;
        /// <summary>
        /// Event fired when the connection to the server is lost.
        /// </summary>
        public event EventHandler Disconnected;
        /// <summary>
        /// Event containing data when a monitored node has been changed.
        /// </summary>
        public event EventHandler<EventArgs<string, object>> NodeDataChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The current connection state.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// Gets the name of the namespace in which all node commands take place.
        /// </summary>
        public OpcNamespace Namespace { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs the license check before any field is set, so if it throws, no instance is created.
        /// </summary>
        public OpcUaClient(string applicationName, Uri serverUri, string namespaceUri)
        {
            OpcUaFxAdvancedHelper.CheckLicense();
            ApplicationName = applicationName;
            _serverUri = serverUri;
            Namespace = OpcNamespace.Get(namespaceUri);
        }

        /// <summary>
        /// A null or empty certificate makes Connect clear the user identity instead of loading a
        /// certificate.
        /// </summary>
        public OpcUaClient(string applicationName, Uri serverUri, string namespaceUri, NamedByteData certificate) :
            this(applicationName, serverUri, namespaceUri)
        {
            _certificate = certificate;
        }

        #endregion

        #region Public Connection Methods

        /// <summary>
        /// Creates a client and connect to the server.
        /// </summary>
        public void Connect()
        {
            // don't connect if already connected
            if (_client != null)
            {
                // Returns early while any client instance exists, even one that is currently
                // reconnecting. Call Disconnect first to connect again with a new client.
                return;
            }

            // create client to UA server
            _client = new OpcClient(_serverUri)
            {
                ApplicationName = ApplicationName
            };
            if (_certificate == null || _certificate.IsEmpty)
            {
                _client.Security.UserIdentity = null;
            }
            else
            {
                // A certificate that cannot be written or loaded is only logged. The connection
                // still goes ahead without a certificate identity.
                try
                {
                    // The certificate is loaded from a file path, so it is written to a temporary
                    // file first. The path is kept so Disconnect can delete that file.
                    _certificatePath = _certificate.SaveToTempDir();
                    var cert = new X509Certificate2(_certificatePath);
                    _client.Security.UserIdentity = new OpcCertificateIdentity(cert);
                }
                catch (Exception e)
                {
                    Logger.Error("Could not set certificate. Original error: " + e.Message);
                }
            }

            // Handlers are attached before connecting so the first Connected event updates
            // IsConnected and reaches subscribers.
            _client.Connecting += OnClientConnecting;
            _client.Connected += OnClientConnected;
            _client.Reconnecting += OnClientReconnecting;
            _client.Reconnected += OnClientReconnected;
            _client.Disconnecting += OnClientDisconnecting;
            _client.Disconnected += OnClientDisconnected;

            // connect
            try
            {
                _client.Connect();
            }
            catch (Exception e)
            {
                // The partly built client is detached and disposed, and the field is reset to
                // null. Without this, a later Connect would return early without ever connecting.
                _client.Connecting -= OnClientConnecting;
                _client.Connected -= OnClientConnected;
                _client.Reconnecting -= OnClientReconnecting;
                _client.Reconnected -= OnClientReconnected;
                _client.Disconnecting -= OnClientDisconnecting;
                _client.Disconnected -= OnClientDisconnected;
                _client.Dispose();
                _client = null;
                throw new Exception("Failed to connect to OPC UA server: " + e.Message, e);
            }

            // The node manager exists only after a successful connect. While it is null, the node
            // methods below return null or false, or do nothing.
            _nodeManager = new OpcUaClientNodeManager(_client, Namespace);
            _nodeManager.DataChanged += OnNodeDataChanged;
        }

        /// <summary>
        /// Disconnects the session to the server, if currently connected.
        /// </summary>
        public void Disconnect()
        {
            // doesn't do anything when there is no client
            if (_client == null)
            {
                return;
            }

            // unsubscribe all
            _nodeManager.DataChanged -= OnNodeDataChanged;

            // Disconnect runs while the handlers are still attached, so disconnect events raised
            // during the call still update IsConnected and notify subscribers.
            _client.Disconnect();
            _client.Connecting -= OnClientConnecting;
            _client.Connected -= OnClientConnected;
            _client.Reconnecting -= OnClientReconnecting;
            _client.Reconnected -= OnClientReconnected;
            _client.Disconnecting -= OnClientDisconnecting;
            _client.Disconnected -= OnClientDisconnected;
            _client.Dispose();

            // Clearing both fields returns the object to its state before Connect, so Connect can
            // be called again.
            _nodeManager = null;
            _client = null;
            // Failing to delete the temporary certificate file is only logged; Disconnect still
            // completes.
            if (!string.IsNullOrEmpty(_certificatePath) && CalrefenFile.Exists(_certificatePath))
            {
                try
                {
                    CalrefenFile.Delete(_certificatePath);
                }
                catch (Exception e)
                {
                    Logger.Warning("Could not delete temporary certificate file. Original error: " + e.Message);
                }
            }
        }

        #endregion

        #region Public Node Handling Methods

        /// <summary>
        /// Checks whether a node exists.
        /// </summary>
        /// <param name="nodeId">The ID of the node to check.</param>
        /// <returns><c>True</c>, if the node exists.</returns>
        public bool ExistsNode(string nodeId)
        {
            return _nodeManager?.ExistsNode(nodeId) ?? false;
        }

        /// <summary>
        /// Browses all the nodes of the server.
        /// </summary>
        /// <returns>A list of all the nodes.</returns>
        public List<OpcUaTagInformation> BrowseNodes()
        {
            // When not connected, browsing uses a separate short-lived client without a user
            // identity. The using declaration disposes it on return.
            if (_nodeManager != null)
            {
                return _nodeManager.GetAllNodeInformation().ToList();
            }

            using var client = new OpcClient(_serverUri);
            client.Connect();
            var nodeManager = new OpcUaClientNodeManager(client, Namespace);
            return nodeManager.GetAllNodeInformation().ToList();
        }

        /// <summary>
        /// Browses all the child nodes of the root node.
        /// </summary>
        /// <param name="rootNode">The root node from which to browse.</param>
        /// <returns>A list of all the nodes.</returns>
        public List<ITagInformation> BrowseNodes(ITagInformation rootNode)
        {
            // Only OpcUaTagInformation is accepted because its Id is converted to an OpcNodeId to
            // start the browse.
            if (!(rootNode is OpcUaTagInformation opcUaNode))
            {
                throw new ArgumentException("The root tag must be of type OpcUaTagInformation.", nameof(rootNode));
            }

            if (_nodeManager != null)
            {
                return _nodeManager.GetAllNodeInformation(opcUaNode).Cast<ITagInformation>().ToList();
            }

            using var client = new OpcClient(_serverUri);
            client.Connect();
            var nodeManager = new OpcUaClientNodeManager(client, Namespace);
            return nodeManager.GetAllNodeInformation(opcUaNode).Cast<ITagInformation>().ToList();
        }

        /// <summary>
        /// Creates a node to be managed on the server if is not already present.
        /// </summary>
        /// <param name="nodeId">The ID for the node which is to be created.</param>
        public void CreateVariableNode<T>(string nodeId)
        {
            // default(string) is null, so string nodes are created with an empty string as their
            // initial value instead.
            if (typeof(T) == typeof(string))
            {
                _nodeManager?.CreateVariableNode(nodeId, string.Empty);
            }
            else
            {
                _nodeManager?.CreateVariableNode<T>(nodeId, default);
            }
        }

        /// <summary>
        /// Creates a node to be managed on the server if is not already present.
        /// </summary>
        /// <param name="nodeId">The ID for the node which is to be created.</param>
        public void CreateVariableNode<T>(string nodeId, T value)
        {
            _nodeManager?.CreateVariableNode(nodeId, value);
        }

        /// <summary>
        /// Removes the given node.
        /// </summary>
        /// <param name="nodeId">The ID of the node to be removed.</param>
        public void RemoveNode(string nodeId)
        {
            _nodeManager?.RemoveNode(nodeId);
        }

        /// <summary>
        /// Gets the node type of a node.
        /// </summary>
        /// <param name="nodeId">The ID of the node of which to get the type.</param>
        /// <returns>The type of the node.</returns>
        public Type GetNodeType(string nodeId)
        {
            return _nodeManager?.GetCSharpNodeType(nodeId);
        }

        /// <summary>
        /// Registers a node to listen for changes.
        /// </summary>
        /// <param name="nodeId">The ID of the node to register.</param>
        /// <param name="type">The type of the data contained in the node.</param>
        public void RegisterNode(string nodeId, Type type)
        {
            _nodeManager?.RegisterNode(nodeId);
        }

        /// <summary>
        /// Unregisters a node from listening for changes.
        /// </summary>
        /// <param name="nodeId">The ID of the node to unregister.</param>
        public void UnregisterNode(string nodeId)
        {
            _nodeManager?.UnregisterNode(nodeId);
        }

        /// <summary>
        /// Reads the value of a node.
        /// </summary>
        /// <param name="nodeId">The ID of the node to read.</param>
        /// <returns>The value of the node.</returns>
        public object ReadNode(string nodeId)
        {
            // Returns null both when not connected and when the node holds no value.
            return _nodeManager == null ? null : _nodeManager.ReadNodeValue(nodeId);
        }

        /// <summary>
        /// Writes a new value to a node.
        /// </summary>
        /// <param name="nodeId">The ID of the node to write to.</param>
        /// <param name="value">The new value for the node.</param>
        public object WriteNode(string nodeId, object value)
        {
            // Returns the value read back from the server after the write, not the value passed
            // in.
            return _nodeManager == null ? null : _nodeManager.WriteNodeValue(nodeId, value);
        }

        #endregion

        #region Client Handling Methods

        /// <summary>
        /// Only clears the flag; no Disconnected event is raised while connecting.
        /// </summary>
        private void OnClientConnecting(object sender, EventArgs args)
        {
            IsConnected = false;
        }

        private void OnClientConnected(object sender, EventArgs args)
        {
            IsConnected = true;
            Connected?.Invoke(sender, args);
        }

        /// <summary>
        /// Disconnected is raised only when the state actually changes, so a reconnect cycle yields
        /// exactly one Disconnected/Connected pair.
        /// </summary>
        private void OnClientReconnecting(object sender, EventArgs args)
        {
            if (!IsConnected)
            {
                return;
            }

            IsConnected = false;
            Disconnected?.Invoke(sender, args);
        }

        private void OnClientReconnected(object sender, EventArgs args)
        {
            if (IsConnected)
            {
                return;
            }

            IsConnected = true;
            Connected?.Invoke(sender, args);
        }

        private void OnClientDisconnecting(object sender, EventArgs args)
        {
            IsConnected = false;
        }

        /// <summary>
        /// Unlike the reconnect handlers, this raises Disconnected even if IsConnected was already
        /// false.
        /// </summary>
        private void OnClientDisconnected(object sender, EventArgs args)
        {
            IsConnected = false;
            Disconnected?.Invoke(sender, args);
        }

        #endregion

        #region Data Change Handling Methods

        private void OnNodeDataChanged(object sender, EventArgs<string, object> args)
        {
            NodeDataChanged?.Invoke(sender, args);
        }

        #endregion

        /// <summary>
        /// Requires an established connection, because _nodeManager is used without a null check.
        /// </summary>
        public string GetNodeIdForDisplayNamePath(string[] path, bool isOwnTag)
        {
            return _nodeManager.GetNodeIdForDisplayNamePath(path, isOwnTag);
        }

        public string GetDisplayNamePathForNodeId(string id)
        {
            return _nodeManager.GetDisplayNamePathForNodeId(id);
        }
    }
}
