/*
 * Length pairs a number with a LengthUnit. Conversion multiplies by an entry in a shared table
 * that the static constructor builds once from each unit's count per meter. CompareTo orders
 * lengths by their value in meters. Equality and hashing compare the unit and the raw value
 * instead, so two lengths can order as equal while being unequal.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Math
{
    [Serializable, DataContract]
    public struct Length : IEquatable<Length>, IComparable<Length>
    {
        [DataMember]
        public LengthUnit Unit;
        [DataMember]
        public double Value;

        /// <summary>
        /// Indexed [from, to] by the integer values of LengthUnit, so the order of the
        /// units-per-meter array must match the enum's order.
        /// </summary>
        private static readonly double[,] ConversionFactors;

        static Length()
        {
            //Meter, Centimeter, Millimeter, Micrometer, Feet, Inch, Mil
            double[] unitsPerMeter = {1, 100, 1000, 1000000, 3.2808399, 39.3700787, 39370.0787};
            ConversionFactors = new double[unitsPerMeter.Length, unitsPerMeter.Length];
            for (var from = 0; from < unitsPerMeter.Length; ++from)
            {
                for (var to = 0; to < unitsPerMeter.Length; ++to)
                {
                    // Each factor is units of the target per unit of the source. From Centimeter
                    // (100) to Inch (39.3700787) the factor is about 0.3937, so 254 cm becomes
                    // about 100 in.
                    ConversionFactors[from, to] = unitsPerMeter[to]/unitsPerMeter[from];
                }
            }
        }

        /// <summary>
        /// Runs a conversion to Meter on every read, and CompareTo relies on it.
        /// </summary>
        public double SiValue { get { return ConvertTo(LengthUnit.Meter).Value; } }

        public Length(double value, LengthUnit unit)
        {
            Unit = unit;
            Value = value;
        }

        public Length ConvertTo(LengthUnit newUnit)
        {
            // A unit with integer value 7 or more has no entry here and throws
            // IndexOutOfRangeException.
            return new Length(Value*ConversionFactors[(int) Unit, (int) newUnit], newUnit);
        }

        /// <summary>
        /// Compares unit and value exactly, so 1 m and 100 cm are unequal here, and a NaN value is
        /// never equal under this operator.
        /// </summary>
        public static bool operator ==(Length a, Length b)
        {
            return a.Unit == b.Unit && a.Value == b.Value;
        }

        public static bool operator !=(Length a, Length b)
        {
            return !(a == b);
        }

        public bool Equals(Length other)
        {
            // double.Equals treats two NaN values as equal, unlike the == operator above.
            return Equals(other.Unit, Unit) && other.Value.Equals(Value);
        }

        public override bool Equals(object obj)
        {
            if (obj is Length)
            {
                var other = (Length) obj;
                return Equals(other);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The multiply by 397 wraps rather than throwing, even in a checked build.
                return (Unit.GetHashCode()*397) ^ Value.GetHashCode();
            }
        }

        public int CompareTo(Length other)
        {
            return SiValue.CompareTo(other.SiValue);
        }

        public override string ToString()
        {
            // Decimal places differ per unit, and a unit without a case prints only the number
            // with default formatting.
            switch (Unit)
            {
                case LengthUnit.Meter:
                    return $"{Value:F3} m";
                case LengthUnit.Centimeter:
                    return $"{Value:F1} cm";
                case LengthUnit.Millimeter:
                    return $"{Value:F0} mm";
                case LengthUnit.Micrometer:
                    return $"{Value:F0} µm";
                case LengthUnit.Inch:
                    return $"{Value:F2} in";
                case LengthUnit.Feet:
                    return $"{Value:F2} ft";
                case LengthUnit.Mil:
                    return $"{Value:F1} mil";
                case LengthUnit.Degree:
                    return $"{Value:F2} °";
                default:
                    return $"{Value}";
            }
        }
    }
}
