/*
 * Maintains a custom OPC UA address space for the server: dot-separated external ids such as
 * "A.B.C" become a chain of folders ending in a typed variable node. Root nodes given at
 * construction are placed under the Objects folder by CreateNodes. Nodes created through
 * CreateVariableNode are tracked in two dictionaries, external id to node and node to external id.
 * A third dictionary caches current values. Client writes arrive through OnVariableValueChanged
 * and raise DataChanged only when the cached value differs, and RemoveNode prunes parent folders
 * that become empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.UaFx;
using Opc.UaFx.Server;
using CALREFEN.Common.Utility;

namespace CALREFEN.Opc.Ua.Server
{
	internal class OpcUaServerNodeManager : OpcNodeManager
	{
		private readonly ICollection<OpcUaTagInformation> _rootNodes;
		/// <summary>
		/// A new array is returned on every access, so callers cannot alter the shared separator.
		/// </summary>
		public static char[] NodeNameSeparators => new[] { '.' };
		private readonly Dictionary<string, IOpcNode> _createdNodes = new Dictionary<string, IOpcNode>();
		private readonly Dictionary<IOpcNode, string> _opcToExternalNodeId = new Dictionary<IOpcNode, string>();
		private readonly Dictionary<string, object> _currentNodeValues = new Dictionary<string, object>();
		public event EventHandler<CALREFEN.Common.Utility.EventArgs<string>> DataChanged;
		public OpcUaServerNodeManager(string namespaceUri, ICollection<OpcUaTagInformation> rootNodes) : base(namespaceUri)
		{
			_rootNodes = rootNodes ?? new List<OpcUaTagInformation>();
		}
		/// <summary>
		/// Root nodes go directly under the Objects folder and are not entered in _createdNodes, so
		/// they can only be found by their OPC id string.
		/// </summary>
		protected override IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection references)
		{
			var nodes = new List<IOpcNode>();
			foreach (var node in _rootNodes)
			{
				IOpcNode opcNode;
				if (node.NodeType == OpcUaNodeType.Folder)
				{
					opcNode = new OpcFolderNode(new OpcName(node.Name, DefaultNamespace), node.Id);
				}
				else
				{
					opcNode = new OpcDataVariableNode(null, new OpcName(node.Name, DefaultNamespace), node.Id);
				}
				references.Add(opcNode, OpcObjectTypes.ObjectsFolder);
				nodes.Add(opcNode);
			}
			return nodes;
		}
		public bool ExistsNode(string nodeId)
		{
			return GetNodeForExternalOrOpcId(nodeId) != null;
		}
		public string GetOpcNodeId(IOpcNode node)
		{
			return node.Id.ToString(OpcNodeIdFormat.NsiFormat);
		}
		public string GetExternalNodeId(IOpcNode node)
		{
			return _opcToExternalNodeId.TryGetValue(node, out var nodeId) ? nodeId : null;
		}
		/// <summary>
		/// Tracked external ids are checked first; otherwise every node is scanned linearly and
		/// compared with its id in NsiFormat.
		/// </summary>
		public IOpcNode GetNodeForExternalOrOpcId(string nodeId)
		{
			if (_createdNodes.ContainsKey(nodeId))
				return _createdNodes[nodeId];
			return Nodes.FirstOrDefault(x => GetOpcNodeId(x) == nodeId);
		}
		public void CreateVariableNode<T>(OpcContext context, string nodeId, T value)
		{
			// An existing id leaves the node and its value untouched.
			if (ExistsNode(nodeId))
				return;
			CreateVariableNode(context, nodeId, value, 1, null);
		}
		/// <summary>
		/// Recursive step: level is the 1-based segment handled now. Trace for "A.B.C": level 1
		/// handles prefix "A", level 2 "A.B", and level 3 "A.B.C". Each missing intermediate prefix
		/// becomes a folder, and the last segment becomes the variable.
		/// </summary>
		private void CreateVariableNode<T>(OpcContext context, string nodeId, T value, int level, IOpcNode parentNode)
		{
			var splittedNodeId = nodeId.Split(NodeNameSeparators, level + 1);
			// parentNodeId is really the id prefix up to the current segment. For "A.B.C" at level
			// 1, Split(...,2) gives ["A","B.C"], so it is "A.B.C" minus 4 characters, which is
			// "A". At level 3 the split length equals level, so it is the whole id.
			var parentNodeId = (splittedNodeId.Length == level) ? nodeId : nodeId.Substring(0, nodeId.Length - (splittedNodeId[level].Length + 1));
			// A segment like "2:A" yields the name "A"; a segment ending in ":" is used as is.
			var name = new OpcName(
                (splittedNodeId[level - 1].Contains(":") && !splittedNodeId[level - 1].EndsWith(":")) ? 
                    splittedNodeId[level - 1].Split(':')[1] : 
                    splittedNodeId[level - 1], 
                DefaultNamespace);
			// At level 1 the segment is looked up by id; deeper levels match by shown name among
			// the parent's children.
			var newNode = (parentNode == null) ? GetNodeForExternalOrOpcId(parentNodeId) : parentNode.Children(context).SingleOrDefault(x => x.Name.Value == name.Value);
			// An existing node at this level is descended into when more segments follow; an
			// existing final node ends the call with nothing changed.
			if (newNode != null)
			{
			    if (splittedNodeId.Length == level + 1)
			        CreateVariableNode(context, nodeId, value, level + 1, newNode);
			    return;
			}
			if (splittedNodeId.Length == level + 1)
			{
				var currentNodeId = new OpcNodeId(OpcUaTagInformation.GetNameWithoutNamespace(parentNodeId), DefaultNamespace);
				OpcFolderNode node;
				if (parentNode == null)
				{
					node = new OpcFolderNode(name, currentNodeId);
					AddNode(context, node, OpcNodeReference.To(OpcObjectTypes.ObjectsFolder));
				}
				else
				{
					node = new OpcFolderNode(parentNode, name, currentNodeId);
					AddNode(context, node);
				}
				
				_createdNodes.Add(parentNodeId, node);
				_opcToExternalNodeId.Add(node, parentNodeId);
				CreateVariableNode(context, nodeId, value, level + 1, node);
			}
			else
			{
				var valueNodeId = new OpcNodeId(OpcUaTagInformation.GetNameWithoutNamespace(parentNodeId), DefaultNamespace);
				OpcDataVariableNode<T> node;
				if (parentNode == null)
				{
					node = new OpcDataVariableNode<T>(name, valueNodeId, value);
					AddNode(context, node, OpcNodeReference.To(OpcObjectTypes.ObjectsFolder));
				}
				else
				{
					node = new OpcDataVariableNode<T>(parentNode, name, valueNodeId, value);
					AddNode(context, node);
				}
				
				// Node creation failure is reported as an exception that carries the node's status
				// description.
				if (node.Status.IsBad)
					throw new System.Exception("Failed to create node '" + nodeId + "': " + node.Status.Description);

					node.WriteVariableValueCallback = OnVariableValueChanged;
                    _createdNodes.Add(parentNodeId, node);
                    _opcToExternalNodeId.Add(node, parentNodeId);

                // Only the first value is cached; the cached value is not overwritten here.
                if (!_currentNodeValues.ContainsKey(parentNodeId))
                    this._currentNodeValues.Add(parentNodeId, value);
			}
		
		}
		/// <summary>
		/// Runs on each variable write. The first write to an uncached id caches it and notifies
		/// once; the Equals check then sees equal values. Later writes notify only on an actual
		/// change. The value is returned unchanged, so the write is accepted as sent.
		/// </summary>
		private OpcVariableValue<object> OnVariableValueChanged(OpcWriteVariableValueContext valueContext, OpcVariableValue<object> variableValue)
		{
			var nodeId = GetExternalNodeId(valueContext.Node);
			var newValue = variableValue.Value;
			if (!_currentNodeValues.ContainsKey(nodeId))
			{
                _currentNodeValues.Add(nodeId, newValue);
                NotifyDataChanged(nodeId);
            }
			if (!Equals(_currentNodeValues[nodeId], newValue))
			{
                _currentNodeValues[nodeId] = newValue;
                NotifyDataChanged(nodeId);
            }
            return variableValue;
		}
		/// <summary>
		/// After removal, a tracked parent left with no children is removed too, so removing
		/// "A.B.C" can cascade to "A.B" and then "A".
		/// </summary>
		public void RemoveNode(OpcContext context, string nodeId)
		{
			var nodeToRemove = GetNodeForExternalOrOpcId(nodeId);
			if (nodeToRemove != null)
			{
				var parent = nodeToRemove.Parent;
				RemoveNode(nodeToRemove);
				if (_createdNodes.ContainsKey(nodeId))
				{
					_createdNodes.Remove(nodeId);
					_opcToExternalNodeId.Remove(nodeToRemove);
					_currentNodeValues.Remove(nodeId);
				}
				if (parent != null && _opcToExternalNodeId.ContainsKey(parent) && !parent.Children().Any())
					RemoveNode(context, GetExternalNodeId(parent));
			}
		}
		/// <summary>
		/// Only tracked variable nodes are listed. The root filter compares with rootTag.Name plus
		/// "." by ordinal comparison, so root "A" keeps "A.B" but not "AB.C".
		/// </summary>
		public List<OpcUaTagInformation> GetAllNodeInformation(ITagInformation rootTag = null)
		{
			return _createdNodes.Values.OfType<OpcDataVariableNode>().Select(x => new OpcUaTagInformation(x)).Where(x => rootTag == null || x.Name.StartsWith(rootTag.Name + ".", StringComparison.Ordinal)).ToList();
		}
		/// <summary>
		/// Returns the value the node holds after the change is applied, or null when the id is not
		/// a variable node. The stored current value follows the write, so ReadNodeValue returns it.
		/// </summary>
		public object WriteNodeValue(OpcContext context, string nodeId, object value)
		{
			var node = GetNodeForExternalOrOpcId(nodeId) as OpcDataVariableNode;
			if (node == null)
				return null;
			// DataChanged is not raised directly by this method; the cache is updated only for ids
			// already cached.
			node.Value = value;
			node.ApplyChanges(context);
			if (_currentNodeValues.ContainsKey(nodeId))
				_currentNodeValues[nodeId] = node.Value;
			return node.Value;
		}
		public object ReadNodeValue(string nodeId)
		{
			// The cached value wins over the node's own Value when both exist.
			if (_currentNodeValues.ContainsKey(nodeId))
				return _currentNodeValues[nodeId];
			var node = GetNodeForExternalOrOpcId(nodeId) as OpcDataVariableNode;
			return node?.Value;
		}
		public Type GetCSharpNodeType(string nodeId)
		{
			var node = GetNodeForExternalOrOpcId(nodeId) as OpcDataVariableNode;
			// ValueRank 1 marks a one-dimensional array in OPC UA, and this flag is passed to
			// ToType.
			return node?.DataType.ToType(node.ValueRank == 1);
		}
		public void RegisterNode(string nodeId)
		{
		}
		public void UnregisterNode(string nodeId)
		{
		}
		internal string GetNodeIdForDisplayNamePath(string[] path)
		{
			// For index 2 and path ["A","B"] this returns "2:A.B"; an empty path gives null.
			if (!path.Any())
				return null;
			return $"{DefaultNamespaceIndex}:{string.Join(".", path)}";
		}
		private void NotifyDataChanged(string nodeId)
		{
            DataChanged?.Invoke(this, new CALREFEN.Common.Utility.EventArgs<string>(nodeId));
		}
	}
}
