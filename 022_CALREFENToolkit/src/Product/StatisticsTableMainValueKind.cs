/*
 * Main value of a statistics table: Average, Latest or None, each with Description and ShortName
 * strings. Average is 0, so an unset field means Average, not None.
 */
using System.ComponentModel;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    public enum StatisticsTableMainValueKind
    {
        [Description("StatisticsTableMainValueKind_Average")]
        [ShortName("StatisticsTableMainValueKind_Average_Short")]
        Average,
        [Description("StatisticsTableMainValueKind_Latest")]
        [ShortName("StatisticsTableMainValueKind_Latest_Short")]
        Latest,
        [Description("StatisticsTableMainValueKind_None")]
        [ShortName("StatisticsTableMainValueKind_None_Short")]
        None,
    }
}
