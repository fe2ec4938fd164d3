/*
 * Holds the product's snapshot collection, created empty in the constructor, and declares a limit
 * of 100 unused snapshots.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    [ReflectionKnownType(Common.Reflection.ReflectionScope.Global)]
    public class ProductSnapshotsSetting : ProductPart
    {
        public const int MaximumNumberOfUnusedSnapshots = 100;

        [DataMember]
        public SnapshotCollection Snapshots { get; set; }

        public ProductSnapshotsSetting()
        {
            Snapshots = new SnapshotCollection();
        }
    }
}
