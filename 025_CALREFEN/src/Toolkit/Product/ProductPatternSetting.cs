/*
 * Holds a product's chamber pattern settings and load layouts, and exposes two shared trigger
 * names localized through ToLocalizableText.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract(Name = "ProductPatternSetting")]
    [XmlRoot("ProductPatternSetting")]
    [ReflectionKnownType(Common.Reflection.ReflectionScope.Global)]
    public class ProductPatternSetting : ProductPart
    {
        #region Static Fields

        /// <summary>
        /// Static but not readonly, so any code can reassign these shared names, and each is
        /// computed once when the type's static fields are initialized.
        /// </summary>
        public static string OpcStartTriggerName = "OPC Interface".ToLocalizableText(); // Name of the OPC Interface in the trigger list
        public static string TcpStartTriggerName = "TCP/IP Interface".ToLocalizableText(); // Name of the TcpIp Interface in the trigger list

        #endregion

        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public ProductPatternSetting()
        {
            ChamberPatternSettings = new ChamberPatternSettingList();
            LoadLayouts = new LoadLayoutList();
        }

        #region Public Properties

        [XmlElement("ChamberPatternSettings")]
        [DataMember]
        public ChamberPatternSettingList ChamberPatternSettings { get; set; } 

        [XmlElement("LoadLayouts")]
        [DataMember]
        public LoadLayoutList LoadLayouts { get; set; }
        #endregion
    }
}
