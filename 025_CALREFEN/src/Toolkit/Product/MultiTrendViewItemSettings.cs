/*
 * Stores the options of a trend view item: the chart title, legend, duration, axis label mode and
 * filter, plus switches for gaps, points and markers. It also holds the time axis sync, the Y axis
 * scale, stacking, grouping by result name and a theme override string. Several options carry more
 * than one ViewItemOption attribute, each flagged for a context. Duration lists Absolute, Relative
 * and SinceLastCalibration only in its IsHistoryOnly and IsInProcessOnly entries, and YAxisScale
 * lists Automatic and Fixed only in its IsInProcessOnly entry. The constructor seeds the four
 * nested objects, and Clone copies every property declared here into a new instance.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Data;
using CALREFEN.Toolkit.Download;
using CALREFEN.Themeing;
using CALREFEN.Trend;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>Represents the settings of view item for trending.</summary>
    [DataContract]
    public class MultiTrendViewItemSettings : ViewItemSettingBase, ICloneable<MultiTrendViewItemSettings>
    {
        /// <summary>Creates a new instance of the <see cref="MultiTrendViewItemSettings"/> class.</summary>
        public MultiTrendViewItemSettings()
        {
            // Title, Duration, Filter and YAxisScale are the only reference-typed options besides
            // the theme string, and they start as new objects so that fresh settings have no null
            // nested members. The six bool switches start false, the two enum modes start at their
            // zero value, and ThemeOverrides starts null.
            this.Title = new ChartTitle();
            this.Duration = new TrendDuration();
            this.Filter = new TrendFilter();
            // The Y scale gets its own instance rather than one shared with other settings
            // objects, so changing its mode or range affects only this view item.
            this.YAxisScale = new AxisScale();
        }

        /// <summary>The title of the chart.</summary>
        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; }

        /// <summary>Set to <c>true</c> to show the legend.</summary>
        [ViewItemOption]
        [DataMember(Name = "ShowLegend")]
        [XmlElement("ShowLegend")]
        public bool ShowLegend { get; set; }

        /// <summary>The duration.</summary>
        [ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren, AvailableValues = new object[]{ TrendDurationMode.Absolute, TrendDurationMode.Relative, TrendDurationMode.SinceLastCalibration })]
        [ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[]{ TrendDurationMode.Absolute, TrendDurationMode.Relative, TrendDurationMode.SinceLastCalibration }, OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "Duration")]
        [XmlElement("Duration")]
		public TrendDuration Duration { get; set; }

        /// <summary>The domain axis label mode.</summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren, BabelKey = "ViewItemOptionLabel_TrendXAxisLabelMode")]
        [DataMember(Name = "XAxisLabelMode")]
        [XmlElement("XAxisLabelMode")]
        public TrendXAxisLabelMode XAxisLabelMode { get; set; }

        /// <summary>The filter.</summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; }

        /// <summary>Set to <c>true</c> to show gaps between loads.</summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "ShowGapsBetweenLoads")]
        [XmlElement("ShowGapsBetweenLoads")]
		public bool ShowGapsBetweenLoads { get; set; }

        /// <summary>Set to <c>true</c> to show points.</summary>
        [ViewItemOption]
        [DataMember(Name = "ShowPoints")]
        [XmlElement("ShowPoints")]
        public bool ShowPoints { get; set; }

        /// <summary>Set to <c>true</c> to show invalid or unsafe markers.</summary>
        [ViewItemOption]
        [DataMember(Name = "ShowInvalidOrUnsafeMarkers")]
        [XmlElement("ShowInvalidOrUnsafeMarkers")]
        public bool ShowInvalidOrUnsafeMarkers { get; set; }

        /// <summary>Gets or sets the time axis synchronization mode.</summary>
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "TimeAxisSyncMode")]
        [XmlElement("TimeAxisSyncMode")]
        public TimeAxisSyncMode TimeAxisSyncMode { get; set; }

        /// <summary>The scale of the Y axis.</summary>
        [ViewItemOption(IsGarmerioOnly = true), ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[] { AxisScaleMode.Automatic, AxisScaleMode.Fixed })]
        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        public AxisScale YAxisScale { get; set; }

        /// <summary>Set to <c>true</c> to stack the trends.</summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "StackTrends")]
        [XmlElement("StackTrends")]
        public bool StackTrends { get; set; }

        /// <summary>Set to <c>true</c> to group trends by their result name into a tabbed view.</summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.RecreateChildren)]
        [DataMember(Name = "GroupByResultName")]
        [XmlElement("GroupByResultName")]
        public bool GroupByResultName { get; set; }

        /// <summary>The theme overrides.</summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "LabelFontSize")]

        [ThemeEntryDefinition(100, "Result00Color", groupName: @"Results")]
        [ThemeEntryDefinition(101, "Result00LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(102, "Result01Color", groupName: @"Results")]
        [ThemeEntryDefinition(103, "Result01LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(104, "Result02Color", groupName: @"Results")]
        [ThemeEntryDefinition(105, "Result02LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(106, "Result03Color", groupName: @"Results")]
        [ThemeEntryDefinition(107, "Result03LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(108, "Result04Color", groupName: @"Results")]
        [ThemeEntryDefinition(109, "Result04LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(110, "Result05Color", groupName: @"Results")]
        [ThemeEntryDefinition(111, "Result05LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(112, "Result06Color", groupName: @"Results")]
        [ThemeEntryDefinition(113, "Result06LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(114, "Result07Color", groupName: @"Results")]
        [ThemeEntryDefinition(115, "Result07LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(116, "Result08Color", groupName: @"Results")]
        [ThemeEntryDefinition(117, "Result08LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(118, "Result09Color", groupName: @"Results")]
        [ThemeEntryDefinition(119, "Result09LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(120, "Result10Color", groupName: @"Results")]
        [ThemeEntryDefinition(121, "Result10LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(122, "Result11Color", groupName: @"Results")]
        [ThemeEntryDefinition(123, "Result11LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(124, "Result12Color", groupName: @"Results")]
        [ThemeEntryDefinition(125, "Result12LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(126, "Result13Color", groupName: @"Results")]
        [ThemeEntryDefinition(127, "Result13LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(128, "Result14Color", groupName: @"Results")]
        [ThemeEntryDefinition(129, "Result14LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(130, "Result15Color", groupName: @"Results")]
        [ThemeEntryDefinition(131, "Result15LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(132, "Result16Color", groupName: @"Results")]
        [ThemeEntryDefinition(133, "Result16LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(134, "Result17Color", groupName: @"Results")]
        [ThemeEntryDefinition(135, "Result17LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(136, "Result18Color", groupName: @"Results")]
        [ThemeEntryDefinition(137, "Result18LineThickness", groupName: @"Results")]
        [ThemeEntryDefinition(138, "Result19Color", groupName: @"Results")]
        [ThemeEntryDefinition(139, "Result19LineThickness", groupName: @"Results")]

        [ThemeEntryDefinition(200, "UnknownPointColor", "Points")]
        [ThemeEntryDefinition(201, "UnknownPointSize", "Points")]
        [ThemeEntryDefinition(202, "InvalidPointColor", "Points")]
        [ThemeEntryDefinition(203, "InvalidPointSize", "Points")]
        [ThemeEntryDefinition(204, "NormalPointColor", "Points")]
        [ThemeEntryDefinition(205, "NormalPointSize", "Points")]
        [ThemeEntryDefinition(206, "WarningPointColor", "Points")]
        [ThemeEntryDefinition(207, "WarningPointSize", "Points")]
        [ThemeEntryDefinition(208, "ErrorPointColor", "Points")]
        [ThemeEntryDefinition(209, "ErrorPointSize", "Points")]

        [ThemeEntryDefinition(220, "UnsafeMarkerLineColor" , "Markers")]
        [ThemeEntryDefinition(221, "UnsafeMarkerLineThickness" , "Markers")]
        [ThemeEntryDefinition(222, "UnsafeMarkerLineStyle" , "Markers")]
        [ThemeEntryDefinition(223, "InvalidMarkerLineColor" , "Markers")]
        [ThemeEntryDefinition(224, "InvalidMarkerLineThickness" , "Markers")]
        [ThemeEntryDefinition(225, "InvalidMarkerLineStyle" , "Markers")]

        [ThemeEntryDefinition(300, "LimitNominalColor" , "Limits")]
        [ThemeEntryDefinition(301, "LimitWarningColor", "Limits")]
        [ThemeEntryDefinition(302, "LimitErrorColor", "Limits")]
        [ThemeEntryDefinition(303, "LimitLineThickness", "Limits")]
        [ThemeEntryDefinition(304, "LimitLineStyle" , "Limits")]

        [ThemeEntryDefinition(400, "LegendColor", "Legend")]
        [ThemeEntryDefinition(401, "LegendBackgroundColor", "Legend")]
        [ThemeEntryDefinition(402, "LegendMarkerSize", "Legend", ThemeEntryEditorType.Double, MinValue = 0.0, MaxValue = 100.0)]

        [ThemeEntryDefinition(500, "BackgroundColor", "Other")]
        [ThemeEntryDefinition(501, "GridLineColor", "Other")]
        [ThemeEntryDefinition(502, "AxisColor", "Other")]
        [ThemeEntryDefinition(503, "LabelColor", "Other")]
        [ThemeEntryDefinition(504, "TitleColor", "Other")]
        [ThemeEntryDefinition(505, "TitleBackgroundColor", "Other")]
        [ThemeEntryDefinition(506, "RubberBandFillColor", "Other")]
        [ThemeEntryDefinition(507, "RubberBandStrokeColor", "Other")]

        [ThemeEntryDefinition(600, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(601, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(602, "ViewItemMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        #region ICloneable<MultiTrendViewItemSettings> Members

        /// <summary>Creates a deep copy of this <see cref="MultiTrendViewItemSettings"/>.</summary>
        /// <returns>Returns a deep copy of this <see cref="MultiTrendViewItemSettings"/>.</returns>
        public override ViewItemSettingBase Clone()
        {
            // All thirteen properties declared in this class are copied. Title, Duration, Filter
            // and YAxisScale are cloned through the null-conditional operator, so a null member
            // stays null instead of taking the constructor default. Bools and enums copy by value,
            // and ThemeOverrides shares the same immutable string. The theme entries behind that
            // string use id blocks per group; each of the 20 result slots pairs colour id 100 + 2n
            // with line thickness id 101 + 2n, so Result07 uses 114 and 115. A new property must
            // be added here too.
            return new MultiTrendViewItemSettings
            {
                Title = this.Title?.Clone(),
                ShowLegend = this.ShowLegend,
                Duration = this.Duration?.Clone(),
                XAxisLabelMode = this.XAxisLabelMode,
                Filter = this.Filter?.Clone(),
                ShowGapsBetweenLoads = this.ShowGapsBetweenLoads,
                ShowPoints = this.ShowPoints,
                ShowInvalidOrUnsafeMarkers = this.ShowInvalidOrUnsafeMarkers,
                TimeAxisSyncMode = this.TimeAxisSyncMode,
                YAxisScale = this.YAxisScale?.Clone(),
                StackTrends = this.StackTrends,
                GroupByResultName = this.GroupByResultName,
                ThemeOverrides = this.ThemeOverrides
            };
        }

        MultiTrendViewItemSettings ICloneable<MultiTrendViewItemSettings>.Clone()
        {
            // The cast cannot fail because the override always constructs a
            // MultiTrendViewItemSettings, so ICloneable<MultiTrendViewItemSettings> callers
            // receive the typed copy directly.
            return (MultiTrendViewItemSettings)this.Clone();
        }
        #endregion
    }
}
