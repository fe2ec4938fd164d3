namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System.ComponentModel;

    /// <summary>
    ///     Handling of air readings
    /// </summary>
    public enum AirReadingsMode
    {
        /// <summary>
        ///     Ignore air readings
        /// </summary>
        [Description("AirReadingsMode_Ignore")]
        Ignore,

        /// <summary>
        ///     Just mark air readings
        /// </summary>
        [Description("AirReadingsMode_Mark")]
        Mark,

        /// <summary>
        ///     Filter air readings out
        /// </summary>
        [Description("AirReadingsMode_Filter")]
        Filter
    }
}
