/*
 * Time range presets for a selector, from OneHour at 0 through All at 6 and Custom at 7, then more
 * presets from Today at 8 to Last50Items at 14. Values follow declaration order, not span length,
 * so sorting by value does not sort by duration.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum SelectorTimeRangeMode
    {
        [Description("SelectorTimeRangeMode_OneHour")]
        OneHour,
        [Description("SelectorTimeRangeMode_EightHours")]
        EightHours,
        [Description("SelectorTimeRangeMode_OneDay")]
        OneDay,
        [Description("SelectorTimeRangeMode_OneWeek")]
        OneWeek,
        [Description("SelectorTimeRangeMode_OneMonth")]
        OneMonth,
        [Description("SelectorTimeRangeMode_OneYear")]
        OneYear,
        [Description("SelectorTimeRangeMode_All")]
        All,
        [Description("SelectorTimeRangeMode_Custom")]
        Custom,
        /// <summary>
        /// Today is 8 because it follows Custom. Inserting a member before it would renumber every
        /// later preset.
        /// </summary>
        [Description("SelectorTimeRangeMode_Today")]
        Today,
        [Description("SelectorTimeRangeMode_Last48Hours")]
        Last48Hours,
        [Description("SelectorTimeRangeMode_Last14Days")]
        Last14Days,
        [Description("SelectorTimeRangeMode_Last8Weeks")]
        Last8Weeks,
        [Description("SelectorTimeRangeMode_Last12Months")]
        Last12Months,
        [Description("SelectorTimeRangeMode_Last10Years")]
        Last10Years,
        [Description("SelectorTimeRangeMode_Last50Items")]
        Last50Items,
    }
}
