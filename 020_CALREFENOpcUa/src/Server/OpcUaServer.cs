/*
 * Hosts an OPC UA server whose address space is held by an OpcUaServerNodeManager, with connection
 * settings taken in the constructor. Root nodes are collected before Start. Start builds the node
 * manager and the OpcServer, points the certificate stores at folders under the base path, and
 * chooses anonymous or certificate-based access. Server, session and node-change events are
 * re-raised as this class's own events. Node operations pass straight to the node manager and
 * return null, false or nothing while no manager exists, that is before Start or after Stop. Stop
 * tears everything down and removes the temporary certificate file.
 */
using System;
using System.Collections.Generic;
using Opc.UaFx.Server;
using CALREFEN.Common.Data;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;

namespace CALREFEN.Opc.Ua.Server
{
	internal class OpcUaServer
	{
		private OpcServer _server;
		private OpcUaServerNodeManager _nodeManager;
		/// <summary>
		/// Folder under which the Application, Rejected, TrustedIssuer and TrustedPeer certificate
		/// stores are placed.
		/// </summary>
		private readonly string _baseCertificatePath;
		private readonly Uri _serverUri;
		private readonly NamedByteData _certificate;
		private readonly string _applicationName;
		/// <summary>
		/// Temporary file written from _certificate in Start; Stop deletes it.
		/// </summary>
		private string _certificatePath;
		private readonly ICollection<OpcUaTagInformation> _rootNodes;
		public bool IsStarted { get; private set; }
		public string ServerName { get; }
		public string NamespaceUri { get; }
		/// <summary>
		/// Counts activated sessions: it goes up on activation, down on close, and is reset to 0 by
		/// Stop.
		/// </summary>
		public int ConnectedClients { get; private set; }
		public OpcUaServer(string serverName, Uri serverUri, string baseCertificatePath, string namespaceUri, string applicationName)
		{
			OpcUaFxAdvancedHelper.CheckLicense();
			ServerName = serverName;
			_serverUri = serverUri;
			_baseCertificatePath = baseCertificatePath;
			_applicationName = applicationName;
			NamespaceUri = namespaceUri;
			_rootNodes = new List<OpcUaTagInformation>();
		}
		public OpcUaServer(string serverName, Uri serverUri, string baseCertificatePath, string namespaceUri, string applicationName, NamedByteData certificate)
			: this(serverName, serverUri, baseCertificatePath, namespaceUri, applicationName)
		{
			_certificate = certificate;
			_applicationName = applicationName;
		}
		public void AddRootNode(OpcUaTagInformation node)
		{
			// IsStarted is only set once the server raises its Started event, so this guard
			// follows that event rather than the Start call.
			if (IsStarted)
			    throw new NotSupportedException("The method AddRootNode can only be called when server is not running.");
			_rootNodes.Add(node);
		}
		public void AddRootNodes(ICollection<OpcUaTagInformation> nodes)
		{
			if (IsStarted)
			    throw new NotSupportedException("The method AddRootNodes can only be called when server is not running.");
			foreach (var node in nodes)
				_rootNodes.Add(node);
		}
		public void Start()
		{
			// A second Start while a server object exists does nothing, even if the Started event
			// has not fired yet.
			if (_server != null)
			    return;
			// The manager gets the _rootNodes list itself, so the root nodes must all be added
			// before this point.
			_nodeManager = new OpcUaServerNodeManager(NamespaceUri, _rootNodes);
			_nodeManager.DataChanged += OnNodeDataChanged;
			_server = new OpcServer(_serverUri, _nodeManager)
			{
				Name = ServerName
			};
			_server.ApplicationName          = _applicationName;
			_server.CertificateStores.ApplicationStore.Path = Path.Combine(_baseCertificatePath, "Application");
			_server.CertificateStores.RejectedStore.Path    = Path.Combine(_baseCertificatePath, "Rejected");
			_server.CertificateStores.TrustedIssuerStore.Path = Path.Combine(_baseCertificatePath, "TrustedIssuer");
			_server.CertificateStores.TrustedPeerStore.Path   = Path.Combine(_baseCertificatePath, "TrustedPeer");
			// With no certificate or an empty one, anonymous clients are allowed. Otherwise
			// anonymous access is turned off, and the supplied certificate is added to the
			// certificate ACL, which is then enabled.
			if (_certificate == null || _certificate.IsEmpty)
			{
				_server.Security.AnonymousAcl.IsEnabled = true;
			}
			else
			{
				_server.Security.AnonymousAcl.IsEnabled = false;
				// X509Certificate2 is loaded from a file path here, so the certificate bytes are
				// first saved to a temp file.
				_certificatePath = _certificate.SaveToTempDir();
				var certificate = new X509Certificate2(_certificatePath);
				var acl = _server.Security.CertificateAcl;
				acl.AddEntry(certificate);
				acl.IsEnabled = true;
			}
			_server.Started += OnServerStarted;
			_server.Stopped += OnServerStopped;
			_server.SessionCreated += OnSessionCreated;
			_server.SessionActivated += OnSessionActivated;
			_server.SessionClosed += OnSessionClosed;
			try
			{
				_server.Start();
			}
			catch (System.Exception)
			{
				_server.Started -= OnServerStarted;
				_server.Stopped -= OnServerStopped;
				_server.SessionCreated -= OnSessionCreated;
				_server.SessionActivated -= OnSessionActivated;
				_server.SessionClosed -= OnSessionClosed;
				_server.Dispose();
				_server = null;
				throw;
			}
		}
		public void Stop()
		{
			if (_server == null)
			    return;
			// Handlers are detached before _server.Stop(), so Stopped subscribers are not notified
			// by this call; IsStarted and ConnectedClients are reset directly instead.
			_server.Started -= OnServerStarted;
			_server.Stopped -= OnServerStopped;
			_server.SessionCreated -= OnSessionCreated;
			_server.SessionActivated -= OnSessionActivated;
			_server.SessionClosed -= OnSessionClosed;
			IsStarted = false;
			ConnectedClients = 0;
			_server.Stop();
			_server.Dispose();
			_server = null;
			_nodeManager.DataChanged -= OnNodeDataChanged;
			_nodeManager.Dispose();
			_nodeManager = null;
			// Failure to delete the temp certificate is only logged as a warning, so Stop still
			// completes.
			if (!string.IsNullOrEmpty(_certificatePath) && CalrefenFile.Exists(_certificatePath))
			{
				try
				{
					CalrefenFile.Delete(_certificatePath);
				}
				catch (System.Exception ex)
				{
					Logger.Warning("Could not delete temporary certificate file. Original error: " + ex.Message);
				}
			}
		}
		public bool ExistsNode(string nodeId)
		{
			return _nodeManager?.ExistsNode(nodeId) ?? false;
		}
		public List<OpcUaTagInformation> BrowseNodes()
		{
			// Returns null while not started, but an empty list when started and the manager has
			// nothing.
			if (_nodeManager != null)
				return _nodeManager.GetAllNodeInformation() ?? new List<OpcUaTagInformation>();
			return null;
		}
		public List<OpcUaTagInformation> BrowseNodes(ITagInformation rootNode)
		{
			if (_nodeManager != null)
				return _nodeManager.GetAllNodeInformation(rootNode) ?? new List<OpcUaTagInformation>();
			return null;
		}
		public void CreateVariableNode<T>(string nodeId)
		{
			// default(string) is null, so string nodes start as string.Empty; other types get
			// their default, e.g. 0 for int.
			if (typeof (T) == typeof (string))
			{
				_nodeManager?.CreateVariableNode<string>(_server.SystemContext, nodeId, string.Empty);
				return;
			}
			_nodeManager?.CreateVariableNode(_server.SystemContext, nodeId, default (T));
		}
		public void CreateVariableNode<T>(string nodeId, T value)
		{
			_nodeManager?.CreateVariableNode(_server.SystemContext, nodeId, value);
		}
		public void RemoveNode(string nodeId)
		{
			_nodeManager?.RemoveNode(_server.SystemContext, nodeId);
		}
		public Type GetNodeType(string nodeId)
		{
			return _nodeManager?.GetCSharpNodeType(nodeId);
		}
		public void RegisterNode(string nodeId, Type type)
		{
			_nodeManager?.RegisterNode(nodeId);
		}
		public void UnregisterNode(string nodeId)
		{
			_nodeManager?.UnregisterNode(nodeId);
		}
		public object ReadNode(string nodeId)
		{
			return _nodeManager?.ReadNodeValue(nodeId);
		}
		/// <summary>
		/// Returns the value the node holds after the write, or null if the id is not a variable
		/// node or the server is not started.
		/// </summary>
		public object WriteNode(string nodeId, object value)
		{
			return _nodeManager?.WriteNodeValue(_server.SystemContext, nodeId, value);
		}
        private void OnServerStarted(object sender, EventArgs args)
        {
            IsStarted = true;
            Started?.Invoke(sender, args);
        }

        private void OnServerStopped(object sender, EventArgs args)
        {
            IsStarted = false;
            Stopped?.Invoke(sender, args);
        }

        private void OnSessionCreated(object sender, OpcSessionEventArgs args)
		{
		}
		private void OnSessionActivated(object sender, OpcSessionEventArgs args)
		{
			ConnectedClients++;
			ClientConnected?.Invoke(sender, args);
		}
		private void OnSessionClosed(object sender, EventArgs args)
		{
			ConnectedClients--;
			ClientDisconnected?.Invoke(sender, args);
		}
		/// <summary>
		/// Re-raises the manager's change notice, whose argument is the external node id that
		/// changed.
		/// </summary>
		private void OnNodeDataChanged(object sender, CALREFEN.Common.Utility.EventArgs<string> args)
		{
			NodeDataChanged?.Invoke(sender, args);
		}
		public string GetNodeIdForDisplayNamePath(string[] path)
		{
			return _nodeManager?.GetNodeIdForDisplayNamePath(path);
		}
		public event EventHandler<EventArgs> Started;
		public event EventHandler<EventArgs> Stopped;
        public event EventHandler<EventArgs> ClientConnected;
		public event EventHandler<EventArgs> ClientDisconnected;
		public event EventHandler<CALREFEN.Common.Utility.EventArgs<string>> NodeDataChanged;


    }
}
