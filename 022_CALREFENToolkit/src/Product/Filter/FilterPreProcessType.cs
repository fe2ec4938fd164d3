/*
 * Byte-backed pre-processing choice: none, first derivative or second derivative. The EnumMember
 * and XmlEnum strings are each member's value as a digit, so both serializers write 0, 1 or 2
 * instead of member names.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product.Filter
{
    [DataContract(Name = "PreProcessType")]
    [XmlRoot("PreProcessType")]
    public enum FilterPreProcessType : byte
    {
        /// <summary>
        /// Renaming a member leaves stored data readable, but changing these strings does not.
        /// </summary>
        [EnumMember( Value = "0" )]
        [XmlEnum("0")]
        [Description("No pre-processing")]
        None = 0,

        [EnumMember(Value = "1")]
        [XmlEnum("1")]
        [Description("1st derivative")]
        FirstDerivative = 1,

        [EnumMember(Value = "2")]
        [XmlEnum("2")]
        [Description("2nd derivative")]
        SecondDerivative = 2,
    }
}
