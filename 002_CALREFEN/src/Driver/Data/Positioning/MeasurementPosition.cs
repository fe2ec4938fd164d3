using System.Linq;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    /// This Object defines a position from the measurement fe. all possible 
    /// axis and action positions from a measurment are one MeasurementPositon
    /// the group id is the index of the measurment in your path (fe. 1 - 246) 
    /// for a path with 246 measurements. 
    /// Measurement points and actions positions are equal. 
    /// axis and action positions defines the positions in a position run fe. 
    /// one run over your path. 
    /// </summary>
    public class MeasurementPosition
    {
        /// <summary>
        /// Parameterless constructor for serializers; PositionValues stays null.
        /// </summary>
        public MeasurementPosition() { }

        public MeasurementPosition(double[] positionValues)
        {
            PositionValues = positionValues;
        }

        public MeasurementPosition(double[] positionValues, int groupIndex)
        {
            PositionValues = positionValues;
            GroupIndex = groupIndex;
        }

        public double[] PositionValues { get; set; }

        public int GroupIndex { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            return Equals(obj as MeasurementPosition);
        }

        public override int GetHashCode()
        {
            // Hashes the array contents, so equal contents in separate arrays give the same hash.
            return ((PositionValues?.Aggregate(17, (h, v) => unchecked(h * 31 + v.GetHashCode())) ?? 0) * 397) ^ GroupIndex;
        }

        public bool Equals(MeasurementPosition other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Unlike MeasurementPoint, GroupIndex is part of equality. A null PositionValues on
            // either side throws.
            return PositionValues.SequenceEqual(other.PositionValues) && GroupIndex.Equals(other.GroupIndex);
        }
    }
}
