/*
 * Category node that carries the asynchronous OPC node service, so derived categories can pass it
 * to the data nodes and triggers they create.
 */
namespace CALREFEN.Toolkit.OPC
{
    public class OPCServiceCategoryNode : OPCCategoryNode
    {
        public OPCServiceCategoryNode(IOPCAsyncNodeService service, string category)
            : base(category)
        {
            Service = service;
        }

        public OPCServiceCategoryNode(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string category)
            : base(category, parentNode)
        {
            Service = service;
        }

        protected IOPCAsyncNodeService Service { get; private set; }
    }
}
