using System;
using System.Linq;

namespace Callania.Rendering.Wpf.Util
{
    /// <summary>
    /// Represents a 1D integer range. It is used to find data points of "float-indexed" (unchecked monotone increasing / decreasing)
    /// indices that lie within a range (FromTo, FromUntil) determined by means of FloatIndexedAttribute<float[], float>.GetIndexRange.
    /// </summary>
    public struct IndexRange: IEquatable<IndexRange>
    {
        /// <summary>
        /// A 'From' index. Can reference an item after <see cref="ToIndex"/>.
        /// </summary>
        public int FromIndex { get; set; }

        /// <summary>
        /// A 'To' index. Can reference an item before <see cref="FromIndex"/>.
        /// </summary>
        public int ToIndex { get; set; }

        /// <summary>
        /// Returns minimum of <see cref="FromIndex"/> and <see cref="ToIndex"/>.
        /// It's always <see cref="FromIndex"/> if <see cref="IndexRange"/> is forward.
        /// </summary>
        public int MinIndex => IsForward ? FromIndex : ToIndex + 1;

        /// <summary>
        /// Returns maximum of <see cref="FromIndex"/> and <see cref="ToIndex"/>.
        /// It's always <see cref="ToIndex"/> if <see cref="IndexRange"/> is forward.
        /// </summary>
        public int MaxIndex => IsForward ? ToIndex - 1 : FromIndex;

        /// <summary>
        /// Indicates whether the range is valid. Valid range has <see cref="FromIndex"/>
        /// and <see cref="ToIndex"/> indices that are greater than <see cref="int.MinValue"/> and
        /// smaller than <see cref="int.MaxValue"/> - to avoid overflow.
        /// </summary>
        public bool IsValid => FromIndex > int.MinValue && FromIndex < int.MaxValue;

        /// <summary>
        /// An empty range with <see cref="FromIndex"/> and <see cref="ToIndex"/> indices equal to 0.
        /// </summary>
        public static readonly IndexRange Empty;

        /// <summary>
        /// Indicates whether the range is an empty range.
        /// </summary>
        public bool IsEmpty => FromIndex == ToIndex;

        /// <summary>
        /// Indicates whether the range is a forward iterating range.
        /// </summary>
        public bool IsForward => FromIndex < ToIndex;

        /// <summary>
        /// Indicates whether the range is a backward iterating range.
        /// </summary>
        public bool IsBackward => FromIndex > ToIndex;

        /// <summary>
        /// Number of indices contained in the range.
        /// </summary>
        public int Count => FromIndex <= ToIndex ? ToIndex - FromIndex : FromIndex - ToIndex;

        /// <summary>
        /// Index increment corresponding to the direction of iteration.
        /// </summary>
        public int Increment => IsForward ? 1 : IsBackward ? -1 : 0;

        /// <summary>
        /// Tests whether a given index is within the bounds of a specified range.
        /// </summary>
        /// <param name="i">An integer that specifies the index to test.</param>
        /// <returns>True if i is within the bounds of the range, otherwise, false.</returns>
        public bool Contains(int i) => (IsForward && (i >= FromIndex && i < ToIndex))
                                       || (i <= FromIndex && i > ToIndex);

        /// <summary>
        /// Tests whether the other range is contained within this range.
        /// </summary>
        /// <param name="other">A range that specifies the another range to test.</param>
        /// <returns>True if the other range is within the bounds of this range, otherwise, false.</returns>
        public bool Contains(IndexRange other)
        {
            // A forward range covers [From, To). A backward range covers (To, From], which is the
            // same as [To+1, From+1).
            if (IsForward)
            {
                return other.IsForward && (FromIndex <= other.FromIndex && ToIndex >= other.ToIndex)
                       || other.IsBackward && (FromIndex <= other.ToIndex + 1 && ToIndex > other.FromIndex);
            }

            if (IsBackward)
            {
                return other.IsBackward && (other.FromIndex <= FromIndex && other.ToIndex >= ToIndex)
                       || other.IsForward && (other.FromIndex > ToIndex && other.ToIndex <= FromIndex + 1);
            }

            return false;
        }

        /// <summary>
        /// Tests whether the other range intersects with this range.
        /// </summary>
        /// <param name="other">A range that specifies the ranges to test.</param>
        /// <returns>True if the other range intersects with this range, otherwise, false.</returns>
        public bool Intersects(IndexRange other)
        {
            // Intersects only returns true when both ranges are non-empty. An empty range
            // intersects nothing.
            if (IsForward)
            {
                return other.IsForward && (FromIndex < other.ToIndex && ToIndex > other.FromIndex)
                       || other.IsBackward && ToIndex - other.ToIndex > 1 && FromIndex <= other.FromIndex;
            }

            if (IsBackward)
            {
                return other.IsBackward && (other.FromIndex > ToIndex && other.ToIndex < FromIndex)
                       || other.IsForward && other.ToIndex - ToIndex > 1 && other.FromIndex <= FromIndex;
            }

            return false;
        }

        /// <summary>
        /// Calculates the intersection of the given range with this range. If there is no intersection then an empty range is returned.
        /// </summary>
        public void Intersect(IndexRange other)
        {
            if (!Intersects(other))
            {
                this = Empty;
                return;
            }

            // A forward range keeps the larger start and the smaller exclusive end.
            if (IsForward)
            {
                if (other.IsForward)
                {
                    FromIndex = Math.Max(FromIndex, other.FromIndex);
                    ToIndex = Math.Min(ToIndex, other.ToIndex);
                }
                else // other.IsBackward
                {
                    // The backward other (To, From] is first converted to the forward form [To+1,
                    // From+1) and then intersected.
                    FromIndex = Math.Max(FromIndex, other.ToIndex + 1);
                    ToIndex = Math.Min(ToIndex, other.FromIndex + 1);
                }
            }
            else
            {
                if (other.IsBackward)
                {
                    // For two backward ranges, the smaller From and the larger exclusive To are
                    // kept.
                    FromIndex = Math.Min(FromIndex, other.FromIndex);
                    ToIndex = Math.Max(ToIndex, other.ToIndex);
                }
                else // other.IsForward
                {
                    // The forward other [From, To) is converted to the backward form (From-1,
                    // To-1].
                    FromIndex = Math.Min(FromIndex, other.ToIndex - 1);
                    ToIndex = Math.Max(ToIndex, other.FromIndex - 1);
                }
            }
        }

        /// <summary>
        /// Calculates the intersection of the given range with the specified range. If there is no intersection then an empty range is returned.
        /// </summary>
        public static IndexRange Intersect(IndexRange range, IndexRange other)
        {
            IndexRange result = range;
            result.Intersect(other);
            return result;
        }


        /// <summary>
        /// Extends the range to include the provided index. If the index falls within the current range it does nothing.
        /// </summary>
        public void Union(int i)
        {
            if (IsForward)
            {
                // An index at or past the exclusive end moves ToIndex just past it. An index before
                // FromIndex replaces FromIndex.
                if (i >= ToIndex) //extend
                    ToIndex = i + 1;
                else if (i < FromIndex)
                    FromIndex = i;
            }
            else if (IsBackward)
            {
                if (i <= ToIndex) //extend
                    ToIndex = i - 1;
                else if (i > FromIndex)
                    FromIndex = i;
            }
            else
            {
                // An empty range becomes the backward range (i-1, i], which holds exactly i.
                FromIndex = i;
                ToIndex = i - 1; //From=To+1 for Empty range
            }
        }


        /// <summary>
        /// Extends the range to include the provided range. If the given range falls within the current range it does nothing.
        /// </summary>
        public void Union(IndexRange other)
        {
            // The union keeps the outer bounds. The other range is converted to this range's
            // direction first, using the same From+1 / To-1 shifts as Intersect.
            if (IsForward)
            {
                if (other.IsForward)
                {
                    FromIndex = Math.Min(FromIndex, other.FromIndex);
                    ToIndex = Math.Max(ToIndex, other.ToIndex);
                }
                else if (other.IsBackward)
                {
                    FromIndex = Math.Min(FromIndex, other.ToIndex + 1);
                    ToIndex = Math.Max(ToIndex, other.FromIndex + 1);
                }
            }
            else if (IsBackward)
            {
                if (other.IsBackward)
                {
                    FromIndex = Math.Max(FromIndex, other.FromIndex);
                    ToIndex = Math.Min(ToIndex, other.ToIndex);
                }
                else if (other.IsForward)
                {
                    FromIndex = Math.Max(FromIndex, other.ToIndex - 1);
                    ToIndex = Math.Min(ToIndex, other.FromIndex - 1);
                }
            }
            else // IsEmpty
            {
                // Union with an empty range copies other as it is.
                this = other;
            }
        }


        /// <summary>
        /// Calculates the range that includes the specified range and index.
        /// </summary>
        public static IndexRange Union(IndexRange range, int i)
        {
            IndexRange result = range;
            result.Union(i);
            return result;
        }

        /// <summary>
        /// Calculates the range that includes the specified range and other range.
        /// </summary>
        public static IndexRange Union(IndexRange range, IndexRange other)
        {
            IndexRange result = range;
            result.Union(other);
            return result;
        }

        /// <summary>
        /// Creates a range with specified indices as the start and end indices.
        /// </summary>
        /// <param name="fromIndex">The start index of the range.</param>
        /// <param name="toIndex">The end index of the range.</param>
        public IndexRange(int fromIndex, int toIndex)
        {
            // The struct is zeroed first so the auto-property setters can be used in the
            // constructor.
            this = new IndexRange();
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }

        /// <summary>
        /// Creates a range with specified indices as the start and end indices.
        /// </summary>
        /// <param name="fromIndex">The start index of the range.</param>
        /// <param name="toIndex">The end index of the range.</param>
        /// <param name="sortOrder">Sorting order to be applied on the provided indices.</param>
        public IndexRange(int fromIndex, int toIndex, SortOrder sortOrder) : this(fromIndex, fromIndex)
        {
            // Chaining to this(fromIndex, fromIndex) starts the range empty. ToIndex is set only
            // when the pair matches the requested order, so a mismatch gives an empty range at
            // fromIndex.
            switch (sortOrder)
            {
                case SortOrder.Ascending:
                {
                    if (fromIndex < toIndex)
                        ToIndex = toIndex;
                }
                    break;

                case SortOrder.Descending:
                {
                    if (toIndex < fromIndex)
                        ToIndex = toIndex;
                }
                    break;
                // Any other order accepts the pair as given, in either direction.
                default:
                {
                    ToIndex = toIndex;
                }
                    break;
            }
        }

        /// <summary>
        /// A string representation of the range.
        /// </summary>
        public override string ToString() => $"{nameof(IndexRange)} = [{FromIndex},{ToIndex})";
        
        /// <inheritdoc />
        public bool Equals(IndexRange other) => FromIndex == other.FromIndex && ToIndex == other.ToIndex;

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            return obj is IndexRange value && Equals(value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap instead of throwing on large indices.
                return (FromIndex * 397) ^ ToIndex;
            }
        }

        /// <summary>
        /// These resolve to object.Equals, which boxes both structs and then reaches the typed
        /// Equals.
        /// </summary>
        public static bool operator ==(IndexRange left, IndexRange right) => Equals(left, right);

        public static bool operator !=(IndexRange left, IndexRange right) => !Equals(left, right);
    }
}
