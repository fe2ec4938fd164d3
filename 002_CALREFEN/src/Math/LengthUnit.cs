using System.ComponentModel;

namespace CALREFEN.Math
{
    /// <summary>
    ///     Specifies the unit used for the <see cref="Length" />.
    /// </summary>
    public enum LengthUnit
    {
        [Description("m")]
        Meter = 0,

        [Description("cm")]
        Centimeter,

        [Description("mm")]
        Millimeter,

        [Description("µm")]
        Micrometer,

        [Description("ft")]
        Feet,

        [Description("inch")]
        Inch,

        [Description("mil")]
        Mil,
        /// <summary>
        /// Degree sits at 360, away from the length units 0 to 6, so new units after Mil continue
        /// at 7.
        /// </summary>
        [Description("°")]
        Degree = 360,
        // Names the views use for the units above.
        [Description("mm")]
        MilliMeter = Millimeter,
        [Description("ft")]
        Foot = Feet,
    }
}
