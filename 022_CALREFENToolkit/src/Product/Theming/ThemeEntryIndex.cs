/*
 * Integer positions for the theme entries of two view items in one sequence: the plate list
 * entries take 0 to 7 and the polar entries continue from 8 up to 37. The prefix before the
 * underscore tells which view item an entry belongs to.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Sort order of the theme entries of the polar and plate list view items.
    /// </summary>
    public static class ThemeEntryIndex
    {
        public const int PlateListView_LoadIdColumnWidth = 0;
        public const int PlateListView_PointIndexColumnWidth = 1;
        public const int PlateListView_PositionColumnWidth = 2;
        public const int PlateListView_TimestampColumnWidth = 3;
        public const int PlateListView_MetaDataColumnWidth = 4;
        public const int PlateListView_SelectedOverlayColor = 5;
        public const int PlateListView_HotOverlayColor = 6;
        public const int PlateListView_CurrentBorderColor = 7;
        /// <summary>
        /// Polar numbering starts right after the last plate list entry, so adding a plate list
        /// entry means shifting all 30 polar numbers.
        /// </summary>
        public const int Polar_TitleFontSize = 8;
        public const int Polar_LabelFontSize = 9;
        /// <summary>
        /// Point states come as a color and then a size, from Unknown at 10 through Error at 19,
        /// the same layout as ThemeEntryDefinitions uses at 31 to 40.
        /// </summary>
        public const int Polar_UnknownPointColor = 10;
        public const int Polar_UnknownPointSize = 11;
        public const int Polar_InvalidPointColor = 12;
        public const int Polar_InvalidPointSize = 13;
        public const int Polar_NormalPointColor = 14;
        public const int Polar_NormalPointSize = 15;
        public const int Polar_WarningPointColor = 16;
        public const int Polar_WarningPointSize = 17;
        public const int Polar_ErrorPointColor = 18;
        public const int Polar_ErrorPointSize = 19;
        public const int Polar_LimitNominalColor = 20;
        public const int Polar_LimitWarningColor = 21;
        public const int Polar_LimitErrorColor = 22;
        public const int Polar_LimitLineThickness = 23;
        public const int Polar_LimitLineStyle = 24;
        /// <summary>
        /// From here on, the polar entries follow the names and order of ThemeEntryDefinitions 46
        /// to 58.
        /// </summary>
        public const int Polar_BackgroundColor = 25;
        public const int Polar_GridLineColor = 26;
        public const int Polar_AxisColor = 27;
        public const int Polar_LabelColor = 28;
        public const int Polar_TitleColor = 29;
        public const int Polar_TitleBackgroundColor = 30;
        public const int Polar_RubberBandFillColor = 31;
        public const int Polar_RubberBandStrokeColor = 32;
        public const int Polar_BorderThickness = 33;
        public const int Polar_BorderColor = 34;
        public const int Polar_ViewItemMargin = 35;
        public const int Polar_YAxisMinWidth = 36;
        public const int Polar_GraphsMargin = 37;
    }
}
