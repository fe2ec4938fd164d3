using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Describes the available options of persisting a measurement result validity during one operation.
  /// </summary>
  [DataContract(Name = "ResultValidityPersistenceMode")]
  [XmlRoot("ResultValidityPersistenceMode")]
  public enum ResultValidityPersistenceMode
  {
    /// <summary>
    /// Only return the validity flags without any persistence.
    /// </summary>
    [Description("ResultValidityPersistenceMode_Short")]
    [XmlEnum("0")]
    [EnumMember(Value = "0")]
    Short,

    /// <summary>
    /// Return the validity flags and create a warning in the log file or an error message.
    /// </summary>
    [Description("ResultValidityPersistenceMode_Full")]
    [XmlEnum("1")]
    [EnumMember(Value = "1")]
    Full,

    /// <summary>
    /// Don't care.
    /// </summary>
    [Description("ResultValidityPersistenceMode_None")]
    [XmlEnum("2")]
    [EnumMember(Value = "2")]
    None
  }
}
