/*
 * Lists the two bitwise operators a setting can choose, AND and OR, stored as "0" and "1" in both
 * data-contract and XML form.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common.Data
{
  [DataContract(Name = "BitOperator")]
  [XmlRoot("BitOperator")]
  [ReflectionKnownType(ReflectionScope.Setting)]
  public enum BitOperator
  {
    [EnumMember(Value = "0")]
    [XmlEnum("0")]
    [Description("BitOperator_AND")]
    AND,

    [EnumMember(Value = "1")]
    [XmlEnum("1")]
    [Description("BitOperator_OR")]
    OR,

    // Names callers use for the operators above.
    [Description("BitOperator_AND")]
    And = AND,
    /// <summary>
    /// And and Or hold the values of AND and OR, so they compare equal to them.
    /// </summary>
    [Description("BitOperator_OR")]
    Or = OR
  }
}
