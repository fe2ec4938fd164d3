namespace CALREFEN.Driver.Constants
{
    using CALREFEN.Babel;
    using CALREFEN.Common.Reflection;

    /// <summary>
    /// Usage of filter changer
    /// </summary>
    [ReflectionKnownType(ReflectionScope.Global)]
    public enum FilterChangerUsage
    {
        /// <summary>
        /// Open position
        /// </summary>
        [LocalizedDescription("FilterChanger_open")]
        Open = 0,

        /// <summary>
        /// Closed position
        /// </summary>
        [LocalizedDescription("FilterChanger_closed")]
        Closed = 1,

        /// <summary>
        /// RG 695
        /// </summary>
        [LocalizedDescription("FilterChanger_RG695")]
        RG695 = 2,

        /// <summary>
        /// GG 495
        /// </summary>
        [LocalizedDescription("FilterChanger_GG495")]
        GG495 = 3,

        /// <summary>
        /// NIST 2035
        /// </summary>
        [LocalizedDescription("FilterChanger_NIST2035")]
        NIST2035 = 4,

        /// <summary>
        /// Holmium
        /// </summary>
        [LocalizedDescription("FilterChanger_Holmium")]
        Holmium = 5,

        /// <summary>
        /// 1%
        /// </summary>
        [LocalizedDescription("FilterChanger_1%T")]
        F1T = 6,

        /// <summary>
        /// 3%
        /// </summary>
        [LocalizedDescription("FilterChanger_3%T")]
        F3T = 7,

        /// <summary>
        /// 10%
        /// </summary>
        [LocalizedDescription("FilterChanger_10%T")]
        F10T = 8,

        /// <summary>
        /// 25%
        /// </summary>
        [LocalizedDescription("FilterChanger_25%T")]
        F25T = 9,

        /// <summary>
        /// 50%
        /// </summary>
        [LocalizedDescription("FilterChanger_50%T")]
        F50T = 10,

        /// <summary>
        /// Unspecified
        /// </summary>
        [LocalizedDescription("FilterChanger_unspecified")]
        Unspecified = 0xFF,
        [LocalizedDescription("FilterChanger_unspecified")]
        Unknown = Unspecified
    }
}
