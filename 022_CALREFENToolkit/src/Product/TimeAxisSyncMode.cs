/*
 * Time axis sync choice: backward from the cursor time, which is 0, or to the visible time range,
 * which is 1. Each has Description, ShortName and Help strings.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum TimeAxisSyncMode
    {
        [Description("TimeAxisSyncMode_BackwardFromCursorTime")]
        [ShortName("TimeAxisSyncMode_BackwardFromCursorTime_Short")]
        [Help("TimeAxisSyncMode_BackwardFromCursorTime_Help")]
        BackwardFromCursorTime,
        [Description("TimeAxisSyncMode_VisibleTimeRange")]
        [ShortName("TimeAxisSyncMode_VisibleTimeRange_Short")]
        [Help("TimeAxisSyncMode_VisibleTimeRange_Help")]
        VisibleTimeRange,
        // The result view items name these modes so.
        None = BackwardFromCursorTime,
        /// <summary>
        /// ScrollBar and FixedDuration are 0, like None and BackwardFromCursorTime. A test against
        /// None therefore also matches the cursor mode.
        /// </summary>
        ScrollBar = BackwardFromCursorTime,
        FixedDuration = BackwardFromCursorTime,
        ToVisibleRange = VisibleTimeRange,
        HostGrid = VisibleTimeRange,
        SynchronizedToDiagram = VisibleTimeRange,
    }
}
