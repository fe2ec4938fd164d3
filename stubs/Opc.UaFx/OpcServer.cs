// Stand-in for the OPC UA framework's server (not served): it holds its address space in memory
// and is reached by stand-in clients in the same process through its endpoint address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Opc.UaFx.Server
{
	/// <summary>
	/// Holds the nodes below the Objects folder for one namespace.
	/// </summary>
	public abstract class OpcNodeManager : IDisposable
	{
		internal OpcFolderNode Objects { get; } = new OpcFolderNode(new OpcName("Objects"), OpcObjectTypes.ObjectsFolder);

		protected OpcNodeManager(string namespaceUri)
		{
			DefaultNamespace = OpcNamespace.Get(namespaceUri);
		}

		public OpcNamespace DefaultNamespace { get; }

		public int DefaultNamespaceIndex => DefaultNamespace.Index;

		public IEnumerable<IOpcNode> Nodes => Objects.Descendants();

		protected internal virtual IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection references)
		{
			return Enumerable.Empty<IOpcNode>();
		}

		/// <summary>
		/// A node without a parent goes under the node its reference names.
		/// </summary>
		public void AddNode(OpcContext context, IOpcNode node, params OpcNodeReference[] references)
		{
			var parent = node.Parent ?? Find(references.FirstOrDefault()?.TargetId ?? OpcObjectTypes.ObjectsFolder);
			(parent as OpcNode)?.AddChild(node);
		}

		public void RemoveNode(IOpcNode node)
		{
			((node.Parent ?? Objects) as OpcNode)?.RemoveChild(node);
		}

		internal IOpcNode Find(OpcNodeId id)
		{
			return id == Objects.Id ? Objects : Nodes.FirstOrDefault(x => x.Id == id);
		}

		internal void Build()
		{
			var references = new OpcNodeReferenceCollection();
			CreateNodes(references);
			foreach (var (node, parentId) in references.Items)
			{
				(Find(parentId) as OpcNode)?.AddChild(node);
			}
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// The address space handed to a server's node factory.
	/// </summary>
	public sealed class OpcAddressSpace
	{
		private readonly OpcNodeManager _manager;

		internal OpcAddressSpace(OpcNodeManager manager)
		{
			_manager = manager;
		}

		public OpcNamespace DefaultNamespace => _manager.DefaultNamespace;

		public void AddNode(IOpcNode node)
		{
			_manager.AddNode(null, node);
		}

		public void AddNode(IOpcNode node, OpcNodeId parentId)
		{
			_manager.AddNode(null, node, OpcNodeReference.To(parentId));
		}

		public void RemoveNode(IOpcNode node)
		{
			_manager.RemoveNode(node);
		}
	}

	public sealed class OpcSessionEventArgs : EventArgs
	{
	}

	public sealed class OpcCertificateStoreInfo
	{
		public string Path { get; set; }
	}

	/// <summary>
	/// The store paths are only held; this stub reads and writes no certificates, unlike the
	/// framework's server, which uses these stores.
	/// </summary>
	public sealed class OpcCertificateStores
	{
		public OpcCertificateStoreInfo ApplicationStore { get; } = new OpcCertificateStoreInfo();

		public OpcCertificateStoreInfo RejectedStore { get; } = new OpcCertificateStoreInfo();

		public OpcCertificateStoreInfo TrustedIssuerStore { get; } = new OpcCertificateStoreInfo();

		public OpcCertificateStoreInfo TrustedPeerStore { get; } = new OpcCertificateStoreInfo();
	}

	public class OpcAcl
	{
		public bool IsEnabled { get; set; }
	}

	public sealed class OpcCertificateAcl : OpcAcl
	{
		internal List<X509Certificate2> Entries { get; } = new List<X509Certificate2>();

		public void AddEntry(X509Certificate2 certificate)
		{
			Entries.Add(certificate);
		}
	}

	/// <summary>
	/// Both ACLs are only stored and no session in this stub is checked against them, whereas the
	/// framework's server refuses sessions they do not allow.
	/// </summary>
	public sealed class OpcServerSecurity
	{
		public OpcAcl AnonymousAcl { get; } = new OpcAcl();

		public OpcCertificateAcl CertificateAcl { get; } = new OpcCertificateAcl();
	}

	public sealed class OpcServer : IDisposable
	{
		private static readonly Dictionary<string, OpcServer> Running = new Dictionary<string, OpcServer>();

		private readonly Uri _address;
		private readonly Action<OpcAddressSpace> _createNodes;

		public OpcServer(Uri address, OpcNodeManager nodeManager)
		{
			_address = address;
			NodeManager = nodeManager;
		}

		public OpcServer(Uri address, Action<OpcAddressSpace> createNodes) : this(address, new DefaultNodeManager())
		{
			_createNodes = createNodes;
		}

		public string Name { get; set; }

		public string ApplicationName { get; set; }

		public OpcCertificateStores CertificateStores { get; } = new OpcCertificateStores();

		public OpcServerSecurity Security { get; } = new OpcServerSecurity();

		public OpcContext SystemContext { get; } = new OpcContext();

		internal OpcNodeManager NodeManager { get; }

		public event EventHandler Started;

		public event EventHandler Stopped;

		public event EventHandler<OpcSessionEventArgs> SessionCreated;

		public event EventHandler<OpcSessionEventArgs> SessionActivated;

		public event EventHandler<OpcSessionEventArgs> SessionClosed;

		/// <summary>
		/// Builds the address space and takes the endpoint; a second server on the same endpoint is
		/// refused.
		/// </summary>
		public void Start()
		{
			lock (Running)
			{
				if (Running.TryGetValue(_address.ToString(), out var running) && running != this)
				{
					throw new InvalidOperationException($"The endpoint {_address} is already in use.");
				}

				if (running == this)
				{
					return;
				}

				NodeManager.Build();
				_createNodes?.Invoke(new OpcAddressSpace(NodeManager));
				Running[_address.ToString()] = this;
			}

			Started?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Stopping only frees the endpoint. Clients already connected keep their server reference
		/// and go on reading and writing, and SessionClosed is not raised, unlike a server in the
		/// framework, which ends its sessions.
		/// </summary>
		public void Stop()
		{
			lock (Running)
			{
				if (!Running.TryGetValue(_address.ToString(), out var running) || running != this)
				{
					return;
				}

				Running.Remove(_address.ToString());
			}

			Stopped?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			Stop();
		}

		internal static OpcServer Find(Uri address)
		{
			lock (Running)
			{
				return Running.TryGetValue(address.ToString(), out var server) ? server : null;
			}
		}

		internal void OpenSession()
		{
			SessionCreated?.Invoke(this, new OpcSessionEventArgs());
			SessionActivated?.Invoke(this, new OpcSessionEventArgs());
		}

		internal void CloseSession()
		{
			SessionClosed?.Invoke(this, new OpcSessionEventArgs());
		}

		private sealed class DefaultNodeManager : OpcNodeManager
		{
			public DefaultNodeManager() : base("http://opcfoundation.org/UA/Server/")
			{
			}
		}
	}
}
