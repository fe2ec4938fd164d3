using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Bitwise operator
    /// </summary>
    [XmlRoot("BitOperator")]
    [DataContract(Name = "BitOperator")]
    public enum BitOperator
    {
        /// <summary>
        /// AND
        /// </summary>
        [XmlEnum("0")]
        [EnumMember(Value = "0")]
        AND = 0,
        /// <summary>
        /// OR
        /// </summary>
        [XmlEnum("1")]
        [EnumMember(Value = "1")]
        OR,
    }
}
