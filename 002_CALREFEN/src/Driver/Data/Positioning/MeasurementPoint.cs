using System;
using System.Collections.Generic;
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
    public class MeasurementPoint
    {
        /// <summary>
        /// Parameterless constructor for serializers; PositionValues stays null.
        /// </summary>
        public MeasurementPoint() { }
        
        public MeasurementPoint(double[] positionValues)
        {
            PositionValues = positionValues;
        }

        /// <summary>
        /// Index is the measurement point index taken from the action position.
        /// </summary>
        public MeasurementPoint(double[] positionValues, int index) : this(positionValues)
        {   
            Index = index;
        }
        
        public int Index { get; set; }

        public double[] PositionValues { get; set; }
        
        /// <summary>
        /// Equality compares PositionValues only and ignores Index, so two points at the same
        /// coordinates are equal whatever their index.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            return Equals(obj as MeasurementPoint);
        }

        public override int GetHashCode()
        {
            // Hashes the array contents only and ignores Index, matching Equals.
            return PositionValues?.Aggregate(17, (hash, value) => unchecked(hash * 397 ^ value.GetHashCode())) ?? 0;
        }

        public bool Equals(MeasurementPoint other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Throws if either PositionValues array is null.
            return PositionValues.SequenceEqual(other.PositionValues);
        }
    }

    public static class MeasurementPointHelper
    {
        /// <summary>
        /// Creates a list of measurement points from the path. Currently this
        /// method just extracts the PositionValues from the ActionPositions
        /// in those Moves where we know a measurement is taken.
        /// </summary>
        /// <param name="path">The path to get the measurement points from.</param>
        /// <returns>The list of measurement points.</returns>
        public static IList<MeasurementPoint> ExtractMeasurementPoints(Path path)
        {
            // Pairs each move with its action positions, then keeps those whose channel mask has
            // bit 0 set in its lowest byte.
            return path.PositioningTargets
                .SelectMany(move => move.ActionPositions, (move, position) => new {move, position})
                .Where(a => 0x1 == (BitConverter.GetBytes(a.position.MeasChannelMask)[0] & 0x1)) 
                .Select(a => new MeasurementPoint(a.position.PositionValues, a.position.MeasPointIndex))
                .ToList();
        }
    }
}
