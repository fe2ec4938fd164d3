/*
 * String keys for every themable setting of the bar cross section view item: font sizes, bar
 * colors and sizes per state for current and previous bars, ten result colors, limit line styling,
 * text colors, and the spacing of its parts. Each value equals its member name through nameof, so
 * the key text follows any rename of the member. Several keys, such as BackgroundColor,
 * BorderColor and ViewItemMargin, have the same text as keys in OMSTableStyles.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Theme keys of the bar cross section view item; each key is its own name.
    /// </summary>
    public static class Theme
    {
        /// <summary>
        /// There are five font sizes, one per text element, and each of these elements also gets a
        /// color pair and a margin and padding further down.
        /// </summary>
        public const string TitleFontSize = nameof(TitleFontSize);
        public const string InformationLabelFontSize = nameof(InformationLabelFontSize);
        public const string ValueFontSize = nameof(ValueFontSize);
        public const string PositionFontSize = nameof(PositionFontSize);
        public const string LimitValueFontSize = nameof(LimitValueFontSize);
        /// <summary>
        /// Bars come in color and size pairs for the states Unknown, Invalid, Normal, Warning and
        /// Error; these keys say Normal where the OMS table keys say Nominal.
        /// </summary>
        public const string UnknownBarColor = nameof(UnknownBarColor);
        public const string UnknownBarSize = nameof(UnknownBarSize);
        public const string InvalidBarColor = nameof(InvalidBarColor);
        public const string InvalidBarSize = nameof(InvalidBarSize);
        public const string NormalBarColor = nameof(NormalBarColor);
        public const string NormalBarSize = nameof(NormalBarSize);
        public const string WarningBarColor = nameof(WarningBarColor);
        public const string WarningBarSize = nameof(WarningBarSize);
        public const string ErrorBarColor = nameof(ErrorBarColor);
        public const string ErrorBarSize = nameof(ErrorBarSize);
        /// <summary>
        /// The same five state pairs repeat here with the prefix Previous, so each name yields its
        /// own key, for example PreviousWarningBarColor next to WarningBarColor.
        /// </summary>
        public const string PreviousUnknownBarColor = nameof(PreviousUnknownBarColor);
        public const string PreviousUnknownBarSize = nameof(PreviousUnknownBarSize);
        public const string PreviousInvalidBarColor = nameof(PreviousInvalidBarColor);
        public const string PreviousInvalidBarSize = nameof(PreviousInvalidBarSize);
        public const string PreviousNormalBarColor = nameof(PreviousNormalBarColor);
        public const string PreviousNormalBarSize = nameof(PreviousNormalBarSize);
        public const string PreviousWarningBarColor = nameof(PreviousWarningBarColor);
        public const string PreviousWarningBarSize = nameof(PreviousWarningBarSize);
        public const string PreviousErrorBarColor = nameof(PreviousErrorBarColor);
        public const string PreviousErrorBarSize = nameof(PreviousErrorBarSize);
        /// <summary>
        /// There are ten result colors, numbered 00 through 09, so Result05Color is the sixth of
        /// them.
        /// </summary>
        public const string Result00Color = nameof(Result00Color);
        public const string Result01Color = nameof(Result01Color);
        public const string Result02Color = nameof(Result02Color);
        public const string Result03Color = nameof(Result03Color);
        public const string Result04Color = nameof(Result04Color);
        public const string Result05Color = nameof(Result05Color);
        public const string Result06Color = nameof(Result06Color);
        public const string Result07Color = nameof(Result07Color);
        public const string Result08Color = nameof(Result08Color);
        public const string Result09Color = nameof(Result09Color);
        /// <summary>
        /// These are general bar sizes besides the per-state ones above, plus the opacity key that
        /// goes with the Previous group.
        /// </summary>
        public const string BarSize = nameof(BarSize);
        public const string PreviousBarSize = nameof(PreviousBarSize);
        public const string PreviousOpacity = nameof(PreviousOpacity);
        /// <summary>
        /// Limit lines take three colors plus one thickness and one style shared by all of them.
        /// </summary>
        public const string LimitNominalColor = nameof(LimitNominalColor);
        public const string LimitWarningColor = nameof(LimitWarningColor);
        public const string LimitErrorColor = nameof(LimitErrorColor);
        public const string LimitLineThickness = nameof(LimitLineThickness);
        public const string LimitLineStyle = nameof(LimitLineStyle);
        /// <summary>
        /// Text elements pair a foreground key with a Background key, for example TitleColor and
        /// TitleBackgroundColor.
        /// </summary>
        public const string BackgroundColor = nameof(BackgroundColor);
        public const string TitleColor = nameof(TitleColor);
        public const string TitleBackgroundColor = nameof(TitleBackgroundColor);
        public const string InformationLabelColor = nameof(InformationLabelColor);
        public const string InformationLabelBackgroundColor = nameof(InformationLabelBackgroundColor);
        public const string ValueColor = nameof(ValueColor);
        public const string ValueBackgroundColor = nameof(ValueBackgroundColor);
        public const string PositionColor = nameof(PositionColor);
        public const string PositionBackgroundColor = nameof(PositionBackgroundColor);
        public const string LimitValueColor = nameof(LimitValueColor);
        public const string LimitValueBackgroundColor = nameof(LimitValueBackgroundColor);
        /// <summary>
        /// Border and spacing keys start here; the first three match the text of the like-named
        /// keys in OMSTableStyles.
        /// </summary>
        public const string BorderThickness = nameof(BorderThickness);
        public const string BorderColor = nameof(BorderColor);
        public const string ViewItemMargin = nameof(ViewItemMargin);
        public const string YAxisMinWidth = nameof(YAxisMinWidth);
        public const string LimitGraphsMargin = nameof(LimitGraphsMargin);
        public const string BarGraphsMargin = nameof(BarGraphsMargin);
        public const string VerticalGraphsSpacing = nameof(VerticalGraphsSpacing);
        public const string TitleMargin = nameof(TitleMargin);
        public const string TitlePadding = nameof(TitlePadding);
        public const string InformationLabelMargin = nameof(InformationLabelMargin);
        public const string InformationLabelPadding = nameof(InformationLabelPadding);
        public const string ValueMargin = nameof(ValueMargin);
        public const string ValuePadding = nameof(ValuePadding);
        /// <summary>
        /// Three keys control where the values are placed: a mode, a relative position and an
        /// absolute offset.
        /// </summary>
        public const string ValuesPositionMode = nameof(ValuesPositionMode);
        public const string ValuesRelativePosition = nameof(ValuesRelativePosition);
        public const string ValuesAbsoluteOffset = nameof(ValuesAbsoluteOffset);
        public const string PositionMargin = nameof(PositionMargin);
        public const string PositionPadding = nameof(PositionPadding);
        public const string LimitValueMargin = nameof(LimitValueMargin);
        public const string LimitValuePadding = nameof(LimitValuePadding);
    }
}
