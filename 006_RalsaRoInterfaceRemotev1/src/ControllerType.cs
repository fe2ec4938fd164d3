using System.ComponentModel;
using System.Runtime.Serialization;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// Without an explicit Name or Namespace this contract uses the default data contract namespace
    /// rather than RalsaRoAPIConstants.Namespace.
    /// </summary>
    [DataContract]
    public enum ControllerType
    {
        [Description("None")]
        [EnumMember(Value = "-1")]
        None = -1,

        [Description("HMS")]
        [EnumMember(Value = "0")]
        Hms = 0,

        [Description("MCS")]
        [EnumMember(Value = "1")]
        Mcs = 1,

        [Description("GCS")]
        [EnumMember(Value = "2")]
        Gcs = 2,
    }
}
