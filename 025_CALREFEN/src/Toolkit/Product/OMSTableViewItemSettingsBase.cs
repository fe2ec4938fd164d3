/*
 * Declares an abstract base for table view item settings whose only member is a virtual
 * ThemeOverrides string. That string is serialized under the fixed name ThemeOverrides by both
 * DataContractSerializer and XmlSerializer. Its theme entries are grouped by id: ungrouped sizes
 * at 0 and 10, Style at 100 to 104, Limits at 201 to 211 and BordersAndMargins at 300 to 304.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Terminal;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Being abstract, the class is used only through derived settings classes. These inherit
    /// ThemeOverrides together with its theme entry list and may override the virtual property.
    /// </summary>
    [DataContract]
    public abstract class OMSTableViewItemSettingsBase : ViewItemSettingBase
    {
        /// <summary>The theme overrides.</summary>
        [ThemeEntryDefinition(0, "FontSize")]
        [ThemeEntryDefinition(10, "ValueColumnWidth")]
        [ThemeEntryDefinition(100, "BackgroundColor", "Style")]
        [ThemeEntryDefinition(101, "CellColor", "Style")]
        [ThemeEntryDefinition(102, "CellBackgroundColor", "Style")]
        [ThemeEntryDefinition(103, "HeaderColor", "Style")]
        [ThemeEntryDefinition(104, "HeaderBackgroundColor", "Style")]
        [ThemeEntryDefinition(201, "UnknownColor", "Limits")]
        [ThemeEntryDefinition(202, "UnknownBackgroundColor", "Limits")]
        [ThemeEntryDefinition(203, "InvalidColor", "Limits")]
        [ThemeEntryDefinition(204, "InvalidBackgroundColor", "Limits")]
        [ThemeEntryDefinition(205, "NominalColor", "Limits")]
        [ThemeEntryDefinition(206, "NominalBackgroundColor", "Limits")]
        [ThemeEntryDefinition(207, "WarningColor", "Limits")]
        [ThemeEntryDefinition(208, "WarningBackgroundColor", "Limits")]
        [ThemeEntryDefinition(209, "ErrorColor", "Limits")]
        [ThemeEntryDefinition(210, "ErrorBackgroundColor", "Limits")]
        [ThemeEntryDefinition(211, "NotUsedForClassificationOpacity", "Limits"),]
        [ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(303, "CellMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(304, "CellPadding", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public virtual string ThemeOverrides { get; set; }
    }
}
