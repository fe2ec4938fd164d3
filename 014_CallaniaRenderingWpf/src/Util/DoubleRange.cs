using System;
using System.Linq;

namespace Callania.Rendering.Wpf.Util;

/// <summary>
/// Represents a 1D continuous positive <see cref="double" /> number range.
/// </summary>
public struct DoubleRange : IEquatable<DoubleRange>
{
    /// <summary>
    /// Minimum of the range - start of the range.
    /// </summary>
    public double Min { get; set; }

    /// <summary>
    /// Maximum of the range - end of the range.
    /// </summary>
    public double Max { get; set; }
    
    /// <summary>
    /// Indicates whether the range is valid.
    /// A valid range has a Min value that is less than or equal to (smaller than) the Max value.  
    /// </summary>
    public bool IsValid => IsEmpty || Min <= Max;

    /// <summary>
    /// An empty range. The Min value is set to <see cref="double.PositiveInfinity"/>
    /// and the Max value to <see cref="double.NegativeInfinity"/>.
    /// </summary>
    public static readonly DoubleRange Empty = new()
                                               {
                                                   Min = double.PositiveInfinity,
                                                   Max = double.NegativeInfinity
                                               };
    /// <summary>
    /// Indicates whether the interval is an empty interval.
    /// </summary>
    public bool IsEmpty => Equals(Empty);

    /// <summary>
    /// A length of the range.
    /// </summary>
    public double Length => Max - Min;

    /// <summary>
    /// Tests whether a given number is in within the bounds
    /// of a specified range.
    /// </summary>
    /// <param name="d">
    /// A double that specifies the number to test.
    /// </param>
    /// <returns>
    /// True if d is within the bounds of the range, otherwise, false.
    /// </returns>
    public bool Contains(double d) => Min <= d && Max >= d;

    /// <summary>
    /// Tests whether the other range is contained within this range.
    /// </summary>
    /// <param name="other">
    /// A range that specifies the another range to test.
    /// </param>
    /// <returns>
    /// True if the other range is within the bounds of this range, otherwise, false.
    /// </returns>
    public bool Contains(DoubleRange other) => Min <= other.Min && Max >= other.Max;

    /// <summary>
    /// Tests whether the other range intersects with this range.
    /// </summary>
    /// <param name="other">
    /// A range that specifies the ranges to test.
    /// </param>
    /// <returns>
    /// True if the other range intersects with this range, otherwise, false.
    /// </returns>
    public bool Intersects(DoubleRange other) => Min <= other.Max && Max >= other.Min;

    /// <summary>
    /// Calculates the intersection of the given range with this range. If there is no intersection then an empty range is returned.
    /// </summary>
    public void Intersect(DoubleRange other)
    {
        // Disjoint ranges collapse to Empty rather than to an inverted Min > Max range.
        if (!Intersects(other))
        {
            // Assigning to this replaces both bounds at once, because this is a struct.
            this = Empty;
            return;
        }

        // The intersection keeps the larger Min and the smaller Max. For example, [0,10]
        // intersected with [5,20] gives [5,10].
        if (other.Min > Min)
        {
            Min = other.Min;
        }

        if (other.Max >= Max)
            return;

        Max = other.Max;
    }

    /// <summary>
    /// Calculates the intersection of the given range with the specified range. If there is no intersection then an empty range is returned.
    /// </summary>
    public static DoubleRange Intersect(DoubleRange range, DoubleRange other)
    {
        // The argument is a copy of the struct, so the mutating instance method leaves the
        // caller's range unchanged.
        DoubleRange result = range;
        result.Intersect(other);
        return result;
    }
    
    /// <summary>
    /// Extends the range to include the provided number. If the number falls within the current range it does nothing.
    /// </summary>
    public void Union(double d)
    {
        // Starting from Empty (+inf, -inf), both checks fire, so Union(3) yields [3,3].
        if (d < Min)
        {
            Min = d;
        }

        if (d <= Max)
            return;

        Max = d;
    }

    /// <summary>
    /// Extends the range to include the provided range. If the given range falls within the current range it does nothing.
    /// </summary>
    public void Union(DoubleRange other)
    {
        // Without this branch the infinite bounds of Empty would still produce the right result.
        // The shortcut also copies an empty or inverted other as it is.
        if (IsEmpty)
        {
            this = other;
            return;
        }

        // Outside the empty case, the union keeps the smaller Min and the larger Max, so a gap
        // between disjoint ranges becomes part of the result.
        if (other.Min < Min)
        {
            Min = other.Min;
        }

        if (other.Max <= Max)
            return;

        Max = other.Max;
    }

    /// <summary>
    /// Calculates the range that includes the specified range and number.
    /// </summary>
    public static DoubleRange Union(DoubleRange range, double d)
    {
        DoubleRange result = range;
        result.Union(d);
        return result;
    }

    /// <summary>
    /// Calculates the range that includes the specified range and other range.
    /// </summary>
    public static DoubleRange Union(DoubleRange range, DoubleRange other)
    {
        DoubleRange result = range;
        result.Union(other);
        return result;
    }

    /// <summary>
    /// Creates a range with specified numbers as the min. and max. values.
    /// </summary>
    /// <param name="d1">
    /// First number to use to set the bounds of the bounds.
    /// </param>
    /// <param name="d2">
    /// Second number to use to set the bounds of the bounds.
    /// </param>
    public DoubleRange(double d1, double d2)
    {
        // The struct is zeroed first so the auto-property setters can be called before every field
        // is assigned.
        this = new DoubleRange();

        // The bounds are normalised to either argument order. Equal inputs go through the else
        // branch and give the same [d,d].
        if (d1 < d2)
        {
            Min = d1;
            Max = d2;
        }
        else
        {
            Min = d2;
            Max = d1;
        }
    }

    /// <summary>
    /// Creates a range with specified numbers as the start and end values.
    /// </summary>
    public DoubleRange(double d1, double d2, SortOrder sortOrder)
    {
        // The struct is zeroed first so the auto-property setters can be used in the constructor.
        this = new DoubleRange();
        
        switch (sortOrder)
        {
            // Ascending accepts only d1 <= d2. A reversed pair gives Empty instead of being
            // swapped.
            case SortOrder.Ascending:
            {
                if (d1 <= d2)
                {
                    Min = d1;
                    Max = d2;
                }
                else
                    this = Empty;

                break;
            }
            // Descending accepts only d2 <= d1. Otherwise the result is Empty.
            case SortOrder.Descending:
            {
                if (d2 <= d1)
                {
                    Min = d2;
                    Max = d1;
                }
                else
                    this = Empty;

                break;
            }
            // Any other order swaps the arguments as needed, like the two-argument constructor.
            default:
            {
                if (d1 < d2)
                {
                    Min = d1;
                    Max = d2;
                }
                else
                {
                    Min = d2;
                    Max = d1;
                }
                break;
            }
        }
    }

    /// <summary>
    /// A string representation of the range.
    /// </summary>
    public override string ToString() => $"{nameof(DoubleRange)} = [{Min},{Max}]";
    
    /// <inheritdoc />
    public bool Equals(DoubleRange other) => Min == other.Min && Max == other.Max;

    /// <summary>
    /// Boxed values of any other type compare unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        return obj is DoubleRange value && Equals(value);
    }

    public override int GetHashCode()
    {
        // unchecked lets the multiply wrap instead of throwing. 397 spreads the Min hash before
        // Max is XORed in.
        unchecked
        {
            int hashCode = Min.GetHashCode();
            hashCode = (hashCode * 397) ^ Max.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// == and != use exact bound equality, which means IsEmpty holds only for the exact (+inf,
    /// -inf) pair.
    /// </summary>
    public static bool operator ==(DoubleRange left, DoubleRange right) => left.Equals(right);

    public static bool operator !=(DoubleRange left, DoubleRange right) => !left.Equals(right);
}
