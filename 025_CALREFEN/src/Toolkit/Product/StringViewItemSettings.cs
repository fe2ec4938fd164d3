/*
 * Keeps the saved options of a string view item: a title, a theme override string, and nullable
 * overrides for several colours and the title font size. The constructor stamps Version with
 * CurrentVersion. Clone builds its copy through that constructor and never assigns Version, so a
 * copy carries CurrentVersion (3) whatever the source held. The typed ICloneable Clone only casts
 * the base result.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{

	/// <summary>
	/// Viewitem settings for StringViewItem.
	/// </summary>
	[DataContract]
	public class StringViewItemSettings : ViewItemSettingBase, ICloneable<StringViewItemSettings>
	{

		public const int CurrentVersion = 3;
		public StringViewItemSettings()
		{
			Version = CurrentVersion;
		}

		[ViewItemOption]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public ChartTitle Title { get; set; } = new ChartTitle();

		/// <summary>
		/// Entries are grouped by their first number and category: 0 for the title font size, the
		/// 100s for Style colours and the 200s for borders and margins.
		/// </summary>
		[ThemeEntryDefinition(0, nameof(TitleFontSize))]
		[ThemeEntryDefinition(100, nameof(Color), "Style")]
		[ThemeEntryDefinition(101, nameof(BackgroundColor), "Style")]
		[ThemeEntryDefinition(102, nameof(TitleColor), "Style")]
		[ThemeEntryDefinition(103, nameof(TitleBackgroundColor), "Style")]
		[ThemeEntryDefinition(200, nameof(BorderThickness), "BordersAndMargins")]
		[ThemeEntryDefinition(201, nameof(BorderColor), "BordersAndMargins")]
		[ThemeEntryDefinition(202, nameof(ViewItemMargin), "BordersAndMargins")]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string ThemeOverrides { get; set; }

		[DataMember(Name = "Value_Color")]
		[XmlElement("Value_Color")]
		public Color4D Value_Color { get; set; }

		[DataMember(Name = "Value_BackgroundColor")]
		[XmlElement("Value_BackgroundColor")]
		public Color4D Value_BackgroundColor { get; set; }

		[DataMember(Name = "Value_BorderColor")]
		[XmlElement("Value_BorderColor")]
		public Color4D Value_BorderColor { get; set; }

		[DataMember(Name = "Value_TitleColor")]
		[XmlElement("Value_TitleColor")]
		public Color4D Value_TitleColor { get; set; }

		/// <summary>
		/// Unlike the Color4D overrides, this is a nullable value type, so Clone copies it by value
		/// rather than through a Clone call.
		/// </summary>
		[DataMember(Name = "Value_TitleFontSize")]
		[XmlElement("Value_TitleFontSize")]
		public double? Value_TitleFontSize { get; set; }

		[DataMember(Name = "Value_TitleBackgroundColor")]
		[XmlElement("Value_TitleBackgroundColor")]
		public Color4D Value_TitleBackgroundColor { get; set; }

		public override ViewItemSettingBase Clone()
		{
			// Each Color4D is cloned with ?. so a null override stays null in the copy and a set
			// one is not shared between the two instances; ThemeOverrides is an immutable string
			// and is assigned directly.
			return new StringViewItemSettings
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
		}

		StringViewItemSettings ICloneable<StringViewItemSettings>.Clone()
		{
			return (StringViewItemSettings)Clone();
		}

	}

}
