/*
 * Chooses which statistic of a trend cluster is shown: minimum, maximum, average or median, or
 * None. None is 0, so an unset field holds None, and None is the only member without a ShortName.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum ClusteredTrendDataPointKind
    {
        [Description("ClusteredTrendDataPointKind_None")]
        None,
        [Description("ClusteredTrendDataPointKind_Minimum")]
        [ShortName("ClusteredTrendDataPointKind_Minimum_Short")]
        Minimum,
        [Description("ClusteredTrendDataPointKind_Maximum")]
        [ShortName("ClusteredTrendDataPointKind_Maximum_Short")]
        Maximum,
        [Description("ClusteredTrendDataPointKind_Average")]
        [ShortName("ClusteredTrendDataPointKind_Average_Short")]
        Average,
        [Description("ClusteredTrendDataPointKind_Median")]
        [ShortName("ClusteredTrendDataPointKind_Median_Short")]
        Median,
    }
}
