/*
 * Integer positions for the theme entries of the clustered trend view item, consecutive from 0 to
 * 58 so that the 59 entries keep a fixed order. After the two font sizes, the numbers run through
 * the groups in the order ThemeEntryCategories lists them: trend line, column, impulse and band,
 * then the statistic lines, sigma band, points, limits and the rest.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Sort order of the theme entries of the clustered trend view item.
    /// </summary>
    public static class ThemeEntryDefinitions
    {
        public const int TitleFontSize = 0;
        public const int LabelFontSize = 1;
        public const int TrendLineColor = 2;
        public const int TrendLineThickness = 3;
        /// <summary>
        /// Columns, impulses and bands take separate Positive and Negative colors, for example
        /// TrendColumnPositiveFillColor at 6 and TrendColumnNegativeFillColor at 8.
        /// </summary>
        public const int TrendColumnStrokeThickness = 4;
        public const int TrendColumnPositiveStrokeColor = 5;
        public const int TrendColumnPositiveFillColor = 6;
        public const int TrendColumnNegativeStrokeColor = 7;
        public const int TrendColumnNegativeFillColor = 8;
        public const int TrendImpulseLineThickness = 9;
        public const int TrendImpulsePositiveColor = 10;
        public const int TrendImpulseNegativeColor = 11;
        public const int TrendBandStrokeThickness = 12;
        public const int TrendBandStrokeColor = 13;
        public const int TrendBandPositiveFillColor = 14;
        public const int TrendBandNegativeFillColor = 15;
        /// <summary>
        /// Each statistic line gets a color, a thickness and a style, in that order and three
        /// numbers apiece: Minimum 16 to 18, Maximum 19 to 21, Average 22 to 24 and Median 25 to
        /// 27.
        /// </summary>
        public const int MinimumLineColor = 16;
        public const int MinimumLineThickness = 17;
        public const int MinimumLineStyle = 18;
        public const int MaximumLineColor = 19;
        public const int MaximumLineThickness = 20;
        public const int MaximumLineStyle = 21;
        public const int AverageLineColor = 22;
        public const int AverageLineThickness = 23;
        public const int AverageLineStyle = 24;
        public const int MedianLineColor = 25;
        public const int MedianLineThickness = 26;
        public const int MedianLineStyle = 27;
        public const int SigmaBandStrokeColor = 28;
        public const int SigmaBandStrokeThickness = 29;
        public const int SigmaBandFillColor = 30;
        /// <summary>
        /// Point states come as a color and then a size, from Unknown at 31 through Error at 40,
        /// two numbers per state.
        /// </summary>
        public const int UnknownPointColor = 31;
        public const int UnknownPointSize = 32;
        public const int InvalidPointColor = 33;
        public const int InvalidPointSize = 34;
        public const int NormalPointColor = 35;
        public const int NormalPointSize = 36;
        public const int WarningPointColor = 37;
        public const int WarningPointSize = 38;
        public const int ErrorPointColor = 39;
        public const int ErrorPointSize = 40;
        public const int LimitNominalColor = 41;
        public const int LimitWarningColor = 42;
        public const int LimitErrorColor = 43;
        public const int LimitLineThickness = 44;
        public const int LimitLineStyle = 45;
        public const int BackgroundColor = 46;
        public const int GridLineColor = 47;
        public const int AxisColor = 48;
        public const int LabelColor = 49;
        public const int TitleColor = 50;
        public const int TitleBackgroundColor = 51;
        public const int RubberBandFillColor = 52;
        public const int RubberBandStrokeColor = 53;
        /// <summary>
        /// Adding an entry in the middle means shifting every later number so that no two entries
        /// share one.
        /// </summary>
        public const int BorderThickness = 54;
        public const int BorderColor = 55;
        public const int ViewItemMargin = 56;
        public const int YAxisMinWidth = 57;
        public const int GraphsMargin = 58;
    }
}
