using System.Xml.Serialization;
using EvraFen.Data;

// ReSharper disable once CheckNamespace
namespace EvraFen.ReportGenerator
{
    /// <summary>
    /// Filter custom columns
    /// </summary>
    [System.Serializable]
    public class CustomFieldFilter
    {
        /// <summary>
        /// Name of the property or field
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Property")]
        public string Property { get; set; }

        /// <summary>
        /// Compare value
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// A parameterless constructor is needed for XML serialization.
        /// </summary>
        public CustomFieldFilter()
        {

        }

        public CustomFieldFilter(string property, string value)
        {
            Property = property;
            Value = value;
        }

        /// <summary>
        /// Copies the Gemini filter; a null argument throws.
        /// </summary>
        public CustomFieldFilter(IssueCustomFieldFilter customFieldFilter)
        {
            Property = customFieldFilter.Property;
            Value = customFieldFilter.Value;
        }

        /// <summary>
        /// Create Gemini IssueCustomFieldFilter object
        /// </summary>
        /// <returns></returns>
        public IssueCustomFieldFilter ToGeminiIssueCustomFieldFilter()
        {
            // Converts to a new Gemini object, so later changes on either side do not affect the
            // other.
            return new IssueCustomFieldFilter
            {
                Property = Property,
                Value = Value
            };
        }
    }
}
