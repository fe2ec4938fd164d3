using CALREFEN.Math;
using CALREFEN.Themeing;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Class representing user configurable settings for the CrossSection view item.
    /// </summary>
    [DataContract]
    public class CrossSectionViewItemSettings : ViewItemSettingBase, CALREFEN.Common.ICloneable<CrossSectionViewItemSettings>
    {
        #region Constants

        /// <summary>
        /// Default for DeltaDecimals, set through its property initializer. It must lie between
        /// MinDeltaDecimals and MaxDeltaDecimals.
        /// </summary>
        public const int DefaultDeltaDecimals = 2;
        /// <summary>
        /// MinDeltaDecimals and MaxDeltaDecimals bound the same 0 to 10 range that the
        /// AvailableValues list on DeltaDecimals offers. If either bound changes, that list has to
        /// change with it.
        /// </summary>
        public const int MinDeltaDecimals = 0;
        public const int MaxDeltaDecimals = 10;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the title of the chart.
        /// </summary>
        [ViewItemOption, DataMember(Name = "Title"), XmlElement(nameof(Title))]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the legend should be visible.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ShowLegend"), XmlElement(nameof(ShowLegend))]
        public bool ShowLegend { get; set; }

        /// <summary>
        /// Gets or sets the result mapping mode.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ResultMappingMode"), XmlElement(nameof(ResultMappingMode))]
        public LoadResultMappingMode ResultMappingMode { get; set; }

        /// <summary>
        /// Gets or sets the X axis for the cross section.
        /// </summary>
        [ViewItemOption, DataMember(Name = "XAxis"), XmlElement(nameof(XAxis))]
        public CrossSectionXAxis XAxis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the X axis values should be flipped.
        /// </summary>
        [ViewItemOption, DataMember(Name = "FlipX"), XmlElement(nameof(FlipX))]
        public bool FlipX { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the coordinate of the opposite wheel should also be indicated.
        /// </summary>
        [ViewItemOption(HasDescription = true), DataMember(Name = "IndicateOppositeCoordinate"), XmlElement(nameof(IndicateOppositeCoordinate))]
        public bool IndicateOppositeCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the X axis scale.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.Auto, AxisScaleMode.Static }), DataMember(Name = "XAxisScale"), XmlElement(nameof(XAxisScale))]
        public AxisScale XAxisScale { get; set; }

        /// <summary>
        /// Gets or sets the Y axis scale.
        /// </summary>
        [ViewItemOption, DataMember(Name = "YAxisScale"), XmlElement(nameof(YAxisScale))]
        public AxisScale YAxisScale { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the previous result should be shown.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Apply, HasDescription = true, BabelDescription = nameof(CALREFEN.Toolkit.Resources.Babel.ViewItemOptionDescription_ShowPrevious_CrossSection)), DataMember(Name = "ShowPrevious"), XmlElement(nameof(ShowPrevious))]
        public bool ShowPrevious { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether points should be shown.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ShowPoints"), XmlElement(nameof(ShowPoints))]
        public bool ShowPoints { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the unit Id should be shown.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ShowUnitId"), XmlElement(nameof(ShowUnitId))]
        public bool ShowUnitId { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the delta should be shown.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ShowDelta"), XmlElement(nameof(ShowDelta))]
        public bool ShowDelta { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the average should be shown.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ShowAverage"), XmlElement(nameof(ShowAverage))]
        public bool ShowAverage { get; set; }

        /// <summary>
        /// Gets or sets the number of delta decimals.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        [DataMember(Name = "DeltaDecimals"), XmlElement(nameof(DeltaDecimals))]
        public int DeltaDecimals { get; set; } = DefaultDeltaDecimals;

        /// <summary>
        /// Gets or sets a flag indicating whether the region of interest should be shown.
        /// </summary>
        [ViewItemOption, DataMember(Name = "ShowRegionOfInterest"), XmlElement(nameof(ShowRegionOfInterest))]
        public bool ShowRegionOfInterest { get; set; }

        /// <summary>
        /// Gets or sets the region of interest minimum value.
        /// </summary>
        [ViewItemOption, DataMember(Name = "RegionOfInterestMin"), XmlElement(nameof(RegionOfInterestMin))]
        public Length RegionOfInterestMin { get; set; }

        /// <summary>
        /// Gets or sets the region of interest maximum value.
        /// </summary>
        [ViewItemOption, DataMember(Name = "RegionOfInterestMax"), XmlElement(nameof(RegionOfInterestMax))]
        public Length RegionOfInterestMax { get; set; }

        /// <summary>
        /// Gets or sets the theme overrides for the chart.
        /// </summary>
        [ThemeEntryDefinition(0, nameof(TitleFontSize)), ThemeEntryDefinition(1, nameof(LabelFontSize)), ThemeEntryDefinition(2, nameof(LegendFontSize)), ThemeEntryDefinition(3, nameof(InformationLabelFontSize)), ThemeEntryDefinition(4, nameof(RegionOfInterestLabelFontSize)),
        ThemeEntryDefinition(100, nameof(Result00Color), "Results"), ThemeEntryDefinition(101, nameof(Result00LineThickness), "Results"), ThemeEntryDefinition(102, nameof(Result01Color), "Results"), ThemeEntryDefinition(103, nameof(Result01LineThickness), "Results"), ThemeEntryDefinition(104, nameof(Result02Color), "Results"), ThemeEntryDefinition(105, nameof(Result02LineThickness), "Results"), ThemeEntryDefinition(106, nameof(Result03Color), "Results"), ThemeEntryDefinition(107, nameof(Result03LineThickness), "Results"), ThemeEntryDefinition(108, nameof(Result04Color), "Results"), ThemeEntryDefinition(109, nameof(Result04LineThickness), "Results"), ThemeEntryDefinition(110, nameof(Result05Color), "Results"), ThemeEntryDefinition(111, nameof(Result05LineThickness), "Results"), ThemeEntryDefinition(112, nameof(Result06Color), "Results"), ThemeEntryDefinition(113, nameof(Result06LineThickness), "Results"), ThemeEntryDefinition(114, nameof(Result07Color), "Results"), ThemeEntryDefinition(115, nameof(Result07LineThickness), "Results"), ThemeEntryDefinition(116, nameof(Result08Color), "Results"), ThemeEntryDefinition(117, nameof(Result08LineThickness), "Results"), ThemeEntryDefinition(118, nameof(Result09Color), "Results"), ThemeEntryDefinition(119, nameof(Result09LineThickness), "Results"), ThemeEntryDefinition(120, nameof(PreviousOpacity), "Results"),
        ThemeEntryDefinition(200, nameof(UnknownPointColor), "Points"), ThemeEntryDefinition(201, nameof(UnknownPointSize), "Points"), ThemeEntryDefinition(202, nameof(InvalidPointColor), "Points"), ThemeEntryDefinition(203, nameof(InvalidPointSize), "Points"), ThemeEntryDefinition(204, nameof(NormalPointColor), "Points"), ThemeEntryDefinition(205, nameof(NormalPointSize), "Points"), ThemeEntryDefinition(206, nameof(WarningPointColor), "Points"), ThemeEntryDefinition(207, nameof(WarningPointSize), "Points"), ThemeEntryDefinition(208, nameof(ErrorPointColor), "Points"), ThemeEntryDefinition(209, nameof(ErrorPointSize), "Points"),
        ThemeEntryDefinition(300, nameof(RegionOfInterestFillColor), "RegionOfInterest"), ThemeEntryDefinition(301, nameof(RegionOfInterestBorderColor), "RegionOfInterest"), ThemeEntryDefinition(302, nameof(RegionOfInterestBorderThickness), "RegionOfInterest"),
        ThemeEntryDefinition(400, nameof(LimitNominalColor), "Limits"), ThemeEntryDefinition(401, nameof(LimitWarningColor), "Limits"), ThemeEntryDefinition(402, nameof(LimitErrorColor), "Limits"), ThemeEntryDefinition(403, nameof(LimitLineThickness), "Limits"), ThemeEntryDefinition(404, nameof(LimitLineStyle), "Limits"),
        ThemeEntryDefinition(500, nameof(LegendColor), "Legend"), ThemeEntryDefinition(501, nameof(LegendBackgroundColor), "Legend"), ThemeEntryDefinition(502, nameof(LegendMarkerSize), "Legend", ThemeEntryEditorType.Double, MinValue = 0, MaxValue = 100),
        ThemeEntryDefinition(600, nameof(BackgroundColor), "Other"), ThemeEntryDefinition(601, nameof(GridLineColor), "Other"), ThemeEntryDefinition(602, nameof(AxisColor), "Other"), ThemeEntryDefinition(603, nameof(LabelColor), "Other"), ThemeEntryDefinition(604, nameof(TitleColor), "Other"), ThemeEntryDefinition(605, nameof(TitleBackgroundColor), "Other"), ThemeEntryDefinition(606, nameof(InformationLabelColor), "Other"), ThemeEntryDefinition(607, nameof(InformationLabelBackgroundColor), "Other"), ThemeEntryDefinition(608, nameof(RegionOfInterestLabelColor), "Other"), ThemeEntryDefinition(609, nameof(RegionOfInterestLabelBackgroundColor), "Other"), ThemeEntryDefinition(610, nameof(RubberBandFillColor), "Other"), ThemeEntryDefinition(611, nameof(RubberBandStrokeColor), "Other"),
        ThemeEntryDefinition(700, nameof(BorderThickness), "BordersAndMargins"), ThemeEntryDefinition(701, nameof(BorderColor), "BordersAndMargins"), ThemeEntryDefinition(702, nameof(ViewItemMargin), "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides"), XmlElement(nameof(ThemeOverrides))]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// Gets or sets the filter for the chart.
        /// </summary>
        [ViewItemOption(IsLiveOnly = true)]
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Apply)]
        [DataMember(Name = "Filter"), XmlElement(nameof(Filter))]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        #endregion

        #region Public Methods

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns></returns>
        public override ViewItemSettingBase Clone()
        {
            // The constructor runs first and sets its defaults, then the initializer overwrites
            // every listed member. So a null Title, Filter or axis scale in the source stays null
            // in the clone instead of becoming a fresh default. The null-conditional calls keep a
            // null member from throwing. Title, Filter and both axis scales get their own Clone,
            // so later edits to them on the clone leave this instance untouched. The other members
            // are copied by plain assignment, and ThemeOverrides is an immutable string. Any new
            // property must be added here, or clones will silently carry its default instead.
            CrossSectionViewItemSettings clone = new CrossSectionViewItemSettings()
            {
                Title = Title?.Clone(),
                ResultMappingMode = ResultMappingMode,
                Filter = Filter?.Clone(),
                XAxis = XAxis,
                FlipX = FlipX,
                IndicateOppositeCoordinate = IndicateOppositeCoordinate,
                XAxisScale = XAxisScale?.Clone(),
                YAxisScale = YAxisScale?.Clone(),
                ShowPrevious = ShowPrevious,
                ShowPoints = ShowPoints,
                ShowLegend = ShowLegend,
                ShowUnitId = ShowUnitId,
                ShowDelta = ShowDelta,
                ShowAverage = ShowAverage,
                DeltaDecimals = DeltaDecimals,
                ShowRegionOfInterest = ShowRegionOfInterest,
                RegionOfInterestMin = RegionOfInterestMin,
                RegionOfInterestMax = RegionOfInterestMax,
                ThemeOverrides = ThemeOverrides
            };

            // Returned as the base type to satisfy the override. The explicit interface member
            // below casts it back.
            return clone;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossSectionViewItemSettings"/> class.
        /// </summary>
        public CrossSectionViewItemSettings()
        {
            // Defaults for a freshly created item. The XmlSerializer calls this parameterless
            // constructor before it reads elements, so members absent from the XML keep these
            // values. The DataContractSerializer does not run constructors or property
            // initializers, so members missing from DataContract data stay at the type default
            // (false, 0 or null) instead.
            Title = new ChartTitle();
            XAxisScale = new AxisScale();
            YAxisScale = new AxisScale();
            // ShowPrevious and ShowPoints default to true. ShowLegend, FlipX, ShowDelta,
            // ShowAverage, ShowRegionOfInterest and IndicateOppositeCoordinate stay false.
            ShowPrevious = true;
            ShowPoints = true;
            // The region of interest is expressed in percent. Min and max both start at 100
            // percent, and it is hidden until ShowRegionOfInterest is set.
            RegionOfInterestMin = new Length(100, LengthUnit.Percent);
            RegionOfInterestMax = new Length(100, LengthUnit.Percent);
            // The unit Id is shown by default.
            ShowUnitId = true;
        }

        #endregion

        #region ICloneable<CrossSectionViewItemSettings> Members

        /// <summary>
        /// Explicit implementation of the typed ICloneable, so callers holding this interface get a
        /// CrossSectionViewItemSettings without casting.
        /// </summary>
        CrossSectionViewItemSettings CALREFEN.Common.ICloneable<CrossSectionViewItemSettings>.Clone()
        {
            // The cast cannot fail, because the override above always constructs a
            // CrossSectionViewItemSettings.
            return (CrossSectionViewItemSettings)Clone();
        }
        #endregion
    }
}
