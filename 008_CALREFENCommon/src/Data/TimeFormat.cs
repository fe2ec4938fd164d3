using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Time format
    /// </summary>
    public enum TimeFormat
    {
        /// <summary>
        /// General format
        /// </summary>
        [LocalizedDescription("TimeFormat.General")]
        General,

        /// <summary>
        /// ISO 8601 format UTC
        /// </summary>
        [LocalizedDescription("TimeFormat.Iso8601")]
        Iso8601,

        /// <summary>
        /// High precision format as Aspect
        /// </summary>
        [LocalizedDescription("TimeFormat.HighPrecision")]
        HighPrecision,

        /// <summary>
        /// Aspect format
        /// </summary>
        [LocalizedDescription("TimeFormat.Aspect")]
        Aspect,

        /// <summary>
        /// Aspect format with milliseconds
        /// </summary>
        [LocalizedDescription("TimeFormat.AspectWithMs")]
        AspectWithMs,

        /// <summary>
        /// Extended format: date and time with milliseconds
        /// </summary>
        [LocalizedDescription("TimeFormat.Extended")]
        Extended,

        /// <summary>
        /// Time with three digits of the second's fraction
        /// </summary>
        [LocalizedDescription("TimeFormat.F3")]
        F3,

        /// <summary>
        /// ISO 8601 format UTC that can stand in a file name (no colons)
        /// </summary>
        [LocalizedDescription("TimeFormat.IsoUtcFilename")]
        IsoUtcFilename,

        /// <summary>
        /// Calendar day with time
        /// </summary>
        [LocalizedDescription("TimeFormat.CalendarDayTime2")]
        CalendarDayTime2,

        /// <summary>
        /// Sortable date and time
        /// </summary>
        [LocalizedDescription("TimeFormat.SortableDateTime")]
        SortableDateTime
    }
}
