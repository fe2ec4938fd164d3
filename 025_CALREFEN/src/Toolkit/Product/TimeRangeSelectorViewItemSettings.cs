/*
 * Defines the saved options of a time range selector view item: the selected time range, the
 * cursor, auto-update behaviour, a title, which toolbar buttons appear, and whether invalids,
 * warnings, errors, load ends and runs are shown. A theme override string completes the set. The
 * constructor creates the nested SelectorTimeRange, AutoUpdateBehavior and ChartTitle objects and
 * turns most flags on. Clone builds on that constructor, deep-copying the nested objects and
 * copying each flag, while the typed ICloneable Clone only casts the base result.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Viewitem settings for TimeRangeSelectorViewItem.
	/// </summary>
	[DataContract]
	public class TimeRangeSelectorViewItemSettings : ViewItemSettingBase, ICloneable<TimeRangeSelectorViewItemSettings>
	{

		/// <summary>
		/// The editor offers the seven SelectorTimeRangeMode values listed, while the stored value
		/// is a whole SelectorTimeRange object. Like the event flags further down, a change here is
		/// declared to reload data.
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { SelectorTimeRangeMode.RealTime, SelectorTimeRangeMode.FixedInterval, SelectorTimeRangeMode.IntervalLength, SelectorTimeRangeMode.LastMinutes, SelectorTimeRangeMode.LastHours, SelectorTimeRangeMode.LastDays, SelectorTimeRangeMode.LastMonths }, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "SelectorTimeRange")]
		[XmlElement("SelectorTimeRange")]
		public SelectorTimeRange SelectorTimeRange { get; set; }

		[ViewItemOption(HasDescription = true)]
		[DataMember(Name = "EnableCursor")]
		[XmlElement("EnableCursor")]
		public bool EnableCursor { get; set; }

		[ViewItemOption]
		[DataMember(Name = "AutoUpdateBehavior")]
		[XmlElement("AutoUpdateBehavior")]
		public AutoUpdateBehavior AutoUpdateBehavior { get; set; }

		[ViewItemOption]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public ChartTitle Title { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowSearchButton")]
		[XmlElement("ShowSearchButton")]
		public bool ShowSearchButton { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowProductFilterButton")]
		[XmlElement("ShowProductFilterButton")]
		public bool ShowProductFilterButton { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowRefreshButton")]
		[XmlElement("ShowRefreshButton")]
		public bool ShowRefreshButton { get; set; }

		[ViewItemOption]
		[DataMember(Name = "ShowTimeRangeButton")]
		[XmlElement("ShowTimeRangeButton")]
		public bool ShowTimeRangeButton { get; set; }

		/// <summary>
		/// The five flags from here to ShowRuns are each declared with a description and a data
		/// reload on change, unlike the button flags above, which carry no OnChange setting.
		/// </summary>
		[ViewItemOption(HasDescription = true, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "ShowInvalids")]
		[XmlElement("ShowInvalids")]
		public bool ShowInvalids { get; set; }

		[ViewItemOption(HasDescription = true, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "ShowWarnings")]
		[XmlElement("ShowWarnings")]
		public bool ShowWarnings { get; set; }

		[ViewItemOption(HasDescription = true, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "ShowErrors")]
		[XmlElement("ShowErrors")]
		public bool ShowErrors { get; set; }

		[ViewItemOption(HasDescription = true, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "ShowLoadEnds")]
		[XmlElement("ShowLoadEnds")]
		public bool ShowLoadEnds { get; set; }

		[ViewItemOption(HasDescription = true, OnChange = ViewItemOptionOnChange.ReloadData)]
		[DataMember(Name = "ShowRuns")]
		[XmlElement("ShowRuns")]
		public bool ShowRuns { get; set; }

		/// <summary>
		/// Entries are grouped by number and category: 0 and 1 for font sizes, the 100s for Style,
		/// the 200s for Other and the 300s for borders and margins. IconSize alone gets a Double
		/// editor bounded to 10 through 100.
		/// </summary>
		[ThemeEntryDefinition(0, nameof(TitleFontSize))]
		[ThemeEntryDefinition(1, nameof(LabelFontSize))]
		[ThemeEntryDefinition(100, nameof(EvenRunsColor), "Style")]
		[ThemeEntryDefinition(101, nameof(UnevenRunsColor), "Style")]
		[ThemeEntryDefinition(102, nameof(RunsLineThickness), "Style")]
		[ThemeEntryDefinition(103, nameof(InvalidColor), "Style")]
		[ThemeEntryDefinition(104, nameof(WarningColor), "Style")]
		[ThemeEntryDefinition(105, nameof(ErrorColor), "Style")]
		[ThemeEntryDefinition(106, nameof(CursorColor), "Style")]
		[ThemeEntryDefinition(107, nameof(CursorTextColor), "Style")]
		[ThemeEntryDefinition(200, nameof(BackgroundColor), "Other")]
		[ThemeEntryDefinition(201, nameof(LabelColor), "Other")]
		[ThemeEntryDefinition(202, nameof(TitleColor), "Other")]
		[ThemeEntryDefinition(203, nameof(TitleBackgroundColor), "Other")]
		[ThemeEntryDefinition(204, nameof(RubberBandFillColor), "Other")]
		[ThemeEntryDefinition(205, nameof(RubberBandStrokeColor), "Other")]
		[ThemeEntryDefinition(300, nameof(BorderThickness), "BordersAndMargins")]
		[ThemeEntryDefinition(301, nameof(BorderColor), "BordersAndMargins")]
		[ThemeEntryDefinition(302, nameof(ViewItemMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(303, nameof(IconSize), "BordersAndMargins", ThemeEntryEditorType.Double, MinValue = 10.0, MaxValue = 100.0)]
		[ThemeEntryDefinition(304, nameof(ButtonPadding), "BordersAndMargins")]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string ThemeOverrides { get; set; }

		/// <summary>
		/// The nested objects are created here, so an instance made with new starts with a non-null
		/// SelectorTimeRange, AutoUpdateBehavior and Title; ShowRuns is the only flag left false.
		/// DataContractSerializer does not run constructors, so these defaults apply with new and
		/// with XmlSerializer.
		/// </summary>
		public TimeRangeSelectorViewItemSettings()
		{
			SelectorTimeRange = new SelectorTimeRange();
			EnableCursor = true;
			AutoUpdateBehavior = new AutoUpdateBehavior();
			Title = new ChartTitle();
			ShowSearchButton = true;
			ShowProductFilterButton = true;
			ShowRefreshButton = true;
			ShowTimeRangeButton = true;
			ShowInvalids = true;
			ShowWarnings = true;
			ShowErrors = true;
			ShowLoadEnds = true;
		}

		public override ViewItemSettingBase Clone()
		{
			// The three nested objects are cloned with ?. so the copy can change without affecting
			// the source, and a null stays null; the bools and the ThemeOverrides string are
			// copied as they are.
			return new TimeRangeSelectorViewItemSettings
			{
				SelectorTimeRange = SelectorTimeRange?.Clone(),
				EnableCursor = EnableCursor,
				AutoUpdateBehavior = AutoUpdateBehavior?.Clone(),
				Title = Title?.Clone(),
				ShowSearchButton = ShowSearchButton,
				ShowProductFilterButton = ShowProductFilterButton,
				ShowRefreshButton = ShowRefreshButton,
				ShowTimeRangeButton = ShowTimeRangeButton,
				ShowInvalids = ShowInvalids,
				ShowWarnings = ShowWarnings,
				ShowErrors = ShowErrors,
				ShowLoadEnds = ShowLoadEnds,
				ShowRuns = ShowRuns,
				ThemeOverrides = ThemeOverrides,
			};
		}

		TimeRangeSelectorViewItemSettings ICloneable<TimeRangeSelectorViewItemSettings>.Clone()
		{
			return (TimeRangeSelectorViewItemSettings)Clone();
		}

	}

}
