/*
 * Product part holding a snapshot collection, created empty by the constructor, and a public limit
 * of 100 unused snapshots that this class does not enforce.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductSnapshotsSetting : ProductPart
    {
        public ProductSnapshotsSetting()
        {
            Snapshots = new SnapshotCollection();
        }

        [DataMember]
        public SnapshotCollection Snapshots { get; set; }

        public const int MaximumNumberOfUnusedSnapshots = 100;
    }
}
