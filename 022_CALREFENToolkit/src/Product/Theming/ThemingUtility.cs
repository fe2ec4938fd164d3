namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Category names shared by the theme entries of several view items.
    /// </summary>
    public static class ThemingUtility
    {
        public const string Results = nameof(Results);
        public const string Points = nameof(Points);
        public const string Markers = nameof(Markers);
        public const string Limits = nameof(Limits);
        public const string Legend = nameof(Legend);
        public const string Other = nameof(Other);
        public const string BordersAndMargins = nameof(BordersAndMargins);
        public const string Style = nameof(Style);
    }
}
