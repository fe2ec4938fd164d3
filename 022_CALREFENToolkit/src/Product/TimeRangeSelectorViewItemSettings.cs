/*
 * Holds the saved settings of a time range selector view item: the selectable time range, the
 * cursor, the auto-update behavior, the title, which toolbar buttons show and which system markers
 * appear. The constructor gives every nested object a fresh instance and turns most flags on.
 * Options marked with ViewItemOptionOnChange.GetData are the time range and the system-marker
 * flags. ThemeOverrides lists the theme entries by number and group. Clone copies the nested
 * objects through their own Clone methods, and the typed ICloneable Clone goes through it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// DataContract deserialization skips the constructor, so members missing from the stream stay
	/// null or false instead of taking the defaults below.
	/// </summary>
	[DataContract]
	public class TimeRangeSelectorViewItemSettings : ViewItemSettingBase, ICloneable<TimeRangeSelectorViewItemSettings>
	{
		/// <summary>
		/// Creating SelectorTimeRange, AutoUpdateBehavior and Title here keeps them non-null for
		/// objects built in code. ShowRuns is not set, so it starts false while the other system
		/// flags start true.
		/// </summary>
		public TimeRangeSelectorViewItemSettings()
		{
			this.SelectorTimeRange = new SelectorTimeRange();

			this.EnableCursor = true;
			this.AutoUpdateBehavior = new AutoUpdateBehavior();
			this.Title = new ChartTitle();

			this.ShowSearchButton = true;
			this.ShowProductFilterButton = true;

			this.ShowRefreshButton = true;
			this.ShowTimeRangeButton = true;

			// System Stuff
			this.ShowInvalids = true;
			this.ShowWarnings = true;
			this.ShowErrors = true;
			this.ShowLoadEnds = true;
		}


		#region View Item Settings

		/// <summary>
		/// AvailableValues lists the seven SelectorTimeRangeMode values the option offers, from All
		/// to OneYear. OnChange is GetData, as on the system-marker flags below.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, AvailableValues = new object[]
		{
			SelectorTimeRangeMode.All,
			SelectorTimeRangeMode.OneHour,
			SelectorTimeRangeMode.EightHours,
			SelectorTimeRangeMode.OneDay,
			SelectorTimeRangeMode.OneWeek,
			SelectorTimeRangeMode.OneMonth,
			SelectorTimeRangeMode.OneYear
		})]
		[DataMember(Name = "SelectorTimeRange")]
		[XmlElement("SelectorTimeRange")]
		public SelectorTimeRange SelectorTimeRange { get; set; }

		/// <summary>
		/// HasDescription is set on this option and on the system-marker options, but not on the
		/// button flags.
		/// </summary>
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
		/// The four system-marker flags from here down to ShowLoadEnds default to true. ShowRuns
		/// shares their attributes but starts false.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true)]
		[DataMember(Name = "ShowInvalids")]
		[XmlElement("ShowInvalids")]
		public bool ShowInvalids { get; set; }

		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true)]
		[DataMember(Name = "ShowWarnings")]
		[XmlElement("ShowWarnings")]
		public bool ShowWarnings { get; set; }

		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true)]
		[DataMember(Name = "ShowErrors")]
		[XmlElement("ShowErrors")]
		public bool ShowErrors { get; set; }

		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true)]
		[DataMember(Name = "ShowLoadEnds")]
		[XmlElement("ShowLoadEnds")]
		public bool ShowLoadEnds { get; set; }

		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true)]
		[DataMember(Name = "ShowRuns")]
		[XmlElement("ShowRuns")]
		public bool ShowRuns { get; set; }

		/// <summary>
		/// Every entry name here is a plain string because none of them matches a property of this
		/// class. IconSize alone declares a Double editor and limits the value to 10..100.
		/// </summary>
		[ThemeEntryDefinition(0, "TitleFontSize")]
		[ThemeEntryDefinition(1, "LabelFontSize")]
		[ThemeEntryDefinition(100, "EvenRunsColor", "Style")]
		[ThemeEntryDefinition(101, "UnevenRunsColor", "Style")]
		[ThemeEntryDefinition(102, "RunsLineThickness", "Style")]
		[ThemeEntryDefinition(103, "InvalidColor", "Style")]
		[ThemeEntryDefinition(104, "WarningColor", "Style")]
		[ThemeEntryDefinition(105, "ErrorColor", "Style")]
		[ThemeEntryDefinition(106, "CursorColor", "Style")]
		[ThemeEntryDefinition(107, "CursorTextColor", "Style")]
		[ThemeEntryDefinition(200, "BackgroundColor", "Other")]
		[ThemeEntryDefinition(201, "LabelColor", "Other")]
		[ThemeEntryDefinition(202, "TitleColor", "Other")]
		[ThemeEntryDefinition(203, "TitleBackgroundColor", "Other")]
		[ThemeEntryDefinition(204, "RubberBandFillColor", "Other")]
		[ThemeEntryDefinition(205, "RubberBandStrokeColor", "Other")]
		[ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
		[ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins")]
		[ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
		[ThemeEntryDefinition(303, "IconSize", "BordersAndMargins", ThemeEntryEditorType.Double, MinValue = 10d, MaxValue = 100d)]
		[ThemeEntryDefinition(304, "ButtonPadding", "BordersAndMargins")]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string? ThemeOverrides { get; set; }

		#endregion


		#region ICloneable Implementation

		/// <summary>
		/// Nested objects are copied with ?.Clone(), so the copy owns its own SelectorTimeRange,
		/// AutoUpdateBehavior and ChartTitle, and a null one stays null. All flags, including
		/// ShowRuns, and ThemeOverrides are assigned directly.
		/// </summary>
		public override ViewItemSettingBase Clone()
		{
			return new TimeRangeSelectorViewItemSettings
			{
				SelectorTimeRange = this.SelectorTimeRange?.Clone(),

				EnableCursor = this.EnableCursor,
				AutoUpdateBehavior = this.AutoUpdateBehavior?.Clone(),
				Title = this.Title?.Clone(),

				ShowSearchButton = this.ShowSearchButton,
				ShowProductFilterButton = this.ShowProductFilterButton,

				ShowRefreshButton = this.ShowRefreshButton,
				ShowTimeRangeButton = this.ShowTimeRangeButton,

				// System Stuff
				ShowInvalids = this.ShowInvalids,
				ShowWarnings = this.ShowWarnings,
				ShowErrors = this.ShowErrors,
				ShowLoadEnds = this.ShowLoadEnds,
				ShowRuns = this.ShowRuns,

				ThemeOverrides = this.ThemeOverrides
			};
		}

		/// <summary>
		/// The cast holds because the override above always returns a
		/// TimeRangeSelectorViewItemSettings.
		/// </summary>
		TimeRangeSelectorViewItemSettings ICloneable<TimeRangeSelectorViewItemSettings>.Clone()
		{
			return (TimeRangeSelectorViewItemSettings)Clone();
		}

		#endregion
	}
}
