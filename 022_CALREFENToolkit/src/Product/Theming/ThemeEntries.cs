/*
 * Integer positions for the theme entries of the product selector view item, running from 0
 * through 25 with no gaps and no repeats.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Sort order of the theme entries of the product selector view item.
    /// </summary>
    public static class ThemeEntries
    {
        /// <summary>
        /// Inserting an entry in the middle means shifting every later number by one; otherwise two
        /// entries share a position.
        /// </summary>
        public const int TitleFontSize = 0;
        public const int ProductFontSize = 1;
        public const int CategoryFontSize = 2;
        public const int ProductColor = 3;
        public const int CategoryColor = 4;
        public const int CategoryBackgroundColor = 5;
        public const int EvenRunsColor = 6;
        public const int UnevenRunsColor = 7;
        public const int InvalidColor = 8;
        public const int WarningColor = 9;
        public const int ErrorColor = 10;
        public const int BackgroundColor = 11;
        public const int SelectedOverlayColor = 12;
        public const int HotOverlayColor = 13;
        /// <summary>
        /// CategoryFontWeight sits after the colors, not with the font sizes at 0 to 2, because its
        /// place follows its number and not its name.
        /// </summary>
        public const int CategoryFontWeight = 14;
        public const int TitleColor = 15;
        public const int TitleBackgroundColor = 16;
        public const int BorderThickness = 17;
        public const int BorderColor = 18;
        public const int ViewItemMargin = 19;
        public const int ProductPadding = 20;
        public const int ProductMargin = 21;
        public const int CategoryMargin = 22;
        public const int CategoryPadding = 23;
        public const int IconSize = 24;
        public const int ButtonPadding = 25;
    }
}
