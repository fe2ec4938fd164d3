/*
 * Picks the editor used for a theme entry. Base members run from BorderThickness at 0 to
 * RelativePosition at 13. Every editor name below is an alias sharing one of those values, so it
 * adds no new value.
 */
namespace CALREFEN.Toolkit.Product.Theming
{
    public enum ThemeEntryEditorType
    {
        BorderThickness,
        Color,
        Double,
        FontSize,
        FontWeight,
        LineStyle,
        LineThickness,
        Margin,
        Opacity,
        Padding,
        PointSize,
        BarSize,
        ValuesPositionMode,
        RelativePosition,

        // Editor names the settings reflector uses for the members above, matched by the value
        // type each edits.
        MarginEditor = Margin,
        ColorPicker = Color,
        NumericEditor = Double,
        FontSizeEditor = FontSize,
        FontWeightEditor = FontWeight,
        StrokeStyleEditor = LineStyle,
        StrokeThicknessEditor = LineThickness,
        OpacityEditor = Opacity,
        CoverageValuePosition = ValuesPositionMode,
        /// <summary>
        /// SigmaRegionEditor is 0, the same as BorderThickness. A switch cannot have cases for both
        /// names, because duplicate case values do not compile.
        /// </summary>
        SigmaRegionEditor = BorderThickness,
        MarginsSlider = Padding,
        SliderEditor = RelativePosition,
        OpacitySliderEditor = BarSize,
        PercentSliderEditor = PointSize,
    }
}
