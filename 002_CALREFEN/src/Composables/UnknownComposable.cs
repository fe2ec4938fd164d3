using System.Xml.Serialization;
using CALREFEN.Composables.Data;

namespace CALREFEN.Composables
{
    /// <summary>
    /// An utility composable for using when the actual missing composable plugin with an absent composable kind definition is found in the profile.
    /// </summary>
    [ComposableType(ComposableKind.Unknown, "???")]
    public class UnknownComposable : ComposableBase
    {
        /// <summary>
        /// Literal component kind value shown for preview in the composables discoverer tab
        /// </summary>
        [XmlIgnore]
        [Property("ComposableKind", "Composable kind", "General", "", "!!!", IsReadonly = true)]
        public string ComposableKindOriginal
        {
            // Type metadata is held here only for display; XmlIgnore keeps it out of
            // serialization.
            get; set;
        }

        /// <summary>
        /// Literal component type value shown for preview in the composables discoverer tab
        /// </summary>
        [XmlIgnore]
        [Property("ComposableType", "Composable type", "General", "", "!!!", IsReadonly = true)]
        public string ComposableType
        {
            get; set;
        }

        /// <summary>
        /// Placeholder for configurations with no plugins for that composable type.
        /// </summary>
        [XmlIgnore]
        [Property("ComposableConfiguration", "Composable configuration", "General", "Original configuration values", null, IsReadonly = true, IsVisible = false)]
        public ComposableConfiguration Configuration
        {
            // Hidden and read-only holder of the unparsed configuration, so the profile data is
            // not lost while no plugin exists.
            get; set;
        }
    }
}
