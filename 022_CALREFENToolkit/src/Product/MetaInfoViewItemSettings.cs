/*
 * Holds the persisted options of a meta info view item: a trend filter, which content to show, a
 * markup document, a vertical alignment and theme overrides. The Document default is the Custom
 * template from ToDefaultFormattedTag, built when each instance is constructed. Clone copies the
 * values and passes Filter through its own Clone.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class MetaInfoViewItemSettings : ViewItemSettingBase, ICloneable<MetaInfoViewItemSettings>
    {
        /// <summary>
        /// Flagged IsGarmerioOnly and live only, and like the table filter it uses OnChange
        /// GetData.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        [ViewItemOption]
        [DataMember(Name = "Content")]
        [XmlElement("Content")]
        public MetaInfoViewItemContent Content { get; set; }

        /// <summary>
        /// Edited with the XML editor; the initializer calls ToDefaultFormattedTag(Custom), which
        /// builds the whole table string, including the four single-value tags, for every new
        /// instance.
        /// </summary>
        [ViewItemOption(EditorType = EditorType.XmlEditor)]
        [DataMember(Name = "Document")]
        [XmlElement("Document")]
        public string Document { get; set; } = MetaInfoViewItemContent.Custom.ToDefaultFormattedTag();

        [ViewItemOption]
        [DataMember(Name = "VerticalAlignment")]
        [XmlElement("VerticalAlignment")]
        public VerticalContentAlignment VerticalAlignment { get; set; } = VerticalContentAlignment.Center;

        [ThemeEntryDefinition(0, "FontSize")]
        [ThemeEntryDefinition(100, "Color", "Style")]
        [ThemeEntryDefinition(101, "BackgroundColor", "Style")]
        [ThemeEntryDefinition(200, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(201, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(202, "ViewItemMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// Content, Document and VerticalAlignment are values or an immutable string, so only
        /// Filter goes through its own Clone, with ?. keeping a null filter null; any new property
        /// must also be listed here.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new MetaInfoViewItemSettings
            {
                Content = Content, Document = Document, VerticalAlignment = VerticalAlignment, Filter = Filter?.Clone(), ThemeOverrides = ThemeOverrides
            };
        }

        /// <summary>
        /// Forwards to the override; the cast holds because the override always creates a
        /// MetaInfoViewItemSettings.
        /// </summary>
        MetaInfoViewItemSettings ICloneable<MetaInfoViewItemSettings>.Clone()
        {
            return (MetaInfoViewItemSettings)Clone();
        }
    }
}
