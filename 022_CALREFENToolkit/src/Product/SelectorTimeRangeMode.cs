using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// The numeric values follow declaration order, so inserting a member shifts every later value,
    /// including Custom.
    /// </summary>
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
    }
}
