namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Members carry no Description attributes.
    /// </summary>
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
    }
}
