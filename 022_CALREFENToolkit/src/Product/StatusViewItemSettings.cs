/*
 * Holds the settings of a status view item: which of ten status channels and which process
 * controller to read, an optional title, and theme overrides. Channel and controller name are
 * marked with GetData on change, and Clone builds a copy field by field.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Product.Theming;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// StatusChannel defaults to Channel01 and the combo offers Channel01 through Channel10; Title
	/// defaults to ChartTitleMode.None with a null second argument, and only None and Custom are
	/// offered.
	/// </summary>
	[DataContract]
	public class StatusViewItemSettings : ViewItemSettingBase, ICloneable<StatusViewItemSettings>
    {
		/// <summary>
		/// Status channel
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, EditorType = EditorType.Combo,
			AvailableValues = new object[] { StatusChannel.Channel01, StatusChannel.Channel02, StatusChannel.Channel03, StatusChannel.Channel04, StatusChannel.Channel05,
							  StatusChannel.Channel06, StatusChannel.Channel07, StatusChannel.Channel08, StatusChannel.Channel09, StatusChannel.Channel10 })]
		[DataMember(Name = "StatusChannel")]
		[XmlElement("StatusChannel")]
		public StatusChannel StatusChannel { get; set; } = StatusChannel.Channel01;

		/// <summary>
		/// Process controller name
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
		[DataMember(Name = "ProcessControllerName")]
		[XmlElement("ProcessControllerName")]
		public string ProcessControllerName { get; set; }

		/// <summary>
		/// Title
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { ChartTitleMode.None, ChartTitleMode.Custom })]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public ChartTitle Title { get; set; } = new ChartTitle(ChartTitleMode.None, null);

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
        /// Clones the settings
        /// </summary>
        public override ViewItemSettingBase Clone() =>
			new StatusViewItemSettings
			{
				StatusChannel = StatusChannel,
				ProcessControllerName = ProcessControllerName,
				Title = Title?.Clone(),
				ThemeOverrides = ThemeOverrides
			};

			/// <summary>
			/// The cast always holds because the override constructs a StatusViewItemSettings.
			/// Title is cloned, so editing the copy leaves the source alone; a null source Title
			/// stays null, since the initializer replaces the default title.
			/// </summary>
			StatusViewItemSettings ICloneable<StatusViewItemSettings>.Clone() => (StatusViewItemSettings) Clone();
	}
}
