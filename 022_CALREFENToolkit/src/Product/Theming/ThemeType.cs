namespace CALREFEN.Toolkit.Product.Theming
{
    /// <summary>
    /// BuiltIn is the default value 0.
    /// </summary>
    public enum ThemeType
    {
        BuiltIn,
        User,
        Override,
        Individual,
    }
}
