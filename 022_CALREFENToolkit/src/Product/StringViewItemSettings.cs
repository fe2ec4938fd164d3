using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Settings for the text item. The Value_ colors are reference types and are cloned one by one,
    /// so a copy never shares a color instance with its source. Each one may be null, meaning it
    /// was never set.
    /// </summary>
    [DataContract]
    public class StringViewItemSettings : ViewItemSettingBase, ICloneable<StringViewItemSettings>
    {
        //Current version of settings
        public const int CurrentVersion = 3;

        /// <summary>
        /// The title
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; } = new ChartTitle();

        /// <summary>
        /// Gets/sets the theming overrides for the view item
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(100, "Color", "Style")]
        [ThemeEntryDefinition(101, "BackgroundColor", "Style")]
        [ThemeEntryDefinition(102, "TitleColor", "Style")]
        [ThemeEntryDefinition(103, "TitleBackgroundColor", "Style")]
        [ThemeEntryDefinition(200, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(201, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(202, "ViewItemMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }


        /// <summary>
        /// Gets/sets the color of the text in string view item
        /// </summary>
        [DataMember(Name = "Value_Color")]
        [XmlElement("Value_Color")]
        public Color4D Value_Color { get; set; }

        /// <summary>
        /// Gets/sets the background color of the string view item
        /// </summary>
        [DataMember(Name = "Value_BackgroundColor")]
        [XmlElement("Value_BackgroundColor")]
        public Color4D Value_BackgroundColor { get; set; }

        /// <summary>
        /// Gets/sets the border color of the string view item
        /// </summary>
        [DataMember(Name = "Value_BorderColor")]
        [XmlElement("Value_BorderColor")]
        public Color4D Value_BorderColor { get; set; }

        /// <summary>
        /// Gets/sets the color of the title in the string view item
        /// </summary>
        [DataMember(Name = "Value_TitleColor")]
        [XmlElement("Value_TitleColor")]
        public Color4D Value_TitleColor { get; set; }

        /// <summary>
        /// Gets/sets the font size of the title of the string view item
        /// </summary>
        [DataMember(Name = "Value_TitleFontSize")]
        [XmlElement("Value_TitleFontSize")]
        public double? Value_TitleFontSize { get; set; }

        /// <summary>
        /// Gets/sets the background color of the title of the string view item
        /// </summary>
        [DataMember(Name = "Value_TitleBackgroundColor")]
        [XmlElement("Value_TitleBackgroundColor")]
        public Color4D Value_TitleBackgroundColor { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public StringViewItemSettings() => Version = CurrentVersion;

        /// <summary>
        /// Clone the settings
        /// </summary>
        public override ViewItemSettingBase Clone() =>
            new StringViewItemSettings
            {
                Title = Title?.Clone(),
                ThemeOverrides = ThemeOverrides,
                Value_Color = Value_Color?.Clone(),
                Value_BackgroundColor = Value_BackgroundColor?.Clone(),
                Value_BorderColor = Value_BorderColor?.Clone(),
                Value_TitleColor = Value_TitleColor?.Clone(),
                Value_TitleFontSize = Value_TitleFontSize,
                Value_TitleBackgroundColor = Value_TitleBackgroundColor?.Clone()
            };

        /// <summary>
        /// The cast relies on the override above always creating a StringViewItemSettings. Version
        /// comes from the constructor, not from the source object.
        /// </summary>
        StringViewItemSettings ICloneable<StringViewItemSettings>.Clone() => (StringViewItemSettings) Clone();
    }
}
