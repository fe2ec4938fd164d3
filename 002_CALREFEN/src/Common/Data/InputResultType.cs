/*
 * Names two input result kinds, which XML and data-contract serialization both write as "0" and
 * "1".
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
  [DataContract(Name = "InputResultType")]
  [XmlRoot("InputResultType")]
  public enum InputResultType
  {
    [XmlEnum("0")]
    [EnumMember(Value = "0")]
    Text,
    [XmlEnum("1")]
    [EnumMember(Value = "1")]
    Number
  }
}
