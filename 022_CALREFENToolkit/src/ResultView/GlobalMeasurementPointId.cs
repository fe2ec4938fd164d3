/*
 * Identifies a measurement point by run, unit id, unit creation time and an optional index, as a
 * serializable value type usable as a dictionary or set key. Equality and hashing use RunId,
 * UnitId and Index, so two ids that differ only in UnitCreateTime compare equal.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public struct GlobalMeasurementPointId : IEquatable<GlobalMeasurementPointId>
    {
        [DataMember]
        public Guid RunId { get; set; }

        [DataMember]
        public string UnitId { get; set; }

        [DataMember]
        public DateTime UnitCreateTime { get; set; }

        [DataMember]
        public int? Index { get; set; }

        public GlobalMeasurementPointId(Guid runId, string unitId, DateTime unitCreateTime, int? index = null)
            : this()
        {
            this.RunId = runId;
            this.UnitId = unitId;
            this.UnitCreateTime = unitCreateTime;
            this.Index = index;
        }

        /// <summary> Returns a measurement point (the src) instead of a point (the unit).
        /// Depending on this.Index, this function may return a new point or 'this'.</summary>
        public GlobalMeasurementPointId ToPointWithoutIndex()
        {
            // As a struct, returning this hands back a copy. Either way the result keeps RunId,
            // UnitId and UnitCreateTime and has no Index.
            return !this.Index.HasValue ? this : new GlobalMeasurementPointId(this.RunId, this.UnitId, this.UnitCreateTime);
        }

        #region Equality

        public bool Equals(GlobalMeasurementPointId other)
        {
            // UnitId is compared ordinally, and two null UnitIds count as equal. A null Index
            // equals only another null Index.
            return this.RunId.Equals(other.RunId) && string.Equals(this.UnitId, other.UnitId) && this.Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return (obj != null) && (obj is GlobalMeasurementPointId id && this.Equals(id));
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal ids get equal hash codes; a
            // null UnitId contributes 0.
            return (((this.RunId.GetHashCode() * 397) ^ (this.UnitId != null ? this.UnitId.GetHashCode() : 0)) * 397) ^ this.Index.GetHashCode();
        }

        public static bool operator ==(GlobalMeasurementPointId left, GlobalMeasurementPointId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GlobalMeasurementPointId left, GlobalMeasurementPointId right)
        {
            return !left.Equals(right);
        }

        #endregion
    }
}
