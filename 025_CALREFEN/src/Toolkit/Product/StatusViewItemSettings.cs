/*
 * Stores the saved options of a status view item: a status channel, a process controller name, a
 * title and a theme override string. Each property is exposed under the same name to both
 * DataContract and XML serialization. Clone builds a new instance property by property. The typed
 * ICloneable Clone only casts that result, so one method defines what a copy contains.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Database.Settings;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{

	[DataContract]
	public class StatusViewItemSettings : ViewItemSettingBase, ICloneable<StatusViewItemSettings>
	{

		/// <summary>
		/// The editor is offered the ten channels Status0 to Status9 listed here, and new instances
		/// start on Status0. Both this option and the controller name below are declared to reload
		/// data when changed.
		/// </summary>
		[ViewItemOption(EditorType = EditorType.StatusChannel, AvailableValues = new object[] {StatusChannel.Status0, StatusChannel.Status1, StatusChannel.Status2, StatusChannel.Status3, StatusChannel.Status4, StatusChannel.Status5, StatusChannel.Status6, StatusChannel.Status7, StatusChannel.Status8, StatusChannel.Status9}, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "StatusChannel")]
		[XmlElement("StatusChannel")]
		public StatusChannel StatusChannel { get; set; } = StatusChannel.Status0;

		[ViewItemOption(OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "ProcessControllerName")]
		[XmlElement("ProcessControllerName")]
		public string ProcessControllerName { get; set; }

		[ViewItemOption(AvailableValues = new object[] { ChartTitleMode.Automatic, ChartTitleMode.Fixed })]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public ChartTitle Title { get; set; } = new ChartTitle(ChartTitleMode.Automatic, null);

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

		public override ViewItemSettingBase Clone()
		{
			// Title is cloned so the copy can be edited without touching the source, and a null
			// Title stays null through ?.; the enum and the strings are immutable, so they are
			// assigned directly.
			return new StatusViewItemSettings
						  {
							  StatusChannel = StatusChannel,
							  ProcessControllerName = this.ProcessControllerName,
							  Title = Title?.Clone(),
							  ThemeOverrides = ThemeOverrides,
						  };
		}

		StatusViewItemSettings ICloneable<StatusViewItemSettings>.Clone()
		{
			return (StatusViewItemSettings)Clone();
		}

	}

}
