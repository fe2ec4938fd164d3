/*
 * Two ways to sync a plate range: backward from the cursor time, which is 0 and the default, or to
 * the visible time range. Each member has Description, ShortName and Help strings.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum PlateRangeSyncMode
    {
        [Description("PlateRangeSyncMode_BackwardFromCursorTime")]
        [ShortName("PlateRangeSyncMode_BackwardFromCursorTime_Short")]
        [Help("PlateRangeSyncMode_BackwardFromCursorTime_Help")]
        BackwardFromCursorTime,
        [Description("PlateRangeSyncMode_VisibleTimeRange")]
        [ShortName("PlateRangeSyncMode_VisibleTimeRange_Short")]
        [Help("PlateRangeSyncMode_VisibleTimeRange_Help")]
        VisibleTimeRange,
    }
}
