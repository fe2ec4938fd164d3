using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Unknown is the default value 0. Unknown and SpectrumArray carry no Description, unlike every
    /// other member. Several Description keys differ from the member names, for example Value uses
    /// "ViewItemName_DoubleBox" and MultiTrend uses "ViewItemName_MultiTrendChart".
    /// </summary>
    public enum ResultViewType
    {
        Unknown,
        [Description("ViewItemName_DoubleBox")]
        Value,
        [Description("ViewItemName_Spectrum")]
        Spectrum,
        SpectrumArray,
        [Description("ViewItemName_StringResult")]
        Text,
        [Description("ViewItemName_Mapped")]
        Mapped,
        [Description("ViewItemName_TableResult")]
        Table,
        [Description("ViewItemName_CrossSection")]
        CrossSection,
        [Description("ViewItemName_XY")]
        XY,
        [Description("ViewItemName_Polar")]
        Polar,
        [Description("ViewItemName_TrendChart")]
        Trend,
        [Description("ViewItemName_ClusteredTrend")]
        ClusteredTrend,
        [Description("ViewItemName_StatisticsTable")]
        StatisticsTable,
        [Description("ViewItemName_PlateList")]
        PlateList,
        [Description("ViewItemName_TimeRangeSelector")]
        TimeRangeSelector,
        [Description("ViewItemName_ResultSelector")]
        ResultSelector,
        [Description("ViewItemName_ProductSelector")]
        ProductSelector,
        [Description("ViewItemName_Status")]
        Status,
        [Description("ViewItemName_BarCrossSection")]
        BarCrossSection,
        [Description("ViewItemName_LoadResultTable")]
        LoadResultTable,
        [Description("ViewItemName_MultiTrendChart")]
        MultiTrend,
        [Description("ViewItemName_MetaInfo")]
        MetaInfo,

        // The result view item factory names these types so.
        [Description("ViewItemName_DoubleBox")]
        Double = Value,
        [Description("ViewItemName_TrendChart")]
        DoubleTrend = Trend,
        [Description("ViewItemName_StringResult")]
        String = Text,
        [Description("ViewItemName_MultiTrendChart")]
        MultiResultTrend = MultiTrend,
        // The view type editor names the X-over-Y chart, one result in each of its two slots, so.
        [Description("ViewItemName_XY")]
        OutputLineChart = XY,
        // The view editor names that chart, whose results come from two result lists, so.
        [Description("ViewItemName_XY")]
        ResultList = XY,
        // The view editor's "no type chosen yet".
        None = Unknown,
    }
}
