using System;
using System.Linq;

namespace Callania.Rendering.Wpf.Util;

/// <summary>
/// Represents a 1D continuous positive <see cref="float" /> number range.
/// </summary>
public struct FloatRange : IEquatable<FloatRange>
{
    /// <summary>
    /// Minimum of the range - start of the range.
    /// </summary>
    public float Min { get; set; }

    /// <summary>
    /// Maximum of the range - end of the range.
    /// </summary>
    public float Max { get; set; }

    /// <summary>
    /// Indicates whether the range is valid.
    /// A valid range has a Min value that is less than or equal to (smaller than) the Max value.  
    /// </summary>
    public bool IsValid => IsEmpty || Min <= Max;

    /// <summary>
    /// An empty range. The Min value is set to <see cref="float.PositiveInfinity"/>
    /// and the Max value to <see cref="float.NegativeInfinity"/>.
    /// </summary>
    public static readonly FloatRange Empty = new()
                                              {
                                                  Min = float.PositiveInfinity,
                                                  Max = float.NegativeInfinity
                                              };
    /// <summary>
    /// Indicates whether the interval is an empty interval.
    /// </summary>
    public bool IsEmpty => Equals(Empty);

    /// <summary>
    /// A length of the range.
    /// </summary>
    public float Length => Max - Min;

    /// <summary>
    /// Tests whether a given number is in within the bounds
    /// of a specified range.
    /// </summary>
    /// <param name="f">
    /// A <see cref="float"/> that specifies the number to test.
    /// </param>
    /// <returns>
    /// True if f is within the bounds of the range, otherwise, false.
    /// </returns>
    public bool Contains(float f) => Min <= f && Max >= f;

    /// <summary>
    /// Tests whether the other range is contained within this range.
    /// </summary>
    /// <param name="other">
    /// A range that specifies the another range to test.
    /// </param>
    /// <returns>
    /// True if the other range is within the bounds of this range, otherwise, false.
    /// </returns>
    public bool Contains(FloatRange other) => Min <= other.Min && Max >= other.Max;

    /// <summary>
    /// Tests whether the other range intersects with this range.
    /// </summary>
    /// <param name="other">
    /// A range that specifies the ranges to test.
    /// </param>
    /// <returns>
    /// True if the other range intersects with this range, otherwise, false.
    /// </returns>
    public bool Intersects(FloatRange other) => Min <= other.Max && Max >= other.Min;

    /// <summary>
    /// Calculates the intersection of the given range with this range. If there is no intersection then an empty range is returned.
    /// </summary>
    public void Intersect(FloatRange other)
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
    public static FloatRange Intersect(FloatRange range, FloatRange other)
    {
        // The argument is a copy of the struct, so the mutating instance method leaves the
        // caller's range unchanged.
        FloatRange result = range;
        result.Intersect(other);
        return result;
    }

    /// <summary>
    /// Extends the range to include the provided number. If the number falls within the current range it does nothing.
    /// </summary>
    public void Union(float f)
    {
        // Starting from Empty (+inf, -inf), both checks fire, so Union(3) yields [3,3].
        if (f < Min)
        {
            Min = f;
        }

        if (f <= Max)
            return;

        Max = f;
    }

    /// <summary>
    /// Extends the range to include the provided range. If the given range falls within the current range it does nothing.
    /// </summary>
    public void Union(FloatRange other)
    {
        // This shortcut copies other unchanged, including when other is itself empty or inverted.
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
    public static FloatRange Union(FloatRange range, float f)
    {
        FloatRange result = range;
        result.Union(f);
        return result;
    }

    /// <summary>
    /// Calculates the range that includes the specified range and other range.
    /// </summary>
    public static FloatRange Union(FloatRange range, FloatRange other)
    {
        FloatRange result = range;
        result.Union(other);
        return result;
    }

    /// <summary>
    /// Creates a range with specified numbers as the min. and max. values, respectively.
    /// </summary>
    /// <param name="f1">
    /// First <see cref="float"/> number to use to set the bounds of the bounds.
    /// </param>
    /// <param name="f2">
    /// Second <see cref="float"/> number to use to set the bounds of the bounds.
    /// </param>
    public FloatRange(float f1, float f2)
    {
        // The struct is zeroed first so the auto-property setters can be called before every field
        // is assigned.
        this = new FloatRange();

        // The bounds are normalised to either argument order. Equal inputs go through the else
        // branch and give the same [f,f].
        if (f1 < f2)
        {
            Min = f1;
            Max = f2;
        }
        else
        {
            Min = f2;
            Max = f1;
        }
    }

    /// <summary>
    /// Creates a range with specified numbers as the start and end values.
    /// </summary>
    public FloatRange(float f1, float f2, SortOrder sortOrder)
    {
        // Zeroing first means any sort order not listed below leaves the range at [0,0], not
        // Empty.
        this = new FloatRange();

        switch (sortOrder)
        {
            // The default case does nothing, so the [0,0] range from the line above is kept.
            default: break;
            // Sorted swaps the arguments as needed, like the two-argument constructor.
            case SortOrder.Sorted:
            {
                if (f1 < f2)
                {
                    Min = f1;
                    Max = f2;
                }
                else
                {
                    Min = f2;
                    Max = f1;
                }

                break;
            }
            // Ascending accepts only f1 <= f2. A reversed pair gives Empty instead of being
            // swapped.
            case SortOrder.Ascending:
            {
                if (f1 <= f2)
                {
                    Min = f1;
                    Max = f2;
                }
                else
                    this = Empty;

                break;
            }
            // Descending accepts only f2 <= f1. Otherwise the result is Empty.
            case SortOrder.Descending:
            {
                if (f2 <= f1)
                {
                    Min = f2;
                    Max = f1;
                }
                else
                    this = Empty;

                break;
            }
        }
    }

    /// <summary>
    /// A string representation of the range.
    /// </summary>
    public override string ToString() => $"{nameof(FloatRange)} = [{Min},{Max}]";
    
    /// <inheritdoc />
    public bool Equals(FloatRange other) => Min == other.Min && Max == other.Max;

    /// <summary>
    /// Boxed values of any other type compare unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        return obj is FloatRange value && Equals(value);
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

    public static bool operator ==(FloatRange left, FloatRange right) => left.Equals(right);

    public static bool operator !=(FloatRange left, FloatRange right) => !left.Equals(right);
}
