/*
 * A writable boolean OPC data node, so it reports service changes typed as bool.
 */
namespace CALREFEN.Toolkit.OPC
{
    public class OPCTrigger : OPCServiceDataNode<bool>
    {
        public OPCTrigger(IOPCAsyncNodeService service, OPCCategoryNode parentNode, string name)
            : base(service, parentNode, name, true)
        {
        }
    }
}
