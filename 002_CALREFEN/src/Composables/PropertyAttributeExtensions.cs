using System.Collections.Generic;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Extension methods for the property lists of a composable.
    /// </summary>
    public static class PropertyAttributeExtensions
    {
        /// <summary>
        /// Shows or hides the property of the given name; see <see cref="ComposableBase.ShowConfigurationProperty(List{PropertyAttribute}, string, bool)"/>.
        /// </summary>
        /// <returns>True only when the visibility changed.</returns>
        public static bool ShowConfigurationProperty(this List<PropertyAttribute> props, string name, bool show)
        {
            return ComposableBase.ShowConfigurationProperty(props, name, show);
        }
    }
}
