/*
 * Groups service-backed OPC data nodes under one category in a private list. Each node added here
 * is registered with the service straight away. Removal acts only on nodes this category holds,
 * and Register and Unregister walk only this private list, not the lists of the base category
 * class.
 */
using CALREFEN.Common.Utility;
using System;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.OPC
{
    public class DataOPCCategoryNode : OPCServiceCategoryNode
    {
        private readonly List<OPCServiceDataNode> _nodes;

        public DataOPCCategoryNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string category)
            : base(service, parentNode, category)
        {
            _nodes = new List<OPCServiceDataNode>();
        }

        public OPCServiceDataNode<TType> AddDataNode<TType>(string name, bool writable = false)
        {
            var node = new OPCServiceDataNode<TType>(Service, this, name, writable);
            // The node is registered before it is listed, so the caller gets a node that is
            // already declared to the service.
            node.Register();
            _nodes.Add(node);
            return node;
        }

        public OPCDataNode AddDataNode(string name, Type type, bool writable = false)
        {
            var node = new OPCServiceDataNode(Service, this, name, type, writable);
            node.Register();
            _nodes.Add(node);
            return node;
        }

        public void RemoveDataNode(OPCServiceDataNode node)
        {
            // Nodes this category did not create are ignored, so removing the same node twice does
            // nothing the second time.
            if (!_nodes.Contains(node))
            {
                return;
            }
            node.Unregister();
            _nodes.Remove(node);
        }

        public override void Register()
        {
            foreach (var node in _nodes)
            {
                node.Register();
            }
        }

        public override void Unregister()
        {
            // The list is left intact, so a later Register declares the same nodes to the service
            // again.
            foreach (var node in _nodes)
            {
                node.Unregister();
            }
        }
    }
}
