// Stand-in for the OPC UA framework's client (not served): it reaches a stand-in server running
// in the same process through the server's endpoint address, and no other server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Opc.UaFx.Server;
using Opc.UaFx.Services;

namespace Opc.UaFx.Client
{
	public abstract class OpcUserIdentity
	{
	}

	public sealed class OpcCertificateIdentity : OpcUserIdentity
	{
		public OpcCertificateIdentity(X509Certificate2 certificate)
		{
			Certificate = certificate;
		}

		public X509Certificate2 Certificate { get; }
	}

	public sealed class OpcClientSecurity
	{
		public OpcUserIdentity UserIdentity { get; set; }
	}

	public sealed class OpcMonitoredItem
	{
		internal OpcMonitoredItem(OpcNodeId nodeId, OpcDataChangeReceivedEventHandler handler)
		{
			NodeId = nodeId;
			Handler = handler;
		}

		public OpcNodeId NodeId { get; }

		internal OpcDataChangeReceivedEventHandler Handler { get; }

		internal OpcDataVariableNode Node { get; set; }
	}

	public sealed class OpcDataChange
	{
		internal OpcDataChange(object value)
		{
			Value = new OpcValue(value);
		}

		public OpcValue Value { get; }
	}

	public sealed class OpcDataChangeReceivedEventArgs : EventArgs
	{
		internal OpcDataChangeReceivedEventArgs(OpcMonitoredItem item, object value)
		{
			MonitoredItem = item;
			Item = new OpcDataChange(value);
		}

		public OpcMonitoredItem MonitoredItem { get; }

		public OpcDataChange Item { get; }
	}

	public delegate void OpcDataChangeReceivedEventHandler(object sender, OpcDataChangeReceivedEventArgs e);

	/// <summary>
	/// Monitored items report each applied change of their variable once ApplyChanges has taken
	/// them in.
	/// </summary>
	public sealed class OpcSubscription
	{
		private static int _lastId;
		private readonly OpcClient _client;
		private readonly List<OpcMonitoredItem> _items = new List<OpcMonitoredItem>();

		internal OpcSubscription(OpcClient client)
		{
			_client = client;
			Id = System.Threading.Interlocked.Increment(ref _lastId);
		}

		public int Id { get; }

		public IEnumerable<OpcMonitoredItem> MonitoredItems => _items.ToList();

		/// <summary>
		/// The attribute argument is ignored, so every item reports the variable's Value; the
		/// framework monitors the attribute that is asked for.
		/// </summary>
		public OpcMonitoredItem AddMonitoredItem(OpcNodeId nodeId, OpcAttribute attribute, OpcDataChangeReceivedEventHandler handler)
		{
			var item = new OpcMonitoredItem(nodeId, handler);
			_items.Add(item);
			return item;
		}

		public void RemoveMonitoredItem(OpcMonitoredItem item)
		{
			_items.Remove(item);
		}

		public void ApplyChanges()
		{
			foreach (var item in _items.Where(x => x.Node == null))
			{
				item.Node = _client.Find(item.NodeId) as OpcDataVariableNode;
				if (item.Node != null)
				{
					// Handlers run synchronously on the thread that applied the change, while the
					// framework delivers data changes later through the subscription's publishing
					// cycle.
					item.Node.Changed += node => Notify(item, node);
				}
			}
		}

		public void Unsubscribe()
		{
			_items.Clear();
		}

		private void Notify(OpcMonitoredItem item, OpcDataVariableNode node)
		{
			if (_items.Contains(item))
			{
				item.Handler(this, new OpcDataChangeReceivedEventArgs(item, node.Value));
			}
		}
	}

	public sealed class OpcClient : IDisposable
	{
		private readonly Uri _serverAddress;
		private OpcServer _server;

		public OpcClient(Uri serverAddress)
		{
			_serverAddress = serverAddress;
		}

		public string ApplicationName { get; set; }

		public OpcClientSecurity Security { get; } = new OpcClientSecurity();

		public IEnumerable<OpcNamespace> Namespaces => OpcNamespace.Registered;

		public event EventHandler Connecting;

		public event EventHandler Connected;

		public event EventHandler Reconnecting;

		public event EventHandler Reconnected;

		public event EventHandler Disconnecting;

		public event EventHandler Disconnected;

		/// <summary>
		/// Connect raises the session events at once and never checks Security.UserIdentity against
		/// the server's ACLs, while the framework's client authenticates the session and can be
		/// refused. Reconnecting and Reconnected are never raised in this stub.
		/// </summary>
		public void Connect()
		{
			Connecting?.Invoke(this, EventArgs.Empty);
			_server = OpcServer.Find(_serverAddress) ?? throw new InvalidOperationException($"No OPC UA server answers at {_serverAddress}.");
			_server.OpenSession();
			Connected?.Invoke(this, EventArgs.Empty);
		}

		public void Disconnect()
		{
			if (_server == null)
			{
				return;
			}

			Disconnecting?.Invoke(this, EventArgs.Empty);
			_server.CloseSession();
			_server = null;
			Disconnected?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			Disconnect();
		}

		internal IOpcNode Find(OpcNodeId nodeId)
		{
			return (_server ?? throw new InvalidOperationException("The client is not connected.")).NodeManager.Find(nodeId);
		}

		/// <summary>
		/// Null when the server holds no node with that id.
		/// </summary>
		public OpcNodeInfo BrowseNode(OpcNodeId nodeId)
		{
			var node = Find(nodeId);
			return node == null ? null : new OpcNodeInfo(node);
		}

		public OpcValue ReadNode(OpcNodeId nodeId, OpcAttribute attribute)
		{
			return new OpcValue((Find(nodeId) as OpcDataVariableNode)?.ReadAttribute(attribute));
		}

		/// <summary>
		/// A known node that is not a variable, or any attribute other than Value, also yields
		/// BadNodeIdUnknown here; an OPC UA server reports such writes with other status codes.
		/// </summary>
		public OpcStatus WriteNode(OpcNodeId nodeId, OpcAttribute attribute, object value)
		{
			return Find(nodeId) is OpcDataVariableNode node && attribute == OpcAttribute.Value
				? node.WriteFromClient(value)
				: new OpcStatus(OpcStatusCode.BadNodeIdUnknown);
		}

		public OpcAddNodeResult AddNode(OpcAddNode node)
		{
			if (!(Find(node.ParentNodeId) is OpcNode parent))
			{
				return new OpcAddNodeResult(OpcStatusCode.BadNodeIdUnknown, null);
			}

			if (Find(node.NodeId) != null)
			{
				return new OpcAddNodeResult(OpcStatusCode.BadNodeIdExists, null);
			}

			var created = node.Create(parent);
			if (created.Parent == null)
			{
				parent.AddChild(created);
			}

			return new OpcAddNodeResult(OpcStatusCode.Good, created.Id);
		}

		public OpcStatus DeleteNode(OpcNodeId nodeId)
		{
			var node = Find(nodeId);
			if (node == null)
			{
				return new OpcStatus(OpcStatusCode.BadNodeIdUnknown);
			}

			_server.NodeManager.RemoveNode(node);
			return new OpcStatus(OpcStatusCode.Good);
		}

		public OpcSubscription SubscribeDataChange(OpcNodeId nodeId, OpcAttribute attribute, OpcDataChangeReceivedEventHandler handler)
		{
			var subscription = new OpcSubscription(this);
			subscription.AddMonitoredItem(nodeId, attribute, handler);
			subscription.ApplyChanges();
			return subscription;
		}
	}
}

namespace Opc.UaFx.Services
{
	/// <summary>
	/// A client's request to add a node below an existing one.
	/// </summary>
	public abstract class OpcAddNode
	{
		protected OpcAddNode(OpcName name, OpcNodeId nodeId, OpcNodeId parentNodeId)
		{
			Name = name;
			NodeId = nodeId;
			ParentNodeId = parentNodeId;
		}

		public OpcName Name { get; }

		public OpcNodeId NodeId { get; }

		public OpcNodeId ParentNodeId { get; }

		internal abstract OpcNode Create(OpcNode parent);

		/// <summary>
		/// Nodes below the Objects folder keep no parent, as a server's own root nodes do.
		/// </summary>
		internal static OpcNode ParentOrNull(OpcNode parent) => parent.Id == OpcObjectTypes.ObjectsFolder ? null : parent;
	}

	public sealed class OpcAddFolderNode : OpcAddNode
	{
		public OpcAddFolderNode(OpcName name, OpcNodeId nodeId, OpcNodeId parentNodeId) : base(name, nodeId, parentNodeId)
		{
		}

		internal override OpcNode Create(OpcNode parent) => new OpcFolderNode(ParentOrNull(parent), Name, NodeId);
	}

	public sealed class OpcAddDataVariableNode<T> : OpcAddNode
	{
		private readonly T _value;

		public OpcAddDataVariableNode(OpcName name, OpcNodeId nodeId, OpcNodeId parentNodeId, T value) : base(name, nodeId, parentNodeId)
		{
			_value = value;
		}

		internal override OpcNode Create(OpcNode parent) => new OpcDataVariableNode<T>(ParentOrNull(parent), Name, NodeId, _value);
	}

	public sealed class OpcAddNodeResult
	{
		internal OpcAddNodeResult(OpcStatusCode code, OpcNodeId nodeId)
		{
			Code = code;
			NodeId = nodeId;
		}

		public OpcStatusCode Code { get; }

		public OpcNodeId NodeId { get; }

		public bool IsGood => Code == OpcStatusCode.Good;

		public string Description => Code.ToString();
	}
}
