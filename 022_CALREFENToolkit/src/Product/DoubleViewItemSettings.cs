using System.Runtime.Serialization;
using System.Xml.Serialization;

using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Describes options and configuration for instances of <see cref="DoubleViewItemDescriptor"/>.
	/// </summary>
	[DataContract]
	public class DoubleViewItemSettings : ViewItemSettingBase, ICloneable<DoubleViewItemSettings>, System.ICloneable
	{
		#region CONSTANTS

		/// <summary>Current version of the settings.</summary>
		public const int CurrentVersion = 5;

		/// <summary>Default value for <see cref="Trend_Decimals"/>.</summary>
		public const int DefaultDecimals = 2;

		/// <summary>Minimum value for <see cref="Trend_Decimals"/>.</summary>
		public const int MinDecimals = 0;

		/// <summary>Maximum value for <see cref="Trend_Decimals"/>.</summary>
		public const int MaxDecimals = 10;

		#endregion CONSTANTS

		/// <summary>
		/// Sets the defaults every new instance starts from. Reference-typed options get fresh
		/// objects so that no two settings instances share a title, filter, duration, scale or
		/// graph style and a change to one never shows up in another.
		/// </summary>
		public DoubleViewItemSettings()
		{
			Value_Title = new ChartTitle();
			Value_Decimals = DefaultDecimals;
			Value_Filter = new TrendFilter();

			// The Y range starts unset. Null means no fixed bound is stored, which is different
			// from a bound of zero.
			Trend_MaxY = null;
			Trend_MinY = null;
			Trend_Title = new ChartTitle();
			Trend_Duration2 = new TrendDuration();
			Trend_Filter = new TrendFilter();
			Trend_ShowPoints = true;
			Trend_ShowInvalidOrUnsafeMarkers = true;
			Trend_YAxisScale = new AxisScale();
			Trend_GraphStyle = new TrendGraphStyle();
			Trend_SharpEdges = true;
			// Written as the literal 5 rather than CurrentVersion. Both have to change together
			// when the version is raised, or new settings will carry an outdated version.
			Version = 5;
		}

		/// <summary>
		/// Title to show with the value of the measurement.
		/// </summary>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_Title")]
		[DataMember(Name = "Value_Title")]
		[XmlElement("Value_Title")]
		public ChartTitle Value_Title { get; set; }

		/// <summary>
		/// Decimal precision of the displayed value.
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, BabelKey = "ViewItemOptionLabel_Decimals")]
		[DataMember(Name = "Value_Decimals")]
		[XmlElement("Value_Decimals")]
		public int Value_Decimals { get; set; }

		/// <summary>
		/// Indicates whether the value of the measurement should show with high warning and high error limits.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_ShowLimits")]
		[DataMember(Name = "Value_ShowLimits")]
		[XmlElement(nameof(Value_ShowLimits))]
		public bool Value_ShowLimits { get; set; } = true;

		/// <summary>
		/// Indicates whether the value of the measurement should show markers when NaN/Infinite are displayed.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_ShowInvalidOrUnsafeMarkers")]
		[DataMember(Name = "Value_ShowInvalidOrUnsafeMarkers")]
		[XmlElement(nameof(Value_ShowInvalidOrUnsafeMarkers))]
		public bool Value_ShowInvalidOrUnsafeMarkers { get; set; } = true;

		/// <summary>
		/// Indicates what kind of filter should be applied to this measurement.
		/// </summary>
		/// <remarks>
		/// Will show a filtered value next to the unfiltered one in the Value section.
		/// </remarks>
		[ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_Filter")]
		[DataMember(Name = "Value_Filter")]
		[XmlElement("Value_Filter")]
		public TrendFilter Value_Filter { get; set; }

		/// <summary>
		/// A JSON string with all the theme overrides for the value of the measurement.
		/// </summary>
		[ThemeEntryDefinition(0, "TitleFontSize")]
		[ThemeEntryDefinition(1, "LimitFontSize")]
		[ThemeEntryDefinition(100, "Color", "Style")]
		[ThemeEntryDefinition(101, "BackgroundColor", "Style")]
		[ThemeEntryDefinition(102, "TitleColor", "Style")]
		[ThemeEntryDefinition(103, "TitleBackgroundColor", "Style")]
		[ThemeEntryDefinition(200, "ErrorBackgroundColor", "Limits")]
		[ThemeEntryDefinition(201, "ErrorBorderColor", "Limits")]
		[ThemeEntryDefinition(202, "UnknownBarColor", "Limits")]
		[ThemeEntryDefinition(203, "UnknownBarBorderColor", "Limits")]
		[ThemeEntryDefinition(204, "InvalidBarColor", "Limits")]
		[ThemeEntryDefinition(205, "InvalidBarBorderColor", "Limits")]
		[ThemeEntryDefinition(206, "NormalBarColor", "Limits")]
		[ThemeEntryDefinition(207, "NormalBarBorderColor", "Limits")]
		[ThemeEntryDefinition(208, "WarningBarColor", "Limits")]
		[ThemeEntryDefinition(209, "WarningBarBorderColor", "Limits")]
		[ThemeEntryDefinition(210, "ErrorBarColor", "Limits")]
		[ThemeEntryDefinition(211, "ErrorBarBorderColor", "Limits")]
		[ThemeEntryDefinition(300, "BorderThickness", "BordersAndMargins")]
		[ThemeEntryDefinition(301, "BorderColor", "BordersAndMargins")]
		[ThemeEntryDefinition(302, "ViewItemMargin", "BordersAndMargins")]
		[DataMember(Name = "ValueThemeOverrides")]
		[XmlElement("ValueThemeOverrides")]
		public string ValueThemeOverrides { get; set; }

		/// <summary>
		/// Title of the chart to show above the trend graph.
		/// </summary>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_Title")]
		[DataMember(Name = "Trend_Title")]
		[XmlElement("Trend_Title")]
		public ChartTitle Trend_Title { get; set; }

		/// <summary>
		/// Duration/range configuration for the live trend graph.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_Duration")]
		[ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetData, AvailableValues = new object[] { TrendDurationMode.Default, TrendDurationMode.Count, TrendDurationMode.Time }, BabelKey = "ViewItemOptionLabel_Duration")]
		[ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[] { TrendDurationMode.Default, TrendDurationMode.Count, TrendDurationMode.Time }, OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_Duration")]
		[DataMember(Name = "Trend_Duration2")]
		[XmlElement("Trend_Duration2")]
		public TrendDuration Trend_Duration2 { get; set; }

		/// <summary>
		/// Style of the label on the X axis of the trend graph.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_TrendXAxisLabelMode")]
		[DataMember(Name = "Trend_XAxisLabelMode")]
		[XmlElement("Trend_XAxisLabelMode")]
		public TrendXAxisLabelMode Trend_XAxisLabelMode { get; set; }

		/// <summary>
		/// Decimal precision of the position value of the X axis of the trend graph.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, AvailableValues = new object[] { 0, 1, 2, 3 }, BabelKey = "ViewItemOptionLabel_TrendXAxisPositionDecimals")]
		[DataMember(Name = "Trend_XAxisPositionDecimals")]
		[XmlElement("Trend_XAxisPositionDecimals")]
		public int Trend_XAxisPositionDecimals { get; set; }

		/// <summary>
		/// Decimal precision of the values in the trend graph.
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, BabelKey = "ViewItemOptionLabel_Decimals")]
		[DataMember(Name = "Trend_Decimals")]
		[XmlElement("Trend_Decimals")]
		public int Trend_Decimals { get; set; } = DefaultDecimals;

		/// <summary>
		/// Indicates what kind of filter should be applied to the measurements of the trend graph.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_Filter")]
		[DataMember(Name = "Trend_Filter")]
		[XmlElement("Trend_Filter")]
		public TrendFilter Trend_Filter { get; set; }

		/// <summary>
		/// Indicates how the Y axis should be scaled.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_YAxisScale")]
		[ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual }, BabelKey = "ViewItemOptionLabel_YAxisScale")]
		[DataMember(Name = "Trend_YAxisScale")]
		[XmlElement("Trend_YAxisScale")]
		public AxisScale Trend_YAxisScale { get; set; }

		/// <summary>
		/// Indicates how the trend should be rendered in the graph.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_GraphStyle")]
		[DataMember(Name = "Trend_GraphStyle")]
		[XmlElement("Trend_GraphStyle")]
		public TrendGraphStyle Trend_GraphStyle { get; set; }

		/// <summary>
		/// Serialized under the name "Trend_SharpEdges". Renaming the DataMember or XmlElement
		/// would break settings that were saved earlier. A new instance starts with this set to
		/// true.
		/// </summary>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_SharpEdges")]
		[DataMember(Name = "Trend_SharpEdges")]
		[XmlElement("Trend_SharpEdges")]
		public bool Trend_SharpEdges { get; set; }

		/// <summary>
		/// Indicates whether trends should be colored green or red based on whether they are deemed positive/negative compared to the starting point.
		/// </summary>
		/// <remarks>
		/// For instance, a pressure reading showing a rise from 21 bar to 25 bar would show the increase as something positive (colored green),
		/// while a voltage reading from 24 V to 20 V would be considered a negative result.
		/// </remarks>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_ColorizeResults")]
		[DataMember(Name = "Trend_ColorizeResults")]
		[XmlElement("Trend_ColorizeResults")]
		public bool Trend_ColorizeResults { get; set; }

		/// <summary>
		/// Offered only where the option is marked IsGarmerioOnly. The serialized name is part of
		/// the stored format, so it must stay as it is.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_ShowGapsBetweenLoads")]
		[DataMember(Name = "Trend_ShowGapsBetweenLoads")]
		[XmlElement("Trend_ShowGapsBetweenLoads")]
		public bool Trend_ShowGapsBetweenLoads { get; set; }

		/// <summary>
		/// Indicates whether measurement points are rendered in the trend graph.
		/// </summary>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_ShowPoints")]
		[DataMember(Name = "Trend_ShowPoints")]
		[XmlElement("Trend_ShowPoints")]
		public bool Trend_ShowPoints { get; set; }

		/// <summary>
		/// Indicates whether measurement points rendered NaN/Infinite in the trend graph should be visually distinguished.
		/// </summary>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_ShowInvalidOrUnsafeMarkers")]
		[DataMember(Name = "Trend_ShowInvalidOrUnsafeMarkers")]
		[XmlElement("Trend_ShowInvalidOrUnsafeMarkers")]
		public bool Trend_ShowInvalidOrUnsafeMarkers { get; set; }

		/// <summary>
		/// Indicates how to accommodate batches of different time ranges on the time axis when displaying older data.
		/// </summary>
		[ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_TimeAxisSyncMode")]
		[DataMember(Name = "Trend_TimeAxisSyncMode")]
		[XmlElement("Trend_TimeAxisSyncMode")]
		public TimeAxisSyncMode Trend_TimeAxisSyncMode { get; set; }

		/// <summary>
		/// A JSON string with all the theme overrides for the trend graph.
		/// </summary>
		[ThemeEntryDefinition(0, "TitleFontSize")]
		[ThemeEntryDefinition(1, "LabelFontSize")]
		[ThemeEntryDefinition(100, "TrendLineColor", "TrendLine")]
		[ThemeEntryDefinition(101, "TrendLineThickness", "TrendLine")]
		[ThemeEntryDefinition(200, "TrendColumnStrokeThickness", "TrendColumn")]
		[ThemeEntryDefinition(201, "TrendColumnPositiveStrokeColor", "TrendColumn")]
		[ThemeEntryDefinition(202, "TrendColumnPositiveFillColor", "TrendColumn")]
		[ThemeEntryDefinition(203, "TrendColumnNegativeStrokeColor", "TrendColumn")]
		[ThemeEntryDefinition(204, "TrendColumnNegativeFillColor", "TrendColumn")]
		[ThemeEntryDefinition(300, "TrendImpulseLineThickness", "TrendImpulse")]
		[ThemeEntryDefinition(301, "TrendImpulsePositiveColor", "TrendImpulse")]
		[ThemeEntryDefinition(302, "TrendImpulseNegativeColor", "TrendImpulse")]
		[ThemeEntryDefinition(400, "TrendBandStrokeThickness", "TrendBand")]
		[ThemeEntryDefinition(401, "TrendBandPositiveStrokeColor", "TrendBand")]
		[ThemeEntryDefinition(402, "TrendBandPositiveFillColor", "TrendBand")]
		[ThemeEntryDefinition(403, "TrendBandNegativeStrokeColor", "TrendBand")]
		[ThemeEntryDefinition(404, "TrendBandNegativeFillColor", "TrendBand")]
		[ThemeEntryDefinition(500, "UnknownPointColor", "Points")]
		[ThemeEntryDefinition(501, "UnknownPointSize", "Points")]
		[ThemeEntryDefinition(502, "InvalidPointColor", "Points")]
		[ThemeEntryDefinition(503, "InvalidPointSize", "Points")]
		[ThemeEntryDefinition(504, "NormalPointColor", "Points")]
		[ThemeEntryDefinition(505, "NormalPointSize", "Points")]
		[ThemeEntryDefinition(506, "WarningPointColor", "Points")]
		[ThemeEntryDefinition(507, "WarningPointSize", "Points")]
		[ThemeEntryDefinition(508, "ErrorPointColor", "Points")]
		[ThemeEntryDefinition(509, "ErrorPointSize", "Points")]
		[ThemeEntryDefinition(520, "UnsafeMarkerLineColor", "Markers")]
		[ThemeEntryDefinition(521, "UnsafeMarkerLineThickness", "Markers")]
		[ThemeEntryDefinition(522, "UnsafeMarkerLineStyle", "Markers")]
		[ThemeEntryDefinition(523, "InvalidMarkerLineColor", "Markers")]
		[ThemeEntryDefinition(524, "InvalidMarkerLineThickness", "Markers")]
		[ThemeEntryDefinition(525, "InvalidMarkerLineStyle", "Markers")]
		[ThemeEntryDefinition(600, "LimitNominalColor", "Limits")]
		[ThemeEntryDefinition(601, "LimitWarningColor", "Limits")]
		[ThemeEntryDefinition(602, "LimitErrorColor", "Limits")]
		[ThemeEntryDefinition(603, "LimitLineThickness", "Limits")]
		[ThemeEntryDefinition(604, "LimitLineStyle", "Limits")]
		[ThemeEntryDefinition(700, "BackgroundColor", "Other")]
		[ThemeEntryDefinition(701, "GridLineColor", "Other")]
		[ThemeEntryDefinition(702, "AxisColor", "Other")]
		[ThemeEntryDefinition(703, "LabelColor", "Other")]
		[ThemeEntryDefinition(704, "TitleColor", "Other")]
		[ThemeEntryDefinition(705, "TitleBackgroundColor", "Other")]
		[ThemeEntryDefinition(706, "RubberBandFillColor", "Other")]
		[ThemeEntryDefinition(707, "RubberBandStrokeColor", "Other")]
		[ThemeEntryDefinition(800, "BorderThickness", "BordersAndMargins")]
		[ThemeEntryDefinition(801, "BorderColor", "BordersAndMargins")]
		[ThemeEntryDefinition(802, "ViewItemMargin", "BordersAndMargins")]
		[ThemeEntryDefinition(803, "YAxisMinWidth", "BordersAndMargins")]
		[ThemeEntryDefinition(804, "GraphsMargin", "BordersAndMargins")]
		[DataMember(Name = "TrendThemeOverrides")]
		[XmlElement("TrendThemeOverrides")]
		public string TrendThemeOverrides { get; set; }

		/// <summary>
		/// This value and the nullable values below carry no ViewItemOption, so they are never
		/// offered as options. They are still written and read under their own names, which keeps
		/// them in the stored format; a null value means nothing is stored for it.
		/// </summary>
		[DataMember(Name = "Value_TitleFontSize")]
		[XmlElement("Value_TitleFontSize")]
		public double? Value_TitleFontSize { get; set; }

		/// <summary>
		/// Set to null by the constructor, so a new instance has no fixed lower bound for the Y
		/// axis.
		/// </summary>
		[DataMember(Name = "Trend_MinY")]
		[XmlElement("Trend_MinY")]
		public double? Trend_MinY { get; set; }

		[DataMember(Name = "Trend_MaxY")]
		[XmlElement("Trend_MaxY")]
		public double? Trend_MaxY { get; set; }

		/// <summary>
		/// A plain count stored next to Trend_Duration2. Both are serialized and both are copied by
		/// Clone, so they live side by side in one stored document.
		/// </summary>
		[DataMember(Name = "Trend_Duration")]
		[XmlElement("Trend_Duration")]
		public int? Trend_Duration { get; set; }

		[DataMember(Name = "Trend_LabelFontSize")]
		[XmlElement("Trend_LabelFontSize")]
		public double? Trend_LabelFontSize { get; set; }

		[DataMember(Name = "Trend_TitleFontSize")]
		[XmlElement("Trend_TitleFontSize")]
		public double? Trend_TitleFontSize { get; set; }

		/// <summary>
		/// Builds a copy of these settings. Option objects are copied through their own Clone; a
		/// null option stays null rather than throwing. Strings, numbers, enums and nullable values
		/// are copied by value. Version is not listed, so the copy keeps the
		/// value set by the constructor. Any property added to the class must also be added here,
		/// or the copy silently falls back to its default.
		/// </summary>
		public override ViewItemSettingBase Clone()
		{
			// The object initializer runs after the constructor. Every property listed here
			// overwrites the constructor default; every property left out keeps that default.
			return new DoubleViewItemSettings
			{
				Value_Title = Value_Title?.Clone(),
				Value_Decimals = Value_Decimals,
				Value_Filter = Value_Filter?.Clone(),
				Value_ShowLimits = Value_ShowLimits,
				Value_ShowInvalidOrUnsafeMarkers = Value_ShowInvalidOrUnsafeMarkers,
				ValueThemeOverrides = ValueThemeOverrides,
				Trend_Title = Trend_Title?.Clone(),
				Trend_Duration2 = Trend_Duration2?.Clone(),
				Trend_XAxisLabelMode = Trend_XAxisLabelMode,
				Trend_XAxisPositionDecimals = Trend_XAxisPositionDecimals,
				Trend_Filter = Trend_Filter?.Clone(),
				Trend_GraphStyle = Trend_GraphStyle?.Clone(),
				Trend_SharpEdges = Trend_SharpEdges,
				Trend_ColorizeResults = Trend_ColorizeResults,
				Trend_ShowGapsBetweenLoads = Trend_ShowGapsBetweenLoads,
				Trend_ShowPoints = Trend_ShowPoints,
				Trend_ShowInvalidOrUnsafeMarkers = Trend_ShowInvalidOrUnsafeMarkers,
				Trend_TimeAxisSyncMode = Trend_TimeAxisSyncMode,
				Trend_Decimals = Trend_Decimals,
				Trend_YAxisScale = Trend_YAxisScale?.Clone(),
				TrendThemeOverrides = TrendThemeOverrides,
				Value_TitleFontSize = Value_TitleFontSize,
				Trend_MaxY = Trend_MaxY,
				Trend_MinY = Trend_MinY,
				Trend_Duration = Trend_Duration,
				Trend_LabelFontSize = Trend_LabelFontSize,
				Trend_TitleFontSize = Trend_TitleFontSize
			};
		}

		/// <summary>
		/// The typed Clone reuses the override above. The cast always succeeds because the override
		/// always returns a DoubleViewItemSettings.
		/// </summary>
		DoubleViewItemSettings ICloneable<DoubleViewItemSettings>.Clone()
		{
			return (DoubleViewItemSettings)Clone();
		}
	}
}
