/*
 * Numeric codes for engineering units covering length, time, temperature, electric units and byte
 * sizes, plus extra names for several of these units.
 */
using System;

namespace CALREFEN.Common
{
    /// <summary>
    /// None is 0 for an unknown unit. The byte-size codes run from 1 to 6 in order of size, so
    /// comparing them numerically also compares sizes.
    /// </summary>
    public enum EngineeringUnitCode
    {
        /// <summary>Not known.</summary>
        None = 0,

        /// <summary>Centimeter.</summary>
        Centimeter = 4410708,

        /// <summary>Meter.</summary>
        Meter = 5067858,

        /// <summary>Millimeter.</summary>
        Millimeter = 5066068,

        /// <summary>Nanometer.</summary>
        Nanometer = 4404277,

        /// <summary>Millisecond.</summary>
        Millisecond = 4403766,

        /// <summary>Second.</summary>
        Second = 5457219,

        /// <summary>Minute.</summary>
        Minute = 5065038,

        /// <summary>Hour.</summary>
        Hour = 4740434,

        /// <summary>Day.</summary>
        Day = 4473177,

        /// <summary>Degree Celsius.</summary>
        DegreeCelsius = 4408652,

        /// <summary>Millivolt.</summary>
        MilliVolt = 12890,

        /// <summary>Milliampere.</summary>
        MilliAmpere = 13387,

        /// <summary>Byte.</summary>
        Byte = 1,

        /// <summary>Kilobyte.</summary>
        Kilobyte = 2,

        /// <summary>Megabyte.</summary>
        Megabyte = 3,

        /// <summary>Gigabyte.</summary>
        Gigabyte = 4,

        /// <summary>Terabyte.</summary>
        Terabyte = 5,

        /// <summary>Petabyte.</summary>
        Petabyte = 6,

        // Unit symbols callers use for the units above.
        h = Hour,
        /// <summary>
        /// Each alias has the same number as the unit it names, so it compares equal to that unit.
        /// Turning such a value into text may give either name.
        /// </summary>
        mV = MilliVolt,
        mA = MilliAmpere,
        /// <summary>
        /// C, CEL and DEGREE_CELSIUS all equal DegreeCelsius, so parsing any of these names gives
        /// the same code.
        /// </summary>
        C = DegreeCelsius,
        CEL = DegreeCelsius,
        DEGREE_CELSIUS = DegreeCelsius,
        byte_ = Byte,
    }
}
