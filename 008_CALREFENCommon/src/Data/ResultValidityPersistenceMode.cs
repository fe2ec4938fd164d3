using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Persitence mode for the product replication.
    /// </summary>
    [DataContract(Name = "ResultValidityPersistenceMode")]
    [XmlRoot("ResultValidityPersistenceMode")]
    public enum ResultValidityPersistenceMode
    {
        /// <summary>
        /// Short repliation (Silabcode and result).
        /// </summary>
        [Description(nameof(ResultValidityPersistenceMode) + "_Short")]
        [XmlEnum("0")]
        [EnumMember(Value = "0")]
        Short = 0,
        /// <summary>
        /// Full replication.
        /// </summary>
        [Description(nameof(ResultValidityPersistenceMode) + "_Full")]
        [XmlEnum("1")]
        [EnumMember(Value = "1")]
        Full = 1,
        /// <summary>
        /// No replication.
        /// </summary>
        [Description(nameof(ResultValidityPersistenceMode) + "_None")]
        [XmlEnum("2")]
        [EnumMember(Value = "2")]
        None = 2,
        // Names the exports of the programs use for a full replication.
        ComputedByMathPackage = Full,
        PersistOuterValues = Full,
        SaveResultAsReceived = Full,
    }
}
