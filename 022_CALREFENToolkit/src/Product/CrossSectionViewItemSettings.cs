/*
 * Holds the options and theme overrides for a cross-section chart view item, each property
 * serialized under the same name by both data-contract and XML serialization. ViewItemOption
 * attributes mark which properties appear as options: some have fixed value lists, some are
 * flagged OnChange = GetData, and Filter is also marked IsLiveOnly. The constructor and the
 * property initializers set the defaults. Clone builds a copy by cloning each sub-object that has
 * its own Clone and assigning everything else, and the typed ICloneable member forwards to it.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class CrossSectionViewItemSettings : CALREFEN.Toolkit.Product.ViewItemSettingBase, CALREFEN.Toolkit.Product.IViewItemSettingWithSnapshot, CALREFEN.Common.ICloneable<CrossSectionViewItemSettings>
    {
        #region Constants

        /// <summary>
        /// Default for DeltaDecimals, applied in the constructor. Decimals takes its default of 2
        /// from its own initializer rather than from this constant, so changing this value leaves
        /// Decimals unaffected.
        /// </summary>
        public const int DefaultDeltaDecimals = 2;

        #endregion Constants

        #region Properties

        /// <summary>
        /// Nullable, so it can be left unset; Clone copies the value, null included.
        /// </summary>
        [DataMember(Name = "SnapshotId")]
        [XmlElement("SnapshotId")]
        public Guid? SnapshotId { get; set; }

        /// <summary>
        /// Created by the constructor; Clone uses a null-conditional call, so a Title set to null
        /// stays null in the copy instead of throwing.
        /// </summary>
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        [ViewItemOption]
        public ChartTitle Title { get; set; }

        [DataMember(Name = "ShowLegend")]
        [XmlElement("ShowLegend")]
        [ViewItemOption]
        public bool ShowLegend { get; set; }

        /// <summary>
        /// Chaining and ValueKind both carry OnChange = GetData, and Clone assigns both directly
        /// instead of cloning them.
        /// </summary>
        [DataMember(Name = "Chaining")]
        [XmlElement("Chaining")]
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        public CrossSectionChaining Chaining { get; set; }

        [DataMember(Name = "ValueKind")]
        [XmlElement("ValueKind")]
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_CrossSectionValueKind")]
        public CrossSectionValueKind ValueKind { get; set; }

        [DataMember(Name = "ResultMappingMode")]
        [XmlElement("ResultMappingMode")]
        [ViewItemOption]
        public LoadResultMappingMode ResultMappingMode { get; set; }

        /// <summary>
        /// Carries two separate ViewItemOption attributes, one with IsLiveOnly and one with
        /// OnChange = GetData, so the attribute must allow multiple uses. The inline initializer
        /// gives each new instance its own TrendFilter. Clone replaces it with a clone of the
        /// source filter, or with null when the source filter is null.
        /// </summary>
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        [ViewItemOption(IsLiveOnly = true)]
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        [DataMember(Name = "XAxis")]
        [XmlElement("XAxis")]
        [ViewItemOption]
        public CrossSectionXAxis XAxis { get; set; }

        [DataMember(Name = "FlipX")]
        [XmlElement("FlipX")]
        [ViewItemOption]
        public bool FlipX { get; set; }

        [DataMember(Name = "IndicateOppositeCoordinate")]
        [XmlElement("IndicateOppositeCoordinate")]
        [ViewItemOption(HasDescription = true)]
        public bool IndicateOppositeCoordinate { get; set; }

        /// <summary>
        /// Only two AxisScaleMode values are offered for the X axis; YAxisScale below has no
        /// AvailableValues, so this attribute puts no such limit on it. Both scales are created in
        /// the constructor and cloned in Clone.
        /// </summary>
        [DataMember(Name = "XAxisScale")]
        [XmlElement("XAxisScale")]
        [ViewItemOption(AvailableValues = new object[]
        {
            AxisScaleMode.ScaleToMaximum,
            AxisScaleMode.ScaleManual,
        })]
        public AxisScale XAxisScale { get; set; }

        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        [ViewItemOption]
        public AxisScale YAxisScale { get; set; }

        /// <summary>
        /// Defaults to true in the constructor, along with ShowPoints and ShowUnitId; every other
        /// bool option here starts false.
        /// </summary>
        [DataMember(Name = "ShowPrevious")]
        [XmlElement("ShowPrevious")]
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowPrevious_CrossSection")]
        public bool ShowPrevious { get; set; }

        [DataMember(Name = "ShowPoints")]
        [XmlElement("ShowPoints")]
        [ViewItemOption]
        public bool ShowPoints { get; set; }

        [DataMember(Name = "ShowUnitId")]
        [XmlElement("ShowUnitId")]
        [ViewItemOption]
        public bool ShowUnitId { get; set; }

        /// <summary>
        /// The offered values run from 0 to 10, but nothing in this class checks the range, so a
        /// value outside it, set in code or read from serialized data, is kept as is. The
        /// initializer gives 2.
        /// </summary>
        [DataMember(Name = "Decimals")]
        [XmlElement("Decimals")]
        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        public int Decimals { get; set; } = 2;

        [DataMember(Name = "ShowDelta")]
        [XmlElement("ShowDelta")]
        [ViewItemOption]
        public bool ShowDelta { get; set; }

        [DataMember(Name = "ShowAverage")]
        [XmlElement("ShowAverage")]
        [ViewItemOption]
        public bool ShowAverage { get; set; }

        /// <summary>
        /// Uses the same 0 to 10 choice list as Decimals, but its default comes from
        /// DefaultDeltaDecimals through the constructor, not from an initializer.
        /// </summary>
        [DataMember(Name = "DeltaDecimals")]
        [XmlElement("DeltaDecimals")]
        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        public int DeltaDecimals { get; set; }

        [DataMember(Name = "ShowRegionOfInterest")]
        [XmlElement("ShowRegionOfInterest")]
        [ViewItemOption]
        public bool ShowRegionOfInterest { get; set; }

        /// <summary>
        /// Both region bounds default to 100 mil in the constructor, so a new region has zero width
        /// until one bound is changed. Clone assigns both Length values directly.
        /// </summary>
        [DataMember(Name = "RegionOfInterestMin")]
        [XmlElement("RegionOfInterestMin")]
        [ViewItemOption]
        public Length RegionOfInterestMin { get; set; }

        [DataMember(Name = "RegionOfInterestMax")]
        [XmlElement("RegionOfInterestMax")]
        [ViewItemOption]
        public Length RegionOfInterestMax { get; set; }

        /// <summary>
        /// The ThemeEntryDefinition attributes list the theme entries this string can override,
        /// each with a numeric id and a key; ids 0 to 5 have no group. Result entries pair up, with
        /// the colour at 100 + 2n and the thickness at 101 + 2n, so Result03Color is 106 and
        /// Result03LineThickness is 107. X-axis section entries step by 5, with the fill at 320 +
        /// 5n and the title at 321 + 5n, so section 10 uses 370 and 371. Only LegendMarkerSize
        /// names an editor type, Double, bounded to 0..100.
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "LabelFontSize")]
        [ThemeEntryDefinition(2, "LegendFontSize")]
        [ThemeEntryDefinition(3, "InformationLabelFontSize")]
        [ThemeEntryDefinition(4, "RegionOfInterestLabelFontSize")]
        [ThemeEntryDefinition(5, "XAxisSectionTitleFontSize")]
        [ThemeEntryDefinition(100, "Result00Color", "Results")]
        [ThemeEntryDefinition(101, "Result00LineThickness", "Results")]
        [ThemeEntryDefinition(102, "Result01Color", "Results")]
        [ThemeEntryDefinition(103, "Result01LineThickness", "Results")]
        [ThemeEntryDefinition(104, "Result02Color", "Results")]
        [ThemeEntryDefinition(105, "Result02LineThickness", "Results")]
        [ThemeEntryDefinition(106, "Result03Color", "Results")]
        [ThemeEntryDefinition(107, "Result03LineThickness", "Results")]
        [ThemeEntryDefinition(108, "Result04Color", "Results")]
        [ThemeEntryDefinition(109, "Result04LineThickness", "Results")]
        [ThemeEntryDefinition(110, "Result05Color", "Results")]
        [ThemeEntryDefinition(111, "Result05LineThickness", "Results")]
        [ThemeEntryDefinition(112, "Result06Color", "Results")]
        [ThemeEntryDefinition(113, "Result06LineThickness", "Results")]
        [ThemeEntryDefinition(114, "Result07Color", "Results")]
        [ThemeEntryDefinition(115, "Result07LineThickness", "Results")]
        [ThemeEntryDefinition(116, "Result08Color", "Results")]
        [ThemeEntryDefinition(117, "Result08LineThickness", "Results")]
        [ThemeEntryDefinition(118, "Result09Color", "Results")]
        [ThemeEntryDefinition(119, "Result09LineThickness", "Results")]
        [ThemeEntryDefinition(120, "PreviousOpacity", "Results")]
        [ThemeEntryDefinition(140, "AdditionalUnitResultColor", "AdditionalUnitResult")]
        [ThemeEntryDefinition(141, "AdditionalUnitResultLineThickness", "AdditionalUnitResult")]
        [ThemeEntryDefinition(150, "SnapshotColor", "Snapshot")]
        [ThemeEntryDefinition(151, "SnapshotLineThickness", "Snapshot")]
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
        [ThemeEntryDefinition(210, "SelectionPointColor", "Points")]
        [ThemeEntryDefinition(211, "SelectionPointSize", "Points")]
        [ThemeEntryDefinition(212, "HotPointColor", "Points")]
        [ThemeEntryDefinition(213, "HotPointSize", "Points")]
        [ThemeEntryDefinition(214, "CurrentPointColor", "Points")]
        [ThemeEntryDefinition(215, "CurrentPointSize", "Points")]
        [ThemeEntryDefinition(300, "RegionOfInterestFillColor", "RegionOfInterest")]
        [ThemeEntryDefinition(301, "RegionOfInterestBorderColor", "RegionOfInterest")]
        [ThemeEntryDefinition(302, "RegionOfInterestBorderThickness", "RegionOfInterest")]
        [ThemeEntryDefinition(320, "XAxisSection00FillColor", "XAxisSection")]
        [ThemeEntryDefinition(321, "XAxisSection00TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(325, "XAxisSection01FillColor", "XAxisSection")]
        [ThemeEntryDefinition(326, "XAxisSection01TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(330, "XAxisSection02FillColor", "XAxisSection")]
        [ThemeEntryDefinition(331, "XAxisSection02TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(335, "XAxisSection03FillColor", "XAxisSection")]
        [ThemeEntryDefinition(336, "XAxisSection03TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(340, "XAxisSection04FillColor", "XAxisSection")]
        [ThemeEntryDefinition(341, "XAxisSection04TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(345, "XAxisSection05FillColor", "XAxisSection")]
        [ThemeEntryDefinition(346, "XAxisSection05TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(350, "XAxisSection06FillColor", "XAxisSection")]
        [ThemeEntryDefinition(351, "XAxisSection06TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(355, "XAxisSection07FillColor", "XAxisSection")]
        [ThemeEntryDefinition(356, "XAxisSection07TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(360, "XAxisSection08FillColor", "XAxisSection")]
        [ThemeEntryDefinition(361, "XAxisSection08TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(365, "XAxisSection09FillColor", "XAxisSection")]
        [ThemeEntryDefinition(366, "XAxisSection09TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(370, "XAxisSection10FillColor", "XAxisSection")]
        [ThemeEntryDefinition(371, "XAxisSection10TitleColor", "XAxisSection")]
        [ThemeEntryDefinition(400, "LimitNominalColor", "Limits")]
        [ThemeEntryDefinition(401, "LimitWarningColor", "Limits")]
        [ThemeEntryDefinition(402, "LimitErrorColor", "Limits")]
        [ThemeEntryDefinition(403, "LimitLineThickness", "Limits")]
        [ThemeEntryDefinition(404, "LimitLineStyle", "Limits")]
        [ThemeEntryDefinition(500, "LegendColor", "Legend")]
        [ThemeEntryDefinition(501, "LegendBackgroundColor", "Legend")]
        [ThemeEntryDefinition(502, "LegendMarkerSize", "Legend", ThemeEntryEditorType.Double, MinValue = 0, MaxValue = 100)]
        [ThemeEntryDefinition(600, "BackgroundColor", "Other")]
        [ThemeEntryDefinition(601, "GridLineColor", "Other")]
        [ThemeEntryDefinition(602, "AxisColor", "Other")]
        [ThemeEntryDefinition(603, "LabelColor", "Other")]
        [ThemeEntryDefinition(604, "TitleColor", "Other")]
        [ThemeEntryDefinition(605, "TitleBackgroundColor", "Other")]
        [ThemeEntryDefinition(606, "InformationLabelColor", "Other")]
        [ThemeEntryDefinition(607, "InformationLabelBackgroundColor", "Other")]
        [ThemeEntryDefinition(608, "RegionOfInterestLabelColor", "Other")]
        [ThemeEntryDefinition(609, "RegionOfInterestLabelBackgroundColor", "Other")]
        [ThemeEntryDefinition(610, "RubberBandFillColor", "Other")]
        [ThemeEntryDefinition(611, "RubberBandStrokeColor", "Other")]
        [ThemeEntryDefinition(700, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(701, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(702, "ViewItemMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(703, "YAxisMinWidth", "BordersAndMargins")]
        [ThemeEntryDefinition(704, "GraphsMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// Eleven x-axis sections, 00 to 10, each get their own PositionAxisSection from an
        /// initializer and match the eleven XAxisSection theme pairs above. Clone clones each one
        /// separately, so adding a section also means adding it to Clone.
        /// </summary>
        [DataMember(Name = "XAxisSection00")]
        [XmlElement("XAxisSection00")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection00 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection01")]
        [XmlElement("XAxisSection01")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection01 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection02")]
        [XmlElement("XAxisSection02")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection02 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection03")]
        [XmlElement("XAxisSection03")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection03 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection04")]
        [XmlElement("XAxisSection04")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection04 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection05")]
        [XmlElement("XAxisSection05")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection05 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection06")]
        [XmlElement("XAxisSection06")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection06 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection07")]
        [XmlElement("XAxisSection07")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection07 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection08")]
        [XmlElement("XAxisSection08")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection08 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection09")]
        [XmlElement("XAxisSection09")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection09 { get; set; } = new PositionAxisSection();

        [DataMember(Name = "XAxisSection10")]
        [XmlElement("XAxisSection10")]
        [ViewItemOption]
        public PositionAxisSection XAxisSection10 { get; set; } = new PositionAxisSection();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs before any object initializer, including the one in Clone, so these defaults
        /// survive only where that initializer does not set the property. Properties with no
        /// default here or inline, such as ShowLegend, FlipX, Chaining and ValueKind, start at
        /// their type's default.
        /// </summary>
        public CrossSectionViewItemSettings()
        {
            // DataContractSerializer creates objects without running constructors or field
            // initializers, so when it reads data that lacks a member, that member keeps its
            // type's default rather than the value set here. XmlSerializer does call this
            // constructor.
            Title = new ChartTitle();
            XAxisScale = new AxisScale();
            YAxisScale = new AxisScale();

            ShowPrevious = true;
            ShowPoints = true;
            DeltaDecimals = DefaultDeltaDecimals;
            RegionOfInterestMin = new Length(100, LengthUnit.Mil);
            RegionOfInterestMax = new Length(100, LengthUnit.Mil);
            ShowUnitId = true;
        }

        /// <summary>
        /// Every property is listed because the initializer runs after the parameterless
        /// constructor, so a property left out would take its constructor or initializer default in
        /// the copy instead of the source value. Sub-objects with their own Clone are copied
        /// through it, and null stays null. SnapshotId, the remaining options, the Length bounds
        /// and the ThemeOverrides string are assigned directly.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new CrossSectionViewItemSettings
            {
                SnapshotId = SnapshotId,
                Title = Title?.Clone(),
                Chaining = Chaining,
                ValueKind = ValueKind,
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
                Decimals = Decimals,
                ShowDelta = ShowDelta,
                ShowAverage = ShowAverage,
                DeltaDecimals = DeltaDecimals,
                ShowRegionOfInterest = ShowRegionOfInterest,
                RegionOfInterestMin = RegionOfInterestMin,
                RegionOfInterestMax = RegionOfInterestMax,
                XAxisSection00 = XAxisSection00?.Clone(),
                XAxisSection01 = XAxisSection01?.Clone(),
                XAxisSection02 = XAxisSection02?.Clone(),
                XAxisSection03 = XAxisSection03?.Clone(),
                XAxisSection04 = XAxisSection04?.Clone(),
                XAxisSection05 = XAxisSection05?.Clone(),
                XAxisSection06 = XAxisSection06?.Clone(),
                XAxisSection07 = XAxisSection07?.Clone(),
                XAxisSection08 = XAxisSection08?.Clone(),
                XAxisSection09 = XAxisSection09?.Clone(),
                XAxisSection10 = XAxisSection10?.Clone(),
                ThemeOverrides = ThemeOverrides,
            };
        }

        /// <summary>
        /// Typed ICloneable entry point. The cast holds because the override above constructs a
        /// CrossSectionViewItemSettings; a subclass that overrides Clone must return this type or a
        /// subclass of it, or the cast fails.
        /// </summary>
        CrossSectionViewItemSettings ICloneable<CrossSectionViewItemSettings>.Clone()
        {
            return (CrossSectionViewItemSettings) Clone();
        }

        #endregion Methods
    }
}
