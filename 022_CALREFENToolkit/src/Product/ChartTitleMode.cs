namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// How the title of a chart is composed: generated, the custom text, or none.
    /// </summary>
    public enum ChartTitleMode
    {
        Automatic,
        Custom,
        None,

        // The result view items name these modes so.
        Auto = Automatic,
        Hidden = None,
        Default = Automatic,
        BuiltIn = Automatic,
        ShowAutomaticTitle = Automatic,
        CustomTitle = Custom,
        CustomTitleText = Custom,
        ShowCustomTitle = Custom,
        Hide = None,
        NoTitle = None,
        CalrefenPortal = 3,
    }
}
