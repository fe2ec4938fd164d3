/*
 * Tree node that holds child categories and data nodes and passes Register and Unregister down to
 * them. Registration handles data nodes first, then child categories. Unregistration reverses that
 * order and then empties both lists, so after Unregister the category has no children and a second
 * Register does nothing.
 */
using System.Collections.Generic;

namespace CALREFEN.Toolkit.OPC
{
    public class OPCCategoryNode : OPCNode
    {
        public OPCCategoryNode(string category)
            : base(category)
        {
            Categories = new List<OPCCategoryNode>();
            DataNodes = new List<OPCDataNode>();
        }

        public OPCCategoryNode(string category, OPCCategoryNode parentNode)
            : base(category, parentNode)
        {
            Categories = new List<OPCCategoryNode>();
            DataNodes = new List<OPCDataNode>();
        }

        protected List<OPCCategoryNode> Categories { get; private set; }

        protected List<OPCDataNode> DataNodes { get; private set; }

        protected void AddDataNode(OPCDataNode dataNode)
        {
            DataNodes.Add(dataNode);
        }

        protected void AddCategory(OPCCategoryNode categoryNode)
        {
            Categories.Add(categoryNode);
        }

        public override void Register()
        {
            foreach (var dataNode in DataNodes)
            {
                dataNode.Register();
            }

            foreach (var category in Categories)
            {
                category.Register();
            }
        }

        public override void Unregister()
        {
            // Child categories go first, so their data nodes are released before the data nodes at
            // this level.
            foreach (var category in Categories)
            {
                category.Unregister();
            }

            foreach (var dataNode in DataNodes)
            {
                dataNode.Unregister();
            }

            Categories.Clear();
            DataNodes.Clear();
        }
    }
}
