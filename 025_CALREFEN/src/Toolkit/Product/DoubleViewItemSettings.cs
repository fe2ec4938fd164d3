/*
 * Holds the stored display settings of one item that shows a single double value. The settings are
 * split into a value display part and a trend chart part, and each part has its own title, filter
 * and theme override string. Every setting is exposed to both data-contract and XML serialization
 * under a fixed name, and ViewItemOption attributes describe how it is offered for editing; some
 * properties carry several options that differ only by flag. The constructor fills the
 * reference-typed settings with fresh objects and stamps the version. Clone copies every setting
 * into a new instance and deep-copies the nested objects through their own Clone methods.
 */
using CALREFEN.Themeing;
using CALREFEN.Themeing.Product;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class DoubleViewItemSettings : ViewItemSettingBase, CALREFEN.Common.ICloneable<DoubleViewItemSettings>
    {
        /// <summary>
        /// The constructor writes this into Version, so every new instance, including each copy
        /// made by Clone, carries 5.
        /// </summary>
        public const int CurrentVersion = 5;
        /// <summary>
        /// The constructor assigns this over the zero initializer of Value_Decimals, so a new
        /// instance shows two decimals.
        /// </summary>
        public const int DefaultDecimals = 2;
        /// <summary>
        /// MinDecimals and MaxDecimals feed MinValue and MaxValue of the in-process Decimals
        /// option. The explicit list of eleven values on the other option is written out literally
        /// and does not follow these constants.
        /// </summary>
        public const int MinDecimals = 0;
        public const int MaxDecimals = 10;

        /// <summary>
        /// Defaults to true through its initializer alone, because the constructor body never
        /// assigns it; Clone copies it as is.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_ShowLimits")]
        [DataMember(Name = "Value_ShowLimits")]
        [XmlElement("Value_ShowLimits")]
        public bool Value_ShowLimits { get; set; } = true;

        [ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_ShowInvalidOrUnsafeMarkers")]
        [DataMember(Name = "Value_ShowInvalidOrUnsafeMarkers")]
        [XmlElement("Value_ShowInvalidOrUnsafeMarkers")]
        public bool Value_ShowInvalidOrUnsafeMarkers { get; set; } = true;

        /// <summary>
        /// Property initializers run before this body, so every assignment here wins over them:
        /// Value_Decimals goes from 0 to 2 and Trend_SharpEdges from false to true, and the
        /// reference settings that start as null get new default objects. XmlSerializer calls this
        /// constructor before it reads elements, so a setting missing from the input keeps the
        /// value set here.
        /// </summary>
        public DoubleViewItemSettings() : base()
        {
            Value_Title = new ChartTitle();
            Value_Decimals = DefaultDecimals;
            Value_Filter = new TrendFilter();

            // Both Y bounds stay null, matching their initializers, so an empty bound is the
            // starting state of a new instance.
            Trend_MaxY = null;
            Trend_MinY = null;
            Trend_Title = new ChartTitle();
            Trend_Duration2 = new TrendDuration();
            Trend_Filter = new TrendFilter();
            Trend_ShowPoints = true;
            Trend_ShowInvalidOrUnsafeMarkers = true;
            // Gets a default AxisScale; its in-process option narrows the choice to the Auto and
            // Spec modes.
            Trend_YAxisScale = new AxisScale();
            Trend_GraphStyle = new TrendGraphStyle();
            Trend_SharpEdges = true;

            // Clone does not list Version in its initializer, so a copy takes this value rather
            // than the one held by the source.
            Version = CurrentVersion;
        }
        
        #region Settings visible in Value View
        /// <summary>
        /// The null initializer is always replaced by the constructor, but Clone can still produce
        /// a null title when the source's title is null.
        /// </summary>
        [ViewItemOption(BabelKey = "ViewItemOptionLabel_Title")]
        [DataMember(Name = "Value_Title")]
        [XmlElement("Value_Title")]
        public ChartTitle Value_Title { get; set; } = null;
        
        /// <summary>
        /// The two option entries for the same setting are told apart by their only-flags: the
        /// in-process one gives a range taken from the constants, and the other gives a fixed list
        /// from 0 through 10.
        /// </summary>
        [ViewItemOption(IsInProcessOnly = true, MinValue = MinDecimals, MaxValue = MaxDecimals, BabelKey = "ViewItemOptionLabel_Decimals")]
        [ViewItemOption(IsGarmerioOnly = true, AvailableValues = new object[] {
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
        }, BabelKey = "ViewItemOptionLabel_Decimals")]
        [DataMember(Name = "Value_Decimals")]
        [XmlElement("Value_Decimals")]
        public int Value_Decimals { get; set; } = 0;

        /// <summary>
        /// OnChange is Reload here, as it is on every filter, duration, X-axis label mode and
        /// time-sync setting in this class. Display settings such as titles, the Y-axis scale, the
        /// graph style and the boolean flags leave OnChange unset.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.Reload, BabelKey = "ViewItemOptionLabel_Filter")]
        [DataMember(Name = "Value_Filter")]
        [XmlElement("Value_Filter")]
        public TrendFilter Value_Filter { get; set; } = null;
        
        // hidden
        [DataMember(Name = "Value_TitleFontSize")]
        [XmlElement("Value_TitleFontSize")]
        public double? Value_TitleFontSize { get; set; } = null;
        
        /// <summary>
        /// Theme keys are numbered in blocks by group: 0 and 1 have no group, Style keys sit at 100
        /// to 103, Limits keys at 200 to 211 and BordersAndMargins keys at 300 to 302. The
        /// overrides themselves are kept as one string, which Clone assigns directly.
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
        public string ValueThemeOverrides { get; set; } = null;
        #endregion

        #region Settings visible in Trend View
        /// <summary>
        /// The constructor gives Trend_Title its own ChartTitle, separate from Value_Title, so
        /// editing one view's title leaves the other untouched; Clone also copies each of them
        /// separately.
        /// </summary>
        [ViewItemOption(BabelKey = "ViewItemOptionLabel_Title")]
        [DataMember(Name = "Trend_Title")]
        [XmlElement("Trend_Title")]
        public ChartTitle Trend_Title { get; set; } = null;
        
        /// <summary>
        /// Carries three option entries that all reload on change. The live entry has no value
        /// list, while the history entry and the in-process entry both restrict the mode to Events,
        /// Time and Since. This property is separate from the integer Trend_Duration further down,
        /// and Clone copies both.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.Reload, BabelKey = "ViewItemOptionLabel_Duration")]
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Reload, AvailableValues = new object[] {
            TrendDurationMode.Events,
            TrendDurationMode.Time,
            TrendDurationMode.Since,
        }, BabelKey = "ViewItemOptionLabel_Duration")]
        [ViewItemOption(IsInProcessOnly=true, AvailableValues = new object[] {
            TrendDurationMode.Events,
            TrendDurationMode.Time,
            TrendDurationMode.Since,
        }, OnChange = ViewItemOptionOnChange.Reload, BabelKey = "ViewItemOptionLabel_Duration")]
        [DataMember(Name = "Trend_Duration2")]
        [XmlElement("Trend_Duration2")]
        public TrendDuration Trend_Duration2 { get; set; } = null;

        /// <summary>
        /// Defaults to TimeStamp through its initializer; the constructor leaves it alone.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.Reload, BabelKey = "ViewItemOptionLabel_TrendXAxisLabelMode")]
        [DataMember(Name = "Trend_XAxisLabelMode")]
        [XmlElement("Trend_XAxisLabelMode")]
        public TrendXAxisLabelMode Trend_XAxisLabelMode { get; set; } = TrendXAxisLabelMode.TimeStamp;

        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.Reload, BabelKey = "ViewItemOptionLabel_Filter")]
        [DataMember(Name = "Trend_Filter")]
        [XmlElement("Trend_Filter")]
        public TrendFilter Trend_Filter { get; set; } = null;

        [ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_YAxisScale")]
        [ViewItemOption(IsInProcessOnly=true, AvailableValues = new object[] {
            AxisScaleMode.Auto,
            AxisScaleMode.Spec,
        }, BabelKey = "ViewItemOptionLabel_YAxisScale")]
        [DataMember(Name = "Trend_YAxisScale")]
        [XmlElement("Trend_YAxisScale")]
        public AxisScale Trend_YAxisScale { get; set; } = null;

        /// <summary>
        /// Starts as a new TrendGraphStyle from the constructor, and Clone gives each copy its own
        /// instance.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_GraphStyle")]
        [DataMember(Name = "Trend_GraphStyle")]
        [XmlElement("Trend_GraphStyle")]
        public TrendGraphStyle Trend_GraphStyle { get; set; } = null;
        
        [ViewItemOption(BabelKey = "ViewItemOptionLabel_SharpEdges")]
        [DataMember(Name = "Trend_SharpEdges")]
        [XmlElement("Trend_SharpEdges")]
        public bool Trend_SharpEdges { get; set; } = false;

        /// <summary>
        /// Not touched by the constructor, so a new instance starts with false.
        /// </summary>
        [ViewItemOption(BabelKey = "ViewItemOptionLabel_ColorizeResults")]
        [DataMember(Name = "Trend_ColorizeResults")]
        [XmlElement("Trend_ColorizeResults")]
        public bool Trend_ColorizeResults { get; set; } = false;
       
        [ViewItemOption(IsGarmerioOnly = true, BabelKey = "ViewItemOptionLabel_ShowGapsBetweenLoads")]
        [DataMember(Name = "Trend_ShowGapsBetweenLoads")]
        [XmlElement("Trend_ShowGapsBetweenLoads")]
        public bool Trend_ShowGapsBetweenLoads { get; set; } = false;
        
        [ViewItemOption(BabelKey = "ViewItemOptionLabel_ShowPoints")]
        [DataMember(Name = "Trend_ShowPoints")]
        [XmlElement("Trend_ShowPoints")]
        public bool Trend_ShowPoints { get; set; } = true;

        [ViewItemOption(BabelKey = "ViewItemOptionLabel_ShowInvalidOrUnsafeMarkers")]
        [DataMember(Name = "Trend_ShowInvalidOrUnsafeMarkers")]
        [XmlElement("Trend_ShowInvalidOrUnsafeMarkers")]
        public bool Trend_ShowInvalidOrUnsafeMarkers { get; set; } = true;

        /// <summary>
        /// Offered only with the history flag and defaults to FollowSequence through its
        /// initializer.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Reload, BabelKey = "ViewItemOptionLabel_TimeAxisSyncMode")]
        [DataMember(Name = "Trend_TimeAxisSyncMode")]
        [XmlElement("Trend_TimeAxisSyncMode")]
        public TimeAxisSyncMode Trend_TimeAxisSyncMode { get; set; } = TimeAxisSyncMode.FollowSequence;

        // hidden
        [DataMember(Name = "Trend_MinY")]
        [XmlElement("Trend_MinY")]
        public double? Trend_MinY { get; set; } = null;

        [DataMember(Name = "Trend_MaxY")]
        [XmlElement("Trend_MaxY")]
        public double? Trend_MaxY { get; set; } = null;

        /// <summary>
        /// A nullable integer that is serialized and cloned alongside Trend_Duration2 but has no
        /// editing option of its own.
        /// </summary>
        [DataMember(Name = "Trend_Duration")]
        [XmlElement("Trend_Duration")]
        public int? Trend_Duration { get; set; } = null;

        [DataMember(Name = "Trend_LabelFontSize")]
        [XmlElement("Trend_LabelFontSize")]
        public double? Trend_LabelFontSize { get; set; } = null;
        
        [DataMember(Name = "Trend_TitleFontSize")]
        [XmlElement("Trend_TitleFontSize")]
        public double? Trend_TitleFontSize { get; set; } = null;
        
        /// <summary>
        /// Trend theme keys use one hundred-block per group: TrendLine 100s, TrendColumn 200s,
        /// TrendImpulse 300s, TrendBand 400s, Points 500 to 509, Markers 520 to 525, Limits 600s,
        /// Other 700s and BordersAndMargins 800s. This numbering is independent of the value theme
        /// above, where BordersAndMargins sits at 300.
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
        [DataMember(Name = "TrendThemeOverrides")]
        [XmlElement("TrendThemeOverrides")]
        public string TrendThemeOverrides { get; set; } = null;
        #endregion

        /// <summary>
        /// Builds the copy with the parameterless constructor and then an object initializer, so
        /// each assignment here overwrites a constructor default, and a null nested setting in the
        /// source stays null in the copy. Nested settings go through their own Clone, so copy and
        /// source share no ChartTitle, TrendFilter, TrendDuration, TrendGraphStyle or AxisScale
        /// object. Strings, enums, booleans and nullable numbers are assigned directly.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new DoubleViewItemSettings()
            {
                Value_Title = this.Value_Title?.Clone(),
                Value_Decimals = this.Value_Decimals,
                Value_Filter = this.Value_Filter?.Clone(),
                Value_ShowLimits = this.Value_ShowLimits,
                Value_ShowInvalidOrUnsafeMarkers = this.Value_ShowInvalidOrUnsafeMarkers,

                ValueThemeOverrides = this.ValueThemeOverrides,

                Trend_Title = this.Trend_Title?.Clone(),
                Trend_Duration2 = this.Trend_Duration2?.Clone(),
                Trend_XAxisLabelMode = this.Trend_XAxisLabelMode,
                Trend_Filter = this.Trend_Filter?.Clone(),
                Trend_GraphStyle = this.Trend_GraphStyle?.Clone(),
                Trend_SharpEdges = this.Trend_SharpEdges,
                Trend_ColorizeResults = this.Trend_ColorizeResults,
                Trend_ShowGapsBetweenLoads = this.Trend_ShowGapsBetweenLoads,
                Trend_ShowPoints = this.Trend_ShowPoints,
                Trend_ShowInvalidOrUnsafeMarkers = this.Trend_ShowInvalidOrUnsafeMarkers,
                Trend_TimeAxisSyncMode = this.Trend_TimeAxisSyncMode,
                Trend_YAxisScale = this.Trend_YAxisScale?.Clone(),
                
                TrendThemeOverrides = this.TrendThemeOverrides,

                // hidden
                Value_TitleFontSize = this.Value_TitleFontSize,
                Trend_MaxY = this.Trend_MaxY,
                Trend_MinY = this.Trend_MinY,
                Trend_Duration = this.Trend_Duration,
                Trend_LabelFontSize = this.Trend_LabelFontSize,
                Trend_TitleFontSize = this.Trend_TitleFontSize,
            };
        }

        /// <summary>
        /// Gives callers of the typed interface a DoubleViewItemSettings; the cast holds because
        /// the override always constructs one.
        /// </summary>
        DoubleViewItemSettings CALREFEN.Common.ICloneable<DoubleViewItemSettings>.Clone() => (DoubleViewItemSettings)Clone();
    }
}
