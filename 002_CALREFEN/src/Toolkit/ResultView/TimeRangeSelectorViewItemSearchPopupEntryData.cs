/*
 * Value-like record of one search popup entry: a time range, product name, unit ID and run ID.
 * Both Equals overloads, GetHashCode and the == and != operators all compare these five fields.
 * Two entries built separately with equal fields therefore count as the same key. The setters are
 * public, so changing a field while an entry sits in a hash-based collection changes its hash
 * code. Clone builds a new instance with the same values.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.ResultView
{
    [DataContract]
    public class TimeRangeSelectorViewItemSearchPopupEntryData :
        IEquatable<TimeRangeSelectorViewItemSearchPopupEntryData>, ICloneable<TimeRangeSelectorViewItemSearchPopupEntryData>, ICloneable
    {
        [DataMember]
        public DateTime CreateTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string UnitId { get; set; }

        [DataMember]
        public Guid RunId { get; set; }

        public TimeRangeSelectorViewItemSearchPopupEntryData(DateTime createTime, DateTime endTime, string productName, string unitId, Guid runId)
        {
            CreateTime = createTime;
            EndTime = endTime;
            ProductName = productName;
            UnitId = unitId;
            RunId = runId;
        }

        TimeRangeSelectorViewItemSearchPopupEntryData() { }

        public bool Equals(TimeRangeSelectorViewItemSearchPopupEntryData other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // string.Equals is ordinal and treats two null strings as equal. The Guid comparison
            // goes through object.Equals and compares values.
            return CreateTime.Equals(other.CreateTime)
                && EndTime.Equals(other.EndTime)
                && string.Equals(ProductName, other.ProductName)
                && string.Equals(UnitId, other.UnitId)
                && Equals(RunId, other.RunId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Instances of different runtime types are never equal, even when their fields match.
            return obj.GetType() == GetType() && Equals((TimeRangeSelectorViewItemSearchPopupEntryData) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in with the multiplier 397, and unchecked lets the products
                // wrap around. Null strings add 0, consistent with Equals treating two nulls as
                // equal.
                var hashCode = CreateTime.GetHashCode();
                hashCode = (hashCode*397) ^ EndTime.GetHashCode();
                hashCode = (hashCode*397) ^ (ProductName != null ? ProductName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (UnitId != null ? UnitId.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ RunId.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(TimeRangeSelectorViewItemSearchPopupEntryData left, TimeRangeSelectorViewItemSearchPopupEntryData right)
        {
            // The two-argument Equals here is the static object.Equals. It returns true for two
            // nulls and false when only one side is null, and otherwise calls the override above,
            // so the operator never calls itself.
            return Equals(left, right);
        }

        public static bool operator !=(TimeRangeSelectorViewItemSearchPopupEntryData left, TimeRangeSelectorViewItemSearchPopupEntryData right)
        {
            return !Equals(left, right);
        }

        public TimeRangeSelectorViewItemSearchPopupEntryData Clone()
        {
            return new TimeRangeSelectorViewItemSearchPopupEntryData(CreateTime, EndTime, ProductName, UnitId, RunId);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
