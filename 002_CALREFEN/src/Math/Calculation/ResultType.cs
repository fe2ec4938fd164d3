/*
 * Enum of the kinds of data a result holds, serialized as the decimal string of its value; the
 * trailing members are aliases that share those values.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Kind of data a result holds.
    /// </summary>
    [DataContract( Name = "ResultType" ), XmlRoot( "ResultType" )]
    public enum ResultType
    {
        /// <summary>
        /// Unknown has value 0, so it is also the value of a ResultType field that was never set.
        /// </summary>
        [XmlEnum( "0" ), EnumMember( Value = "0" )]
        Unknown = 0,

        [XmlEnum( "1" ), EnumMember( Value = "1" )]
        Spectrum = 1,

        [XmlEnum( "2" ), EnumMember( Value = "2" )]
        SpectrumArray = 2,

        [XmlEnum( "3" ), EnumMember( Value = "3" )]
        Double = 3,

        [XmlEnum( "4" ), EnumMember( Value = "4" )]
        DoubleTrend = 4,

        [XmlEnum( "5" ), EnumMember( Value = "5" )]
        Text = 5,

        [XmlEnum( "6" ), EnumMember( Value = "6" )]
        Complex = 6,

        [XmlEnum( "7" ), EnumMember( Value = "7" )]
        Coordinates = 7,

        [XmlEnum( "8" ), EnumMember( Value = "8" )]
        Diagnostic = 8,

        [XmlEnum( "9" ), EnumMember( Value = "9" )]
        SetOfVectors = 9,

        [XmlEnum( "10" ), EnumMember( Value = "10" )]
        Histogram = 10,

        [XmlEnum( "11" ), EnumMember( Value = "11" )]
        LoadLabel = 11,

        [XmlEnum( "12" ), EnumMember( Value = "12" )]
        Angle = 12,

        // Names the views use for the types above.
        None = Unknown,
        /// <summary>
        /// Each alias takes the value of its target, so Numeric == Double == 3; ToString on a value
        /// with several names may return any of them, and Enum.Parse accepts each name.
        /// </summary>
        Numeric = Double,
        String = Text,
        Spectrum1D = Spectrum,
        Spectrum2D = SpectrumArray,
        Scalar = Double,
        NumericalResult = Double,
        SingleConstant = Double,
        /// <summary>
        /// Spectrum (1) has three aliases here: Spectrum1D, Spectral and SpectrumValue.
        /// </summary>
        Spectral = Spectrum,
        SpectrumValue = Spectrum,
        ComplexSpectrum = Complex,
        Trend = DoubleTrend,
        // The element type of a trend of double results (TrendService, Trend.ElementType).
        DoubleTrendElement = Double,
        /// <summary>
        /// Temporal equals Trend and DoubleTrend, value 4.
        /// </summary>
        Temporal = DoubleTrend,
    }
}
