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

        /// <summary>
        /// The themes shipped in the program's assembly, as the theme manager names them.
        /// </summary>
        Global = BuiltIn,
    }
}
