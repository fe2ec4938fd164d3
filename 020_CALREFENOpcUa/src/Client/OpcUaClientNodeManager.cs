/*
 * Wraps an OpcClient session so callers can address nodes by plain string ids instead of OpcNodeId
 * values. String ids are turned into OpcNodeId values by GetNodeId. Creation builds missing parent
 * folders one path segment at a time. Browsing flattens the address space into OpcUaTagInformation
 * lists. Change subscriptions go through OpcUaClientSubscriptionsManager, and their handles are
 * kept in _registeredNodes so that UnregisterNode can cancel them later. Data-change callbacks
 * from the subscriptions are re-raised as DataChanged with a path-formatted id and the raw value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.UaFx;
using Opc.UaFx.Client;
using Opc.UaFx.Services;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Opc.UA.Client;
using CALREFEN.Opc.Ua.Server;

namespace CALREFEN.Opc.Ua.Client
{
    /// <summary>
    /// Holds no connection logic: the OpcClient passed in must already be connected before any
    /// method that browses, reads or writes is called.
    /// </summary>
    internal class OpcUaClientNodeManager
    {
        private readonly OpcClient _client;
        private readonly OpcNamespace _namespace;
        private readonly OpcUaClientSubscriptionsManager _subscriptionsManager;
        /// <summary>
        /// Keyed by the id string exactly as the caller passed it, so "x" and an "ns=" form of the
        /// same node count as two separate registrations.
        /// </summary>
        private readonly IDictionary<string, long> _registeredNodes;

        public event EventHandler<EventArgs<string, object>> DataChanged;

        public OpcUaClientNodeManager(OpcClient client, OpcNamespace opcNamespace)
        {
            _client = client;
            _namespace = opcNamespace;
            _registeredNodes = new Dictionary<string, long>();
            _subscriptionsManager = new OpcUaClientSubscriptionsManager(client);
        }

        /// <summary>
        /// Checks whether a node exists.
        /// </summary>
        /// <param name="nodeId">The ID of the node to check.</param>
        /// <returns><c>True</c> if the node exists.</returns>
        public bool ExistsNode(string nodeId)
        {
            return BrowseNode(nodeId) != null;
        }

        /// <summary>
        /// Browses all the nodes of the server or of a given root tag.
        /// </summary>
        /// <param name="rootTag">
        /// The optional root tag from which to browse.
        /// If <c>null</c>, browse from the object folder node.
        /// </param>
        /// <returns>A list of all child nodes.</returns>
        public List<OpcUaTagInformation> GetAllNodeInformation(OpcUaTagInformation rootTag = null)
        {
            // With no root tag, browsing starts at the standard Objects folder; otherwise the
            // tag's Id is cast to an OpcNodeId.
            var objectsFolder =
                _client.BrowseNode(rootTag == null ? OpcObjectTypes.ObjectsFolder : (OpcNodeId)rootTag.Id);

            // The start node itself is not included, only its descendants, which get a null parent
            // at the first level.
            return BrowseNodes(null, objectsFolder.Children());
        }

        /// <summary>
        /// Creates a node to be managed on the server if is not already present.
        /// </summary>
        /// <param name="nodeId">The ID for the node which is to be created.</param>
        public void CreateVariableNode<T>(string nodeId, T value)
        {
            // Makes creation a no-op when the full id already resolves, so repeated registration
            // of a tag does not touch the server.
            if (ExistsNode(nodeId))
            {
                return;
            }

            CreateVariableNode(nodeId, value, 1, null);
        }

        /// <summary>
        /// Recurses one segment per level. Splitting into at most level + 1 parts leaves the
        /// unsplit remainder last, so Length == level + 1 means more segments follow and this one
        /// is a folder. For segments A, B and C: level 1 gives [A, "B…C"] (folder A), level 2 gives
        /// [A, B, C] (folder B), level 3 still gives 3 parts, not 4, so C becomes the variable.
        /// </summary>
        private void CreateVariableNode<T>(string nodeId, T value, int level, OpcNodeId parentNodeId)
        {
            var splittedNodeId = nodeId.Split(OpcUaServerNodeManager.NodeNameSeparators, level + 1);

            // check if parent node already exists, create if not
            var browsingNode = _client.BrowseNode(parentNodeId ?? OpcObjectTypes.ObjectsFolder);
            // SingleOrDefault throws if two children share this name.
            var node = browsingNode.Children().SingleOrDefault(x => x.Name.Value == splittedNodeId[level - 1]);
            if (node != null)
            {
                // An existing folder is descended into; if the final variable segment already
                // exists, nothing is created.
                if (splittedNodeId.Length == level + 1)
                {
                    CreateVariableNode(nodeId, value, level + 1, node.NodeId);
                }
                return;
            }

            // A segment such as "2:Tank" gets the display name "Tank", the text after the first
            // colon; a segment ending in ':' is kept whole.
            var displayName = new OpcName(
                splittedNodeId[level - 1].Contains(":") && !splittedNodeId[level - 1].EndsWith(":")
                    ? splittedNodeId[level - 1].Split(':')[1]
                    : splittedNodeId[level - 1],
                _namespace);

            if (splittedNodeId.Length == level + 1)
            {
                // The folder id is the nodeId with the remainder and one separator character cut
                // off. For "A.B.C" at level 1: 5 − (3 + 1) = 1, giving "A"; at level 2 it gives
                // "A.B".
                var newNodeId =
                    new OpcNodeId(
                        OpcUaTagInformation.GetNameWithoutNamespace(nodeId.Substring(0, nodeId.Length -
                                                                                        (splittedNodeId[level].Length +
                                                                                         1))),
                        _namespace);
                // The id returned by CreateNode, which may be the requested id if the node already
                // existed, becomes the parent for the next level.
                var newlyCreatedNodeId = CreateNode(new OpcAddFolderNode(
                    displayName,
                    newNodeId,
                    parentNodeId ?? OpcObjectTypes.ObjectsFolder));

                CreateVariableNode(nodeId, value, level + 1, newlyCreatedNodeId);
            }
            else
            {
                // The variable takes the whole nodeId, without its namespace prefix, as its string
                // identifier in _namespace.
                var newVariableNodeId = new OpcNodeId(OpcUaTagInformation.GetNameWithoutNamespace(nodeId), _namespace);
                var newVariableParentNodeId = parentNodeId ?? OpcObjectTypes.ObjectsFolder;

                var addDataVariableNode = new OpcAddDataVariableNode<T>(displayName,
                                                                        newVariableNodeId,
                                                                        newVariableParentNodeId,
                                                                        value);
                CreateNode(addDataVariableNode);
            }
        }

        private OpcNodeId CreateNode(OpcAddNode node)
        {
            try
            {
                var result = _client.AddNode(node);
                if (result.IsGood)
                {
                    return result.NodeId;
                }
                // BadNodeIdExists counts as success. The requested id is returned so creation
                // continues beneath it.
                if (result.Code == OpcStatusCode.BadNodeIdExists)
                {
                    return node.NodeId;
                }
                // This throw is also caught below, so it is logged once before it propagates.
                throw new Exception($"Node '{node.NodeId}' could not be created: {result.Description}");
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Removes the given node.
        /// </summary>
        /// <param name="nodeId">The ID of the node to be removed.</param>
        public void RemoveNode(string nodeId)
        {
            // Removing an id that does not resolve is silently ignored.
            var nodeInfo = BrowseNode(nodeId);
            if (nodeInfo != null)
            {
                _client.DeleteNode(nodeInfo.NodeId);
            }
        }

        public void OnDataChanged(object sender, OpcDataChangeReceivedEventArgs args)
        {
            // The id is rendered in Path format, which need not match the string the node was
            // registered with.
            var id = args.MonitoredItem.NodeId.ToString(OpcNodeIdFormat.Path);
            var val = args.Item.Value.Value;
            DataChanged?.Invoke(this, new EventArgs<string, object>(id, val));
        }

        /// <summary>
        /// Registers a node to listen for changes.
        /// </summary>
        /// <param name="nodeId">The ID of the node to register.</param>
        public void RegisterNode(string nodeId)
        {
            if (_registeredNodes.ContainsKey(nodeId))
            {
                return;
            }

            // The long returned by the subscriptions manager is the handle that UnsubscribeNode
            // needs later.
            var rc = _subscriptionsManager.SubscribeNodeToValueChangedEvent(GetNodeId(nodeId), OnDataChanged);
            _registeredNodes.Add(nodeId, rc);
        }

        /// <summary>
        /// Unregisters a node from listening for changes.
        /// </summary>
        /// <param name="nodeId">The ID of the node to unregister.</param>
        public void UnregisterNode(string nodeId)
        {
            if (!_registeredNodes.ContainsKey(nodeId))
            {
                return;
            }

            try
            {
                // A failed unsubscribe is only logged, and the entry is still removed, so the node
                // can be registered again.
                _subscriptionsManager.UnsubscribeNode(GetNodeId(nodeId), _registeredNodes[nodeId]);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            _registeredNodes.Remove(nodeId);
        }

        public Type GetCSharpNodeType(string nodeId)
        {
            var id = GetNodeId(nodeId);
            var dataType = _client.ReadNode(id, OpcAttribute.DataType)?.Value;
            var arrayDimensions = _client.ReadNode(id, OpcAttribute.ArrayDimensions)?.Value as uint[];
            // Only a single-dimension array maps to an array type; a node with two or more
            // dimensions is treated as scalar.
            var isArray = arrayDimensions != null && arrayDimensions.Length == 1;

            // Only a numeric DataType id can be mapped; a DataType id with a string or GUID
            // identifier falls through to the exception.
            if (dataType is OpcNodeId opcNodeId && opcNodeId.Value is uint typeCode)
            {
                return ((OpcDataType)typeCode).ToType(isArray);
            }

            throw new Exception("Cannot determine type of node with ID '" + nodeId + "'.");
        }

        /// <summary>
        /// Reads the value of a node.
        /// </summary>
        /// <param name="nodeId">The ID of the node to read.</param>
        /// <returns>The value of the node.</returns>
        public object ReadNodeValue(string nodeId)
        {
            try
            {
                return _client.ReadNode(GetNodeId(nodeId), OpcAttribute.Value)?.Value;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Writes a value to a node.
        /// </summary>
        /// <param name="nodeId">The ID of the node to write to.</param>
        /// <param name="value">The new value for the node.</param>
        public object WriteNodeValue(string nodeId, object value)
        {
            try
            {
                var status = _client.WriteNode(GetNodeId(nodeId), OpcAttribute.Value, value);
                if (status.IsBad)
                {
                    throw new Exception($"Failed to write value '{value}' to node '{nodeId}': {status.Description}");
                }

                // Reading the value back after a good write returns what the server actually
                // holds, at the cost of a second round trip.
                return ReadNodeValue(nodeId);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Flattens the tree depth-first. Only Variable or Object nodes are kept, and the "Server"
        /// object is skipped. A leaf is always added. An object with children adds only its
        /// descendants, while a variable with children is added after them. A node whose browse
        /// fails is logged and left out, so the result can be partial.
        /// </summary>
        private static List<OpcUaTagInformation> BrowseNodes(OpcUaTagInformation parent,
                                                               IEnumerable<OpcNodeInfo> nodes)
        {
            List<OpcUaTagInformation> tags = new List<OpcUaTagInformation>();

            foreach (var node in nodes)
            {
                string strNodeName = null;
                try
                {
                    if ((node.Category & OpcNodeCategory.Variable) != OpcNodeCategory.Variable &&
                            (node.Category & OpcNodeCategory.Object) != OpcNodeCategory.Object)
                    {
                        continue;
                    }

                    strNodeName = node.Name.Value;

                    if (node.Name.Value == "Server")
                    {
                        continue;
                    }

                    var newParent = new OpcUaTagInformation(node, parent);
                    var nodeChildren = node.Children().ToList();
                    if (nodeChildren.Any())
                    {
                        tags.AddRange(BrowseNodes(newParent, nodeChildren));

                        // add variable tags with child nodes also as normal tags
                        if ((node.Category & OpcNodeCategory.Variable) == OpcNodeCategory.Variable)
                        {
                            tags.Add(newParent);
                        }
                    }
                    else
                    {
                        // no child nodes? add to tag list
                        tags.Add(newParent);
                    }
                }
                catch (Exception e)
                {
                    // The name is still null if the failure happened before it was read, hence the
                    // placeholder.
                    Logger.Error("Error when trying to browse node \"" + (strNodeName ?? "???") + "\": " + e.Message);
                }
            }

            return tags;
        }

        internal OpcNodeId GetNodeId(string name)
        {
            if (name.StartsWith("ns="))
            {
                return OpcNodeId.Parse(name);
            }

            // Names without a namespace prefix are placed in this client's namespace; prefixed
            // names are parsed as given.
            return !OpcUaTagInformation.HasNamespaceInName(name)
                       ? new OpcNodeId(name, _namespace)
                       : OpcNodeId.Parse(name);
        }

        /// <summary>
        /// For own tags the id is built from the path text alone: path ["A","B"] with namespace
        /// index 2 gives "2:A.B", and an empty path gives null. Other tags are found by matching
        /// display names from the Objects folder, taking the first match at each step.
        /// </summary>
        internal string GetNodeIdForDisplayNamePath(string[] path, bool isOwnTag)
        {
            if (isOwnTag)
            {
                // First throws if the server's namespace table lacks this client's namespace URI.
                var idx = _client.Namespaces.First(x => x.Uri == _namespace.Uri).Index;

                return !path.Any()
                    ? null
                    : $"{idx}:{string.Join(".", path)}";
            }
            else
            {
                var node = _client.BrowseNode(OpcObjectTypes.ObjectsFolder);
                foreach (var displayName in path)
                {
                    node = node.Children().FirstOrDefault(x => (string)x.DisplayName == displayName);
                    if (node == null)
                    {
                        return null;
                    }
                }

                var id = node.NodeId;

                // Also covers an empty path, which leaves node at the Objects folder, an object,
                // so null is returned.
                if (!((node.Category & OpcNodeCategory.Variable) == OpcNodeCategory.Variable))
                {
                    return null;
                }

                return $"{id.NamespaceIndex}:{id.ValueAsString}";
            }
        }

        internal string GetDisplayNamePathForNodeId(string id)
        {
            // Builds the path by walking the first parent upward until the Objects folder:
            // Objects/A/B yields "A.B". A node outside that folder is walked until it has no
            // parent.
            var node = _client.BrowseNode(OpcNodeId.Parse(id));
            var name = (string)node.DisplayName;
            var parent = node.Parents().FirstOrDefault();
            while (parent != null && parent.NodeId != OpcObjectTypes.ObjectsFolder)
            {
                name = (string)parent.DisplayName + "." + name;
                parent = parent.Parents().FirstOrDefault();
            }

            return name;
        }

        public OpcNodeInfo BrowseNode(string nodeId)
        {
            var node = _client.BrowseNode(GetNodeId(nodeId));
            // Name?.IsNull != false is true both when Name is null and when it is a null name, so
            // either case reads as "not found".
            return node == null || node.Name?.IsNull != false ? null : node;
        }
    }
}
