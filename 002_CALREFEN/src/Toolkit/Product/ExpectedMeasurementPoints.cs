using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Defines the measurement mode that shall be enforced with regard to the number of consecutive scans
    /// </summary>
    [DataContract]
    public class ExpectedMeasurementPoints : ICloneable<ExpectedMeasurementPoints>, ICloneable
    {
        /// <summary>
        /// Mode of the number of expected measurement points
        /// </summary>
        [DataMember]
        public ExpectedMeasurementPointsMode Mode { get; set; }

        /// <summary>
        /// Count of measurement points
        /// </summary>
        [DataMember]
        public int Count { get; set; } = 5;

        /// <summary>
        /// parameterless constructor for XML serialization.
        /// </summary>
        public ExpectedMeasurementPoints() { }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="mode">Mode to apply</param>
        /// <param name="count">Count to define</param>
        public ExpectedMeasurementPoints(ExpectedMeasurementPointsMode mode, int count)
        {
            Mode = mode;
            Count = count;
        }

        protected bool Equals(ExpectedMeasurementPoints other)
        {
            return Mode == other.Mode && Count == other.Count;
        }

        /// <exclude />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((ExpectedMeasurementPoints) obj);
        }

        /// <exclude />
        public override int GetHashCode()
        {
            unchecked
            {
                // Count is xor-ed in directly; two instances with the same Mode and Count always
                // get the same hash.
                return ((int) Mode * 397) ^ Count;
            }
        }

        public ExpectedMeasurementPoints Clone()
        {
            return new ExpectedMeasurementPoints(Mode, Count);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
