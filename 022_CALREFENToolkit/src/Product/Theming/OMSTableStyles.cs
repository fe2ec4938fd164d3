/*
 * String keys for the styles of the OMS table view item, from font size and column width through
 * cell and per-state colors to borders and margins. Every value is the nameof of its own member,
 * so renaming a member also changes the key string it stands for.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Theme keys of the OMS table view items; each key is its own name.
    /// </summary>
    public static class OMSTableStyles
    {
        public const string FontSize = nameof(FontSize);
        public const string ValueColumnWidth = nameof(ValueColumnWidth);
        public const string BackgroundColor = nameof(BackgroundColor);
        public const string CellColor = nameof(CellColor);
        public const string CellBackgroundColor = nameof(CellBackgroundColor);
        public const string HeaderColor = nameof(HeaderColor);
        public const string HeaderBackgroundColor = nameof(HeaderBackgroundColor);
        /// <summary>
        /// Unknown, Invalid, Nominal, Warning and Error each get a foreground key and then a
        /// background key, in that order.
        /// </summary>
        public const string UnknownColor = nameof(UnknownColor);
        public const string UnknownBackgroundColor = nameof(UnknownBackgroundColor);
        public const string InvalidColor = nameof(InvalidColor);
        public const string InvalidBackgroundColor = nameof(InvalidBackgroundColor);
        public const string NominalColor = nameof(NominalColor);
        public const string NominalBackgroundColor = nameof(NominalBackgroundColor);
        public const string WarningColor = nameof(WarningColor);
        public const string WarningBackgroundColor = nameof(WarningBackgroundColor);
        public const string ErrorColor = nameof(ErrorColor);
        public const string ErrorBackgroundColor = nameof(ErrorBackgroundColor);
        public const string NotUsedForClassificationOpacity = nameof(NotUsedForClassificationOpacity);
        /// <summary>
        /// These last five keys carry the same strings as the like-named keys in Theme, so both
        /// sets produce identical key text.
        /// </summary>
        public const string BorderThickness = nameof(BorderThickness);
        public const string BorderColor = nameof(BorderColor);
        public const string ViewItemMargin = nameof(ViewItemMargin);
        public const string CellMargin = nameof(CellMargin);
        public const string CellPadding = nameof(CellPadding);
    }
}
