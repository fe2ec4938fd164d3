/*
 * Defines a serializable snapshot record with an id, a display name, two timestamps and an untyped
 * data payload. SnapshotCollection wraps these records in a ComponentCollection, built either
 * empty or from an existing sequence.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Product
{
    [Serializable]
    [DataContract]
    public class Snapshot
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Typed as object, so the payload's runtime type is decided by whoever stores it.
        /// </summary>
        [DataMember]
        public object Data { get; set; }

        [DataMember]
        public DateTime LastTimeUsed { get; set; }
    }

    public class SnapshotCollection : ComponentCollection<Snapshot>
    {
        public SnapshotCollection()
        { }

        public SnapshotCollection(System.Collections.Generic.IEnumerable<Snapshot> items) : base(items) { }
    }
}
