namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Names the parts that the settings of every view item share: the "ViewItemSettings" ending of their
    /// type names (TrendViewItemSettings) and their serialized <see cref="ThemeOverrides"/>, which the
    /// view item setting reflector looks up by name.
    /// </summary>
    public abstract class ViewItemSettings
    {
        /// <summary>
        /// Gets/sets the theming overrides for the view item
        /// </summary>
        public string ThemeOverrides { get; set; }
    }
}
