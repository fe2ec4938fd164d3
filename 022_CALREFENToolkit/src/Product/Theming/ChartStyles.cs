/*
 * Holds the string keys under which the chart view items look up their theme values. Each constant
 * is built with nameof, so its value is exactly its identifier. Renaming a constant therefore also
 * changes the key string, and any lookup by that string stops matching it.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Theme keys of the chart view items; each key is its own name.
    /// </summary>
    public static class ChartStyles
    {
        /// <summary>
        /// The keys are grouped by what they style: text sizes, numbered result series, point
        /// states, marker lines, limits, legend, general colors, borders and margins, column
        /// widths, and overlays.
        /// </summary>
        public const string TitleFontSize = nameof(TitleFontSize);
        public const string LabelFontSize = nameof(LabelFontSize);
        /// <summary>
        /// Twenty numbered result slots, 00 to 19, each with a color key and a line thickness key.
        /// The two-digit numbers keep the names the same length, so they sort in slot order.
        /// </summary>
        public const string Result00Color = nameof(Result00Color);
        public const string Result00LineThickness = nameof(Result00LineThickness);
        public const string Result01Color = nameof(Result01Color);
        public const string Result01LineThickness = nameof(Result01LineThickness);
        public const string Result02Color = nameof(Result02Color);
        public const string Result02LineThickness = nameof(Result02LineThickness);
        public const string Result03Color = nameof(Result03Color);
        public const string Result03LineThickness = nameof(Result03LineThickness);
        public const string Result04Color = nameof(Result04Color);
        public const string Result04LineThickness = nameof(Result04LineThickness);
        public const string Result05Color = nameof(Result05Color);
        public const string Result05LineThickness = nameof(Result05LineThickness);
        public const string Result06Color = nameof(Result06Color);
        public const string Result06LineThickness = nameof(Result06LineThickness);
        public const string Result07Color = nameof(Result07Color);
        public const string Result07LineThickness = nameof(Result07LineThickness);
        public const string Result08Color = nameof(Result08Color);
        public const string Result08LineThickness = nameof(Result08LineThickness);
        public const string Result09Color = nameof(Result09Color);
        public const string Result09LineThickness = nameof(Result09LineThickness);
        public const string Result10Color = nameof(Result10Color);
        public const string Result10LineThickness = nameof(Result10LineThickness);
        public const string Result11Color = nameof(Result11Color);
        public const string Result11LineThickness = nameof(Result11LineThickness);
        public const string Result12Color = nameof(Result12Color);
        public const string Result12LineThickness = nameof(Result12LineThickness);
        public const string Result13Color = nameof(Result13Color);
        public const string Result13LineThickness = nameof(Result13LineThickness);
        public const string Result14Color = nameof(Result14Color);
        public const string Result14LineThickness = nameof(Result14LineThickness);
        public const string Result15Color = nameof(Result15Color);
        public const string Result15LineThickness = nameof(Result15LineThickness);
        public const string Result16Color = nameof(Result16Color);
        public const string Result16LineThickness = nameof(Result16LineThickness);
        public const string Result17Color = nameof(Result17Color);
        public const string Result17LineThickness = nameof(Result17LineThickness);
        public const string Result18Color = nameof(Result18Color);
        public const string Result18LineThickness = nameof(Result18LineThickness);
        public const string Result19Color = nameof(Result19Color);
        public const string Result19LineThickness = nameof(Result19LineThickness);
        /// <summary>
        /// Each point state has a color key and a size key: unknown, invalid, normal, warning and
        /// error.
        /// </summary>
        public const string UnknownPointColor = nameof(UnknownPointColor);
        public const string UnknownPointSize = nameof(UnknownPointSize);
        public const string InvalidPointColor = nameof(InvalidPointColor);
        public const string InvalidPointSize = nameof(InvalidPointSize);
        public const string NormalPointColor = nameof(NormalPointColor);
        public const string NormalPointSize = nameof(NormalPointSize);
        public const string WarningPointColor = nameof(WarningPointColor);
        public const string WarningPointSize = nameof(WarningPointSize);
        public const string ErrorPointColor = nameof(ErrorPointColor);
        public const string ErrorPointSize = nameof(ErrorPointSize);
        /// <summary>
        /// The unsafe and invalid marker lines each have three keys: color, thickness and style.
        /// </summary>
        public const string UnsafeMarkerLineColor = nameof(UnsafeMarkerLineColor);
        public const string UnsafeMarkerLineThickness = nameof(UnsafeMarkerLineThickness);
        public const string UnsafeMarkerLineStyle = nameof(UnsafeMarkerLineStyle);
        public const string InvalidMarkerLineColor = nameof(InvalidMarkerLineColor);
        public const string InvalidMarkerLineThickness = nameof(InvalidMarkerLineThickness);
        public const string InvalidMarkerLineStyle = nameof(InvalidMarkerLineStyle);
        /// <summary>
        /// The limit lines have three color keys, one each for nominal, warning and error, and they
        /// share a single thickness key and a single style key.
        /// </summary>
        public const string LimitNominalColor = nameof(LimitNominalColor);
        public const string LimitWarningColor = nameof(LimitWarningColor);
        public const string LimitErrorColor = nameof(LimitErrorColor);
        public const string LimitLineThickness = nameof(LimitLineThickness);
        public const string LimitLineStyle = nameof(LimitLineStyle);
        /// <summary>
        /// Keys of the chart legend: text color, background color and marker size.
        /// </summary>
        public const string LegendColor = nameof(LegendColor);
        public const string LegendBackgroundColor = nameof(LegendBackgroundColor);
        public const string LegendMarkerSize = nameof(LegendMarkerSize);
        /// <summary>
        /// General color keys of the chart surface: background, grid lines, axis, labels and title.
        /// </summary>
        public const string BackgroundColor = nameof(BackgroundColor);
        public const string GridLineColor = nameof(GridLineColor);
        public const string AxisColor = nameof(AxisColor);
        public const string LabelColor = nameof(LabelColor);
        public const string TitleColor = nameof(TitleColor);
        public const string TitleBackgroundColor = nameof(TitleBackgroundColor);
        /// <summary>
        /// Fill and stroke color keys of the rubber band.
        /// </summary>
        public const string RubberBandFillColor = nameof(RubberBandFillColor);
        public const string RubberBandStrokeColor = nameof(RubberBandStrokeColor);
        /// <summary>
        /// Border, margin and minimum-width keys of a view item and its graphs.
        /// </summary>
        public const string BorderThickness = nameof(BorderThickness);
        public const string BorderColor = nameof(BorderColor);
        public const string ViewItemMargin = nameof(ViewItemMargin);
        public const string YAxisMinWidth = nameof(YAxisMinWidth);
        public const string GraphsMargin = nameof(GraphsMargin);
        /// <summary>
        /// Width keys of the table columns, one per column kind: load id, point index, position,
        /// timestamp and metadata.
        /// </summary>
        public const string LoadIdColumnWidth = nameof(LoadIdColumnWidth);
        public const string PointIndexColumnWidth = nameof(PointIndexColumnWidth);
        public const string PositionColumnWidth = nameof(PositionColumnWidth);
        public const string TimestampColumnWidth = nameof(TimestampColumnWidth);
        public const string MetaDataColumnWidth = nameof(MetaDataColumnWidth);
        /// <summary>
        /// Color keys of the selected and hot overlays and of the border of the current item.
        /// </summary>
        public const string SelectedOverlayColor = nameof(SelectedOverlayColor);
        public const string HotOverlayColor = nameof(HotOverlayColor);
        public const string CurrentBorderColor = nameof(CurrentBorderColor);
    }
}
