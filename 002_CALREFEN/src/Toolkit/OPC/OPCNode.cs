/*
 * Base of the OPC node tree: a name, an optional parent category, and abstract Register and
 * Unregister. The dotted full name built here is the key that the service-backed nodes pass to the
 * service.
 */
namespace CALREFEN.Toolkit.OPC
{
    public abstract class OPCNode
    {
        private const char Delimiter = '.';

        protected OPCNode(string name)
        {
            Name = name;
        }

        protected OPCNode(string name, OPCCategoryNode parentNode)
            : this(name)
        {
            ParentNode = parentNode;
        }

        protected OPCCategoryNode ParentNode { get; private set; }

        public string Name { get; private set; }

        public string FullName
        {
            get
            {
                // The name is built recursively from the root. For example, "Speed" under "Line"
                // under a root "Plant" gives "Plant.Line.Speed", while a node without a parent
                // returns its bare name.
                if (ParentNode == null)
                {
                    return Name;
                }

                return ParentNode.FullName + Delimiter + Name;
            }
        }

        public abstract void Register();

        public abstract void Unregister();

        public override string ToString()
        {
            return FullName;
        }
    }
}
