using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Babel;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Class defining the chamber pattern part of a product. Contains the chamber pattern settings as well as the chamber layout files.
    /// </summary>
    [DataContract(Name = "ProductPatternSetting")]
    [XmlRoot("ProductPatternSetting")]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)]
    public class ProductPatternSetting : ProductPart
    {
        /// <summary>
        /// Both lists start out empty so that callers never meet null on a newly built setting.
        /// </summary>
        public ProductPatternSetting()
        {
            this.ChamberPatternSettings = new ChamberPatternSettingList();
            this.LoadLayouts = new LoadLayoutList();
        }

        /// <summary>
        /// Gets the chamber pattern settings.
        /// </summary>
        [XmlElement("ChamberPatternSettings")]
        [DataMember]
        public ChamberPatternSettingList ChamberPatternSettings { get; set; }
        /// <summary>
        /// Gets the chamber layout files.
        /// </summary>
        [XmlElement("LoadLayouts")]
        [DataMember]
        public LoadLayoutList LoadLayouts { get; set; }
        /// <summary>
        /// These are static fields and not constants: each is localized once, when the type is
        /// first used, and it is not a serialized member.
        /// </summary>
        public static string OpcUaStartTriggerName = (string)"OPC UA Interface".ToLocalizableText();
        public static string OpcStartTriggerName = (string)"OPC Interface".ToLocalizableText();
        public static string TcpStartTriggerName = (string)"TCP/IP Interface".ToLocalizableText();
    }
}
