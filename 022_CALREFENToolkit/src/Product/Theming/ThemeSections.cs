namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// Sections the product selector theme entries are grouped in.
    /// </summary>
    public static class ThemeSections
    {
        public const string Style = nameof(Style);
        public const string Other = nameof(Other);
        public const string BordersAndMargins = nameof(BordersAndMargins);
    }
}
