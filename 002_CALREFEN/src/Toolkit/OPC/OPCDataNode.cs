/*
 * Abstract leaf of the OPC node tree that adds untyped value reading and writing.
 */
namespace CALREFEN.Toolkit.OPC
{
    public abstract class OPCDataNode : OPCNode
    {
        protected OPCDataNode(string name, OPCCategoryNode parentNode)
            : base(name, parentNode)
        {
        }

        public abstract object GetValue();

        public abstract void SetValue(object value);
    }
}
