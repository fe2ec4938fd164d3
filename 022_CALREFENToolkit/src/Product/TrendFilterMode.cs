/*
 * Trend filter choice: None, which is 0, or filtering by point index or by point tag. The last two
 * carry Help strings as well as a Description.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum TrendFilterMode
    {
        [Description("TrendFilterMode_None")]
        None,
        [Description("TrendFilterMode_PointIndex")]
        [Help("TrendFilterMode_PointIndex_Help")]
        PointIndex,
        [Description("TrendFilterMode_PointTag")]
        [Help("TrendFilterMode_PointTag_Help")]
        PointTag,
    }
}
