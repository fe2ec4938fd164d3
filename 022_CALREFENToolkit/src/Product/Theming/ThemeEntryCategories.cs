/*
 * String names of the groups that the trend theme entries fall into, each equal to its member name
 * through nameof.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Categories the trend theme entries are grouped in.
    /// </summary>
    public static class ThemeEntryCategories
    {
        public const string TrendLine = nameof(TrendLine);
        public const string TrendColumn = nameof(TrendColumn);
        public const string TrendImpulse = nameof(TrendImpulse);
        public const string TrendBand = nameof(TrendBand);
        /// <summary>
        /// Each of the four statistic lines has its own category, matching the line groups of
        /// ThemeEntryDefinitions.
        /// </summary>
        public const string MinimumLine = nameof(MinimumLine);
        public const string MaximumLine = nameof(MaximumLine);
        public const string AverageLine = nameof(AverageLine);
        public const string MedianLine = nameof(MedianLine);
        public const string SigmaBand = nameof(SigmaBand);
        /// <summary>
        /// Points, Limits, Other and BordersAndMargins have the same text as the like-named
        /// ThemingUtility constants.
        /// </summary>
        public const string Points = nameof(Points);
        public const string Limits = nameof(Limits);
        public const string Other = nameof(Other);
        public const string BordersAndMargins = nameof(BordersAndMargins);
    }
}
