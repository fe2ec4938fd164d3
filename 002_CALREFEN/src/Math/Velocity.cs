/*
 * Velocity pairs a number with a VelocityUnit and is built like Length. A static table converts
 * between any two units, and CompareTo orders by meters per second. ==, Equals and GetHashCode
 * compare the unit and the raw value, so equal speeds in different units order as equal yet are
 * unequal.
 */
using System;

namespace CALREFEN.Math
{
    [Serializable]
    public struct Velocity : IEquatable<Velocity>, IComparable<Velocity>
    {
        public VelocityUnit Unit;
        public double Value;

        /// <summary>
        /// Indexed [from, to] by VelocityUnit's integer values, so the twelve table entries must
        /// follow the enum's order. A unit value of 12 or more, or a negative one, throws
        /// IndexOutOfRangeException in ConvertTo.
        /// </summary>
        private static readonly double[,] ConversionFactors;

        static Velocity()
        {
            //units per meter per second
            double[] unitsPerMeterPerSecond =
            {
                1, 60, 100, 6000, 1000, 60000, 1000000, 60000000,
                3.2808399, 196.850394, 39.3700787, 2362.20472
            };
            ConversionFactors = new double[unitsPerMeterPerSecond.Length, unitsPerMeterPerSecond.Length];
            for (var from = 0; from < unitsPerMeterPerSecond.Length; ++from)
            {
                for (var to = 0; to < unitsPerMeterPerSecond.Length; ++to)
                {
                    // Each factor is the target entry over the source entry. A value of 2 in a
                    // unit whose entry is 1 becomes 120 in a unit whose entry is 60.
                    ConversionFactors[from, to] = unitsPerMeterPerSecond[to]/unitsPerMeterPerSecond[from];
                }
            }
        }

        /// <summary>
        /// Recomputed by a conversion on every read, including each CompareTo call.
        /// </summary>
        public double SiValue { get { return ConvertTo(VelocityUnit.MeterPerSecond).Value; } }
        
        public Velocity(double value, VelocityUnit unit)
        {
            Unit = unit;
            Value = value;
        }

        public Velocity ConvertTo(VelocityUnit newUnit)
        {
            return new Velocity(Value*ConversionFactors[(int) Unit, (int) newUnit], newUnit);
        }
        
        public static bool operator ==(Velocity a, Velocity b)
        {
            // Compares exactly, so NaN is never equal here, while Equals treats two NaN values as
            // equal.
            return a.Unit == b.Unit && a.Value == b.Value;
        }
        
        public static bool operator !=(Velocity a, Velocity b)
        {
            return !(a == b);
        }
        
        public bool Equals(Velocity other)
        {
            return Equals(other.Unit, Unit) && other.Value.Equals(Value);
        }

        public override bool Equals(object obj)
        {
            // Matches boxed Velocity values only, and any other type, including Length, returns
            // false.
            return obj != null && obj is Velocity && Equals((Velocity)obj);
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                // The multiply by 397 wraps rather than throwing, even in a checked build.
                return (Unit.GetHashCode()*397) ^ Value.GetHashCode();
            }
        }

        public int CompareTo(Velocity other)
        {
            return SiValue.CompareTo(other.SiValue);
        }

        public override string ToString()
        {
            // Decimal places depend on the unit, and an unmatched unit prints only the number with
            // default formatting.
            switch (Unit)
            {
                case VelocityUnit.MeterPerSecond:
                    return $"{Value:F3} m/s";
                case VelocityUnit.MeterPerMinute:
                    return $"{Value:F2} m/min";
                case VelocityUnit.MillimeterPerSecond:
                    return $"{Value:F0} mm/s";
                case VelocityUnit.MicrometerPerSecond:
                    return $"{Value:F0} µm/s";
                case VelocityUnit.FeetPerMinute:
                    return $"{Value:F2} ft/min";
                case VelocityUnit.InchPerMinute:
                    return $"{Value:F2} in/min";
                case VelocityUnit.InchPerSecond:
                    return $"{Value:F2} in/s";
                case VelocityUnit.CentimeterPerSecond:
                    return $"{Value:F1} cm/s";
                case VelocityUnit.CentimeterPerMinute:
                    return $"{Value:F1} cm/min";
                case VelocityUnit.MillimeterPerMinute:
                    return $"{Value:F0} mm/min";
                case VelocityUnit.MicrometerPerMinute:
                    return $"{Value:F0} µm/min";
                case VelocityUnit.FeetPerSecond:
                    return $"{Value:F2} ft/s";
                default:
                    return $"{Value}";
            }
        }

    }
}
