using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Input result type
    /// </summary>
    [DataContract(Name = "InputResultType")]
    [XmlRoot("InputResultType")]
    public enum InputResultType
    {
        /// <summary>
        /// The text
        /// </summary>
        [XmlEnum("0")]
        [EnumMember(Value = "0")]
        Text = 0,
        /// <summary>
        /// The number
        /// </summary>
        [XmlEnum("1")]
        [EnumMember(Value = "1")]
        Number = 1,
        // Names some callers use for the members above.
        String = Text,
        Numerical = Number
    }
}
