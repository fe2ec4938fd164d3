/*
 * Holds the settings of a clustered trend chart view item and makes deep copies of them. The
 * constructor gives the chart options their starting values, while the long run of Color4D,
 * double? and StrokeStyle? style members stays null, which stands for a value that is not set.
 * Every property carries both DataMember and XmlElement with the same name, so the object reads
 * and writes through DataContractSerializer and XmlSerializer under identical element names. A
 * subset also carries ViewItemOption metadata, such as value ranges, allowed values and a Reload
 * change mode. ThemeOverrides is a single string whose attributes list the theme entries it can
 * hold. Clone assigns every property declared in this class, and the typed ICloneable Clone goes
 * through it.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System;
using CALREFEN.Common;
using CALREFEN.Themeing;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// DataContractSerializer writes only DataMember members and creates instances without running
    /// any constructor, whereas XmlSerializer calls the public parameterless constructor first. The
    /// defaults below therefore survive only XmlSerializer reads of data that omit a member. For
    /// example, data without ClusterCount gives 50 through XmlSerializer but 0 through
    /// DataContractSerializer.
    /// </summary>
    [DataContract]
    public class ClusteredTrendViewItemSettings : ViewItemSettingBase, ICloneable<ClusteredTrendViewItemSettings>
    {
        /// <summary>
        /// These bounds are fed to the ClusterCount option attribute as MinValue and MaxValue. The
        /// property setter does not clamp, so a value such as 500, set in code or read from stored
        /// data, is kept unchanged.
        /// </summary>
        public const int MinClusterCount = 10;
        public const int MaxClusterCount = 200;
        /// <summary>
        /// Used as the constructor's starting ClusterCount, which lies inside the 10 to 200 range.
        /// </summary>
        public const int DefaultClusterCount = 50;
        /// <summary>
        /// The 'new' modifier hides any inherited CurrentVersion. Inside this class, including the
        /// constructor, the name means 2, while code that writes ViewItemSettingBase.CurrentVersion
        /// gets the base class's value.
        /// </summary>
        public new const int CurrentVersion = 2;

        /// <summary>
        /// Title, Clustering, YAxisScale, MainDataPointGraphStyle and SigmaDisplay get new
        /// instances, so a fresh object has none of them null. The four statistic-line flags and
        /// ShowOhlcCandleSticks stay false, TimeAxisSyncMode keeps its enum default, and
        /// ThemeOverrides, every color and every size stay null.
        /// </summary>
        public ClusteredTrendViewItemSettings()
        {
            Title               = new ChartTitle();
            Clustering          = new TrendClustering();
            ClusterCount        = DefaultClusterCount;
            YAxisScale          = new AxisScale();

            // If stored data has no MainDataPointKind, an XmlSerializer read keeps Band, while a
            // DataContractSerializer read leaves the enum's zero value, because that path skips
            // this constructor.
            MainDataPointKind   = ClusteredTrendDataPointKind.Band;
            // This is true only for objects built through this constructor. A
            // DataContractSerializer read of data without this member leaves it false.
            ShowMainDataPoints  = true;
            MainDataPointGraphStyle = new TrendGraphStyle();
            SigmaDisplay        = new TrendSigmaDisplay();

            // Clone's object initializer does not assign Version, so a clone keeps the 2 stamped
            // here whatever Version the source object holds.
            Version             = CurrentVersion;
        }

        // --------------------------------------------------------------------

        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title         { get; set; }

        /// <summary>
        /// Only the Disabled and TimeBased modes are listed as AvailableValues. The option is also
        /// flagged IsLiveOnly and set to Reload on change, like ClusterCount below.
        /// </summary>
        [ViewItemOption(IsLiveOnly = true, OnChange = ViewItemOptionOnChange.Reload, AvailableValues = new object[]{ TrendClusteringMode.Disabled, TrendClusteringMode.TimeBased })]
        [DataMember(Name = "Clustering")]
        [XmlElement("Clustering")]
        public TrendClustering Clustering { get; set; }

        /// <summary>
        /// MinValue and MaxValue take the 10 and 200 constants, so editing those constants changes
        /// the declared range without touching this attribute. As the setter does not check the
        /// range, enforcing it is left to whatever reads the attribute.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Reload, MinValue = MinClusterCount, MaxValue = MaxClusterCount)]
        [DataMember(Name = "ClusterCount")]
        [XmlElement("ClusterCount")]
        public int ClusterCount         { get; set; }

        /// <summary>
        /// This option and the four line flags after it declare ViewItemOption without arguments,
        /// so they have no OnChange mode, no range and no BabelKey.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        public AxisScale YAxisScale     { get; set; }

        /// <summary>
        /// Each statistic line's look lives in separate Minimum, Maximum, Average and Median
        /// members further down. A flag and its style members are independent, so a style can be
        /// set while the flag is false.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowMinimumLine")]
        [XmlElement("ShowMinimumLine")]
        public bool ShowMinimumLine     { get; set; }

        [ViewItemOption]
        [DataMember(Name = "ShowMaximumLine")]
        [XmlElement("ShowMaximumLine")]
        public bool ShowMaximumLine     { get; set; }

        [ViewItemOption]
        [DataMember(Name = "ShowAverageLine")]
        [XmlElement("ShowAverageLine")]
        public bool ShowAverageLine     { get; set; }

        [ViewItemOption]
        [DataMember(Name = "ShowMedianLine")]
        [XmlElement("ShowMedianLine")]
        public bool ShowMedianLine      { get; set; }

        /// <summary>
        /// Marked Reload on change; the constructor starts it at Band.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Reload)]
        [DataMember(Name = "MainDataPointKind")]
        [XmlElement("MainDataPointKind")]
        public ClusteredTrendDataPointKind MainDataPointKind { get; set; }

        /// <summary>
        /// This option and the next are the only ones here that name an explicit BabelKey; the
        /// others leave it unset.
        /// </summary>
        [ViewItemOption(BabelKey = "ViewItemOptionLabel_ShowPoints")]
        [DataMember(Name = "ShowMainDataPoints")]
        [XmlElement("ShowMainDataPoints")]
        public bool ShowMainDataPoints  { get; set; }

        [ViewItemOption(BabelKey = "ViewItemOptionLabel_GraphStyle")]
        [DataMember(Name = "MainDataPointGraphStyle")]
        [XmlElement("MainDataPointGraphStyle")]
        public TrendGraphStyle MainDataPointGraphStyle { get; set; }

        /// <summary>
        /// Created by the constructor like the other option objects; Clone copies it through its
        /// own Clone, and a null value stays null.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "SigmaDisplay")]
        [XmlElement("SigmaDisplay")]
        public TrendSigmaDisplay SigmaDisplay { get; set; }

        /// <summary>
        /// Unlike the members above, this has no ViewItemOption attribute, so it is serialized and
        /// cloned but carries no option metadata. It starts false.
        /// </summary>
        [DataMember(Name = "ShowOhlcCandleSticks")]
        [XmlElement("ShowOhlcCandleSticks")]
        public bool ShowOhlcCandleSticks    { get; set; }

        /// <summary>
        /// The 'new' keyword hides the base property, so code holding a ViewItemSettingBase
        /// reference reads and writes the base member, not this one. This option is limited to
        /// history use and to the IsGarmerioOnly case, and it reloads the item on change.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.Reload)]
        [DataMember(Name = "TimeAxisSyncMode")]
        [XmlElement("TimeAxisSyncMode")]
        public new TimeAxisSyncMode TimeAxisSyncMode { get; set; }

        // --------------------------------------------------------------------

        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TitleFontSize,                       "TitleFontSize")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LabelFontSize,                       "LabelFontSize")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendLineColor,                      "TrendLineColor",                      "TrendLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendLineThickness,                  "TrendLineThickness",                  "TrendLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendColumnStrokeThickness,          "TrendColumnStrokeThickness",          "TrendColumn")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendColumnPositiveStrokeColor,      "TrendColumnPositiveStrokeColor",      "TrendColumn")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendColumnPositiveFillColor,        "TrendColumnPositiveFillColor",        "TrendColumn")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendColumnNegativeStrokeColor,      "TrendColumnNegativeStrokeColor",      "TrendColumn")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendColumnNegativeFillColor,        "TrendColumnNegativeFillColor",        "TrendColumn")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendImpulseLineThickness,           "TrendImpulseLineThickness",           "TrendImpulse")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendImpulsePositiveColor,           "TrendImpulsePositiveColor",           "TrendImpulse")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendImpulseNegativeColor,           "TrendImpulseNegativeColor",           "TrendImpulse")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendBandStrokeThickness,            "TrendBandStrokeThickness",            "TrendBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendBandStrokeColor,                "TrendBandStrokeColor",                "TrendBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendBandPositiveFillColor,          "TrendBandPositiveFillColor",          "TrendBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TrendBandNegativeFillColor,          "TrendBandNegativeFillColor",          "TrendBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MinimumLineColor,                    "MinimumLineColor",                    "MinimumLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MinimumLineThickness,                "MinimumLineThickness",                "MinimumLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MinimumLineStyle,                    "MinimumLineStyle",                    "MinimumLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MaximumLineColor,                    "MaximumLineColor",                    "MaximumLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MaximumLineThickness,                "MaximumLineThickness",                "MaximumLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MaximumLineStyle,                    "MaximumLineStyle",                    "MaximumLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.AverageLineColor,                    "AverageLineColor",                    "AverageLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.AverageLineThickness,                "AverageLineThickness",                "AverageLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.AverageLineStyle,                    "AverageLineStyle",                    "AverageLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MedianLineColor,                     "MedianLineColor",                     "MedianLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MedianLineThickness,                 "MedianLineThickness",                 "MedianLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.MedianLineStyle,                     "MedianLineStyle",                     "MedianLine")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.SigmaBandStrokeColor,                "SigmaBandStrokeColor",                 "SigmaBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.SigmaBandStrokeThickness,            "SigmaBandStrokeThickness",            "SigmaBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.SigmaBandFillColor,                  "SigmaBandFillColor",                  "SigmaBand")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.UnknownPointColor,                   "UnknownPointColor",                   "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.UnknownPointSize,                    "UnknownPointSize",                    "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.InvalidPointColor,                   "InvalidPointColor",                   "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.InvalidPointSize,                    "InvalidPointSize",                    "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.NormalPointColor,                    "NormalPointColor",                    "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.NormalPointSize,                     "NormalPointSize",                     "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.WarningPointColor,                   "WarningPointColor",                   "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.WarningPointSize,                    "WarningPointSize",                    "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.ErrorPointColor,                     "ErrorPointColor",                     "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.ErrorPointSize,                      "ErrorPointSize",                      "Points")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LimitNominalColor,                   "LimitNominalColor",                   "Limits")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LimitWarningColor,                   "LimitWarningColor",                   "Limits")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LimitErrorColor,                     "LimitErrorColor",                     "Limits")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LimitLineThickness,                  "LimitLineThickness",                  "Limits")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LimitLineStyle,                      "LimitLineStyle",                      "Limits")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.BackgroundColor,                     "BackgroundColor",                     "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.GridLineColor,                       "GridLineColor",                       "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.AxisColor,                           "AxisColor",                           "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.LabelColor,                          "LabelColor",                          "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TitleColor,                          "TitleColor",                          "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.TitleBackgroundColor,                "TitleBackgroundColor",                "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.RubberBandFillColor,                 "RubberBandFillColor",                 "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.RubberBandStrokeColor,               "RubberBandStrokeColor",               "Other")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.BorderThickness,                     "BorderThickness",                     "BordersAndMargins")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.BorderColor,                         "BorderColor",                         "BordersAndMargins")]
        [ThemeEntryDefinition(CommonThemeEntryIdentifier.ViewItemMargin,                      "ViewItemMargin",                      "BordersAndMargins")]
        public string ThemeOverrides  { get; set; }


        /// <summary>
        /// From here down, each member is an optional per-item style value, and null means not set,
        /// which is also the state after construction. Clone keeps that state, since ?.Clone() on a
        /// null Color4D yields null and nullable structs are copied by assignment.
        /// </summary>
        [DataMember(Name = "BackgroundColor")]
        [XmlElement("BackgroundColor")]
        public Color4D BackgroundColor                  { get; set; }

        [DataMember(Name = "BorderColor")]
        [XmlElement("BorderColor")]
        public Color4D BorderColor                      { get; set; }

        [DataMember(Name = "AxisColor")]
        [XmlElement("AxisColor")]
        public Color4D AxisColor                        { get; set; }

        [DataMember(Name = "LabelColor")]
        [XmlElement("LabelColor")]
        public Color4D LabelColor                       { get; set; }

        /// <summary>
        /// Being a double?, a stored 0 is a set value and stays distinct from null.
        /// </summary>
        [DataMember(Name = "LabelFontSize")]
        [XmlElement("LabelFontSize")]
        public double? LabelFontSize                    { get; set; }

        /// <summary>
        /// Stored data uses the Name string, not the property name. Renaming only the property
        /// keeps existing data readable. Changing the Name, here GridLinesColor while the theme
        /// entry above says GridLineColor, makes values stored under the old name be ignored on
        /// read.
        /// </summary>
        [DataMember(Name = "GridLinesColor")]
        [XmlElement("GridLinesColor")]
        public Color4D GridLinesColor                   { get; set; }

        [DataMember(Name = "TitleColor")]
        [XmlElement("TitleColor")]
        public Color4D TitleColor                       { get; set; }

        [DataMember(Name = "TitleBackgroundColor")]
        [XmlElement("TitleBackgroundColor")]
        public Color4D TitleBackgroundColor             { get; set; }

        [DataMember(Name = "TitleFontSize")]
        [XmlElement("TitleFontSize")]
        public double? TitleFontSize                    { get; set; }

        /// <summary>
        /// The limit styling is three colors plus one thickness and one stroke style shared by
        /// them.
        /// </summary>
        [DataMember(Name = "LimitErrorColor")]
        [XmlElement("LimitErrorColor")]
        public Color4D LimitErrorColor                  { get; set; }

        [DataMember(Name = "LimitWarningColor")]
        [XmlElement("LimitWarningColor")]
        public Color4D LimitWarningColor                { get; set; }

        [DataMember(Name = "LimitNominalColor")]
        [XmlElement("LimitNominalColor")]
        public Color4D LimitNominalColor                { get; set; }

        [DataMember(Name = "LimitStrokeThickness")]
        [XmlElement("LimitStrokeThickness")]
        public double? LimitStrokeThickness             { get; set; }

        /// <summary>
        /// StrokeStyle? is a nullable value type, so Clone copies it by plain assignment.
        /// </summary>
        [DataMember(Name = "LimitStrokeStyle")]
        [XmlElement("LimitStrokeStyle")]
        public StrokeStyle? LimitStrokeStyle            { get; set; }

        /// <summary>
        /// Each point state (error, warning, nominal, unknown, invalid) has a Color4D and a double?
        /// size. Clone clones the color and assigns the size, so the pairs stay independent.
        /// </summary>
        [DataMember(Name = "ErrorPointColor")]
        [XmlElement("ErrorPointColor")]
        public Color4D ErrorPointColor                  { get; set; }

        [DataMember(Name = "ErrorPointSize")]
        [XmlElement("ErrorPointSize")]
        public double? ErrorPointSize                   { get; set; }

        [DataMember(Name = "WarningPointColor")]
        [XmlElement("WarningPointColor")]
        public Color4D WarningPointColor                { get; set; }

        [DataMember(Name = "WarningPointSize")]
        [XmlElement("WarningPointSize")]
        public double? WarningPointSize                 { get; set; }

        [DataMember(Name = "NominalPointColor")]
        [XmlElement("NominalPointColor")]
        public Color4D NominalPointColor                { get; set; }

        [DataMember(Name = "NominalPointSize")]
        [XmlElement("NominalPointSize")]
        public double? NominalPointSize                 { get; set; }

        [DataMember(Name = "UnknownPointColor")]
        [XmlElement("UnknownPointColor")]
        public Color4D UnknownPointColor                { get; set; }

        [DataMember(Name = "UnknownPointSize")]
        [XmlElement("UnknownPointSize")]
        public double? UnknownPointSize                 { get; set; }

        [DataMember(Name = "InvalidPointColor")]
        [XmlElement("InvalidPointColor")]
        public Color4D InvalidPointColor                { get; set; }

        [DataMember(Name = "InvalidPointSize")]
        [XmlElement("InvalidPointSize")]
        public double? InvalidPointSize                 { get; set; }

        /// <summary>
        /// Two line colors share one TrendStrokeThickness, and the two area colors follow; all five
        /// start null.
        /// </summary>
        [DataMember(Name = "TrendColor")]
        [XmlElement("TrendColor")]
        public Color4D TrendColor                       { get; set; }

        [DataMember(Name = "TrendNegativeColor")]
        [XmlElement("TrendNegativeColor")]
        public Color4D TrendNegativeColor               { get; set; }

        [DataMember(Name = "TrendStrokeThickness")]
        [XmlElement("TrendStrokeThickness")]
        public double? TrendStrokeThickness             { get; set; }

        [DataMember(Name = "TrendPositiveAreaColor")]
        [XmlElement("TrendPositiveAreaColor")]
        public Color4D TrendPositiveAreaColor           { get; set; }

        [DataMember(Name = "TrendNegativeAreaColor")]
        [XmlElement("TrendNegativeAreaColor")]
        public Color4D TrendNegativeAreaColor       { get; set; }

        /// <summary>
        /// Each statistic line has a color, a double? thickness and a StrokeStyle? style, matching
        /// the Show*Line flags near the top.
        /// </summary>
        [DataMember(Name = "MinimumLineColor")]
        [XmlElement("MinimumLineColor")]
        public Color4D MinimumLineColor                 { get; set; }

        [DataMember(Name = "MinimumLineStrokeThickness")]
        [XmlElement("MinimumLineStrokeThickness")]
        public double? MinimumLineStrokeThickness       { get; set; }

        [DataMember(Name = "MinimumLineStrokeStyle")]
        [XmlElement("MinimumLineStrokeStyle")]
        public StrokeStyle? MinimumLineStrokeStyle      { get; set; }

        [DataMember(Name = "MaximumLineColor")]
        [XmlElement("MaximumLineColor")]
        public Color4D MaximumLineColor                 { get; set; }

        [DataMember(Name = "MaximumLineStrokeThickness")]
        [XmlElement("MaximumLineStrokeThickness")]
        public double? MaximumLineStrokeThickness       { get; set; }

        [DataMember(Name = "MaximumLineStrokeStyle")]
        [XmlElement("MaximumLineStrokeStyle")]
        public StrokeStyle? MaximumLineStrokeStyle      { get; set; }

        [DataMember(Name = "AverageLineColor")]
        [XmlElement("AverageLineColor")]
        public Color4D AverageLineColor                 { get; set; }

        [DataMember(Name = "AverageLineStrokeThickness")]
        [XmlElement("AverageLineStrokeThickness")]
        public double? AverageLineStrokeThickness       { get; set; }

        [DataMember(Name = "AverageLineStrokeStyle")]
        [XmlElement("AverageLineStrokeStyle")]
        public StrokeStyle? AverageLineStrokeStyle      { get; set; }

        [DataMember(Name = "MedianLineColor")]
        [XmlElement("MedianLineColor")]
        public Color4D MedianLineColor                  { get; set; }

        [DataMember(Name = "MedianLineStrokeThickness")]
        [XmlElement("MedianLineStrokeThickness")]
        public double? MedianLineStrokeThickness        { get; set; }

        [DataMember(Name = "MedianLineStrokeStyle")]
        [XmlElement("MedianLineStrokeStyle")]
        public StrokeStyle? MedianLineStrokeStyle       { get; set; }

        /// <summary>
        /// The sigma band has a stroke color, a thickness and an area color, but no stroke style
        /// member, unlike the statistic lines.
        /// </summary>
        [DataMember(Name = "SigmaBandColor")]
        [XmlElement("SigmaBandColor")]
        public Color4D SigmaBandColor                   { get; set; }

        [DataMember(Name = "SigmaBandStrokeThickness")]
        [XmlElement("SigmaBandStrokeThickness")]
        public double? SigmaBandStrokeThickness         { get; set; }

        [DataMember(Name = "SigmaBandAreaColor")]
        [XmlElement("SigmaBandAreaColor")]
        public Color4D SigmaBandAreaColor               { get; set; }

        /// <summary>
        /// The four OHLC colors are stored alongside the ShowOhlcCandleSticks flag above but do not
        /// depend on it here.
        /// </summary>
        [DataMember(Name = "OhlcUpWickColor")]
        [XmlElement("OhlcUpWickColor")]
        public Color4D OhlcUpWickColor                  { get; set; }

        [DataMember(Name = "OhlcUpBodyColor")]
        [XmlElement("OhlcUpBodyColor")]
        public Color4D OhlcUpBodyColor                  { get; set; }

        [DataMember(Name = "OhlcDownWickColor")]
        [XmlElement("OhlcDownWickColor")]
        public Color4D OhlcDownWickColor                { get; set; }

        [DataMember(Name = "OhlcDownBodyColor")]
        [XmlElement("OhlcDownBodyColor")]
        public Color4D OhlcDownBodyColor                { get; set; }

        // ====================================================================

        public override ViewItemSettingBase Clone()
        {
            // The object initializer runs after the parameterless constructor and overwrites its
            // defaults, so a source whose Title is null yields a clone with a null Title, not a
            // new ChartTitle. Reference-typed members go through their own Clone via ?.; bools,
            // ints, enums and nullable structs are assigned; ThemeOverrides is shared, which is
            // harmless for an immutable string. TimeAxisSyncMode here binds to this class's hiding
            // property, not the base one. A property added to this class but not listed here comes
            // back at the constructor default in every clone.
            return new ClusteredTrendViewItemSettings
            {
                Title                           = Title                         ?.Clone(),
                Clustering                      = Clustering                    ?.Clone(),
                ClusterCount                    = ClusterCount,
                YAxisScale                      = YAxisScale                    ?.Clone(),
                ShowMinimumLine                 = ShowMinimumLine,
                ShowMaximumLine                 = ShowMaximumLine,
                ShowAverageLine                 = ShowAverageLine,
                ShowMedianLine                  = ShowMedianLine,
                MainDataPointKind               = MainDataPointKind,
                ShowMainDataPoints              = ShowMainDataPoints,
                MainDataPointGraphStyle         = MainDataPointGraphStyle       ?.Clone(),
                SigmaDisplay                    = SigmaDisplay                  ?.Clone(),
                ShowOhlcCandleSticks            = ShowOhlcCandleSticks,
                TimeAxisSyncMode                = TimeAxisSyncMode,
                ThemeOverrides                  = ThemeOverrides,
                BackgroundColor                 = BackgroundColor               ?.Clone(),
                BorderColor                     = BorderColor                   ?.Clone(),
                AxisColor                       = AxisColor                     ?.Clone(),
                LabelColor                      = LabelColor                    ?.Clone(),
                LabelFontSize                   = LabelFontSize,
                GridLinesColor                  = GridLinesColor                ?.Clone(),
                TitleColor                      = TitleColor                    ?.Clone(),
                TitleBackgroundColor            = TitleBackgroundColor          ?.Clone(),
                TitleFontSize                   = TitleFontSize,
                LimitErrorColor                 = LimitErrorColor               ?.Clone(),
                LimitWarningColor               = LimitWarningColor             ?.Clone(),
                LimitNominalColor               = LimitNominalColor             ?.Clone(),
                LimitStrokeThickness            = LimitStrokeThickness,
                LimitStrokeStyle                = LimitStrokeStyle,
                ErrorPointColor                 = ErrorPointColor               ?.Clone(),
                ErrorPointSize                  = ErrorPointSize,
                WarningPointColor               = WarningPointColor             ?.Clone(),
                WarningPointSize                = WarningPointSize,
                NominalPointColor               = NominalPointColor             ?.Clone(),
                NominalPointSize                = NominalPointSize,
                UnknownPointColor               = UnknownPointColor             ?.Clone(),
                UnknownPointSize                = UnknownPointSize,
                InvalidPointColor               = InvalidPointColor             ?.Clone(),
                InvalidPointSize                = InvalidPointSize,
                TrendColor                      = TrendColor                    ?.Clone(),
                TrendNegativeColor              = TrendNegativeColor            ?.Clone(),
                TrendStrokeThickness            = TrendStrokeThickness,
                TrendPositiveAreaColor          = TrendPositiveAreaColor        ?.Clone(),
                TrendNegativeAreaColor          = TrendNegativeAreaColor        ?.Clone(),
                MinimumLineColor                = MinimumLineColor              ?.Clone(),
                MinimumLineStrokeThickness      = MinimumLineStrokeThickness,
                MinimumLineStrokeStyle          = MinimumLineStrokeStyle,
                MaximumLineColor                = MaximumLineColor              ?.Clone(),
                MaximumLineStrokeThickness      = MaximumLineStrokeThickness,
                MaximumLineStrokeStyle          = MaximumLineStrokeStyle,
                AverageLineColor                = AverageLineColor              ?.Clone(),
                AverageLineStrokeThickness      = AverageLineStrokeThickness,
                AverageLineStrokeStyle          = AverageLineStrokeStyle,
                MedianLineColor                 = MedianLineColor               ?.Clone(),
                MedianLineStrokeThickness       = MedianLineStrokeThickness,
                MedianLineStrokeStyle           = MedianLineStrokeStyle,
                SigmaBandColor                  = SigmaBandColor                ?.Clone(),
                SigmaBandStrokeThickness        = SigmaBandStrokeThickness,
                SigmaBandAreaColor              = SigmaBandAreaColor            ?.Clone(),
                OhlcUpWickColor                 = OhlcUpWickColor               ?.Clone(),
                OhlcUpBodyColor                 = OhlcUpBodyColor               ?.Clone(),
                OhlcDownWickColor               = OhlcDownWickColor             ?.Clone(),
                OhlcDownBodyColor               = OhlcDownBodyColor             ?.Clone(),
            };
        }

        /// <summary>
        /// As an explicit implementation, this method is reachable only through an
        /// ICloneable&lt;ClusteredTrendViewItemSettings&gt; reference, and it returns the derived
        /// type so the caller needs no cast.
        /// </summary>
        ClusteredTrendViewItemSettings ICloneable<ClusteredTrendViewItemSettings>.Clone()
        {
            // The unqualified Clone() binds to the public override, not to this explicit method,
            // so there is no recursion. The cast holds for the override above, which builds a
            // ClusteredTrendViewItemSettings; a subclass whose override returned another type
            // would make it throw InvalidCastException.
            return (ClusteredTrendViewItemSettings) Clone();
        }
    }
}
