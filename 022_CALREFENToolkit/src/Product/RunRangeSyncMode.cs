/*
 * Run range sync choice: the run at or before the cursor time, which is 0, or the visible time
 * range, which is 1. Each has Description, ShortName and Help strings.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum RunRangeSyncMode
    {
        [Description("RunRangeSyncMode_RunAtOrBeforeCursorTime")]
        [ShortName("RunRangeSyncMode_RunAtOrBeforeCursorTime_Short")]
        [Help("RunRangeSyncMode_RunAtOrBeforeCursorTime_Help")]
        RunAtOrBeforeCursorTime,
        [Description("RunRangeSyncMode_VisibleTimeRange")]
        [ShortName("RunRangeSyncMode_VisibleTimeRange_Short")]
        [Help("RunRangeSyncMode_VisibleTimeRange_Help")]
        VisibleTimeRange,
        // The result view items name these modes so.
        Cursor = RunAtOrBeforeCursorTime,
        /// <summary>
        /// View is 1, like VisibleTimeRange. A switch can list only one name for each value, since
        /// duplicate case labels do not compile.
        /// </summary>
        View = VisibleTimeRange,
    }
}
