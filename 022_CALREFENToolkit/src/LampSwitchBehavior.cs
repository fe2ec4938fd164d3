/*
 * Lamp behavior choices serialized under the name ShutDownLampBehavior as the strings 0 to 3, by
 * both XmlSerializer and the data contract serializer.
 */
namespace CALREFEN.Toolkit
{
    using CALREFEN.Babel;

    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [XmlRoot("ShutDownLampBehavior")]
    [DataContract(Name = "ShutDownLampBehavior")]
    public enum LampSwitchBehavior
    {
        /// <summary>
        /// Stored data holds these fixed strings, so changing a XmlEnum or EnumMember value breaks
        /// reading; localized keys use other names, such as LeaveLampsOn here.
        /// </summary>
        [XmlEnum("0")]
        [EnumMember(Value = "0")]
        [LocalizedDescription("ShutDownLampBehavior.LeaveLampsOn")]
        SwitchOn,

        [XmlEnum("1")]
        [EnumMember(Value = "1")]
        [LocalizedDescription("ShutDownLampBehavior.SwitchLampsOff")]
        SwitchOff,

        [XmlEnum("2")]
        [EnumMember(Value = "2")]
        [LocalizedDescription("ShutDownLampBehavior.Ask")]
        AlwaysAsk,

        [XmlEnum("3")]
        [EnumMember(Value = "3")]
        [LocalizedDescription("ShutDownLampBehavior.None")]
        None
    }
}
