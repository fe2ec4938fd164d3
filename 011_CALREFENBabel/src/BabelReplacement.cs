using System.Runtime.Serialization;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class BabelReplacement.
    /// </summary>
    [DataContract]
    public class BabelReplacement
    {
        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>The search text.</value>
        [DataMember]
        public string Search { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the replacement text.
        /// </summary>
        /// <value>The replacement text.</value>
        [DataMember]
        public string ReplaceWith { get; set; } = string.Empty;
    }
}
