using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Themeing;
using CALREFEN.Toolkit.Helpers;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Defines the settings related to a BarCrossSection view item.
    /// </summary>
    [DataContract]
    public class BarCrossSectionViewItemSettings : ViewItemSettingBase, ICloneable<BarCrossSectionViewItemSettings>
    {
        /// <summary>
        /// Method in which the results are mapped to measurement points (only use in live mode)
        /// </summary>
        [ViewItemOption(IsLiveOnly = true)]
        [DataMember(Name = "ResultMappingMode")]
        [XmlElement("ResultMappingMode")]
        public LoadResultMappingMode ResultMappingMode { get; set; }

        /// <summary>
        /// The title of the chart
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; } = new ChartTitle();

        /// <summary>
        /// Filter to apply to select from all results  the results that are source for this view items (interactive mode only)
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Restart)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; } = new TrendFilter();

        /// <summary>
        /// Method in which the expected measurement points are distributed
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "PointsExpected")]
        [XmlElement("PointsExpected")]
        public ExpectedMeasurementPoints PointsExpected { get; set; } = new ExpectedMeasurementPoints();

        /// <summary>
        /// Method to control the Y axis scale
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        public AxisScale YAxisScale { get; set; } = new AxisScale(AxisScaleMode.Manual, -1, 1);

        /// <summary>
        /// Flag to show the results of the previous completed load in a lighter colour in the background of the current load.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.Restart, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowPrevious_CrossSection")]
        [DataMember(Name = "ShowPrevious")]
        [XmlElement("ShowPrevious")]
        public bool ShowPrevious { get; set; } = true;

        /// <summary>
        /// Flag to show the unit Id on the unit ids graph
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowUnitId")]
        [XmlElement("ShowUnitId")]
        public bool ShowUnitId { get; set; } = true;

        /// <summary>
        /// Flag to show the values graph
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowValues")]
        [XmlElement("ShowValues")]
        public bool ShowValues { get; set; } = true;

        /// <summary>
        /// Flag to show the position graph
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowPositions")]
        [XmlElement("ShowPositions")]
        public bool ShowPositions { get; set; } = true;

        /// <summary>
        /// Flag to show the limit values graph
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowLimitValues")]
        [XmlElement("ShowLimitValues")]
        public bool ShowLimitValues { get; set; } = true;

        /// <summary>
        /// The number of decimals to use for values
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        [DataMember(Name = "Decimals")]
        [XmlElement("Decimals")]
        public int Decimals { get; set; } = 2;

        /// <summary>
        /// The axis along which to align the unit on the cross section
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "XAxis")]
        [XmlElement("XAxis")]
        public CrossSectionXAxis XAxis { get; set; }

        /// <summary>
        /// Flip the X axis of the cross section
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "FlipX")]
        [XmlElement("FlipX")]
        public bool FlipX { get; set; }

        /// <summary>
        /// Theme entry overrides
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "InformationLabelFontSize")]
        [ThemeEntryDefinition(2, "ValueFontSize")]
        [ThemeEntryDefinition(3, "PositionFontSize")]
        [ThemeEntryDefinition(4, "LimitValueFontSize")]

        [ThemeEntryDefinition(100, "UnknownBarColor", "Bars")]
        [ThemeEntryDefinition(101, "UnknownBarSize", "Bars")]
        [ThemeEntryDefinition(102, "InvalidBarColor", "Bars")]
        [ThemeEntryDefinition(103, "InvalidBarSize", "Bars")]
        [ThemeEntryDefinition(104, "NormalBarColor", "Bars")]
        [ThemeEntryDefinition(105, "NormalBarSize", "Bars")]
        [ThemeEntryDefinition(106, "WarningBarColor", "Bars")]
        [ThemeEntryDefinition(107, "WarningBarSize", "Bars")]
        [ThemeEntryDefinition(108, "ErrorBarColor", "Bars")]
        [ThemeEntryDefinition(109, "ErrorBarSize", "Bars")]
        [ThemeEntryDefinition(110, "PreviousUnknownBarColor", "Bars")]
        [ThemeEntryDefinition(111, "PreviousUnknownBarSize", "Bars")]
        [ThemeEntryDefinition(112, "PreviousInvalidBarColor", "Bars")]
        [ThemeEntryDefinition(113, "PreviousInvalidBarSize", "Bars")]
        [ThemeEntryDefinition(114, "PreviousNormalBarColor", "Bars")]
        [ThemeEntryDefinition(115, "PreviousNormalBarSize", "Bars")]
        [ThemeEntryDefinition(116, "PreviousWarningBarColor", "Bars")]
        [ThemeEntryDefinition(117, "PreviousWarningBarSize", "Bars")]
        [ThemeEntryDefinition(118, "PreviousErrorBarColor", "Bars")]
        [ThemeEntryDefinition(119, "PreviousErrorBarSize", "Bars")]

        [ThemeEntryDefinition(200, "LimitNominalColor", "Limits")]
        [ThemeEntryDefinition(201, "LimitWarningColor", "Limits")]
        [ThemeEntryDefinition(202, "LimitErrorColor", "Limits")]
        [ThemeEntryDefinition(203, "LimitLineThickness", "Limits")]
        [ThemeEntryDefinition(204, "LimitLineStyle", "Limits")]

        [ThemeEntryDefinition(300, "BackgroundColor", "Other")]
        [ThemeEntryDefinition(301, "TitleColor", "Other")]
        [ThemeEntryDefinition(302, "TitleBackgroundColor", "Other")]
        [ThemeEntryDefinition(303, "InformationLabelColor", "Other")]
        [ThemeEntryDefinition(304, "InformationLabelBackgroundColor", "Other")]
        [ThemeEntryDefinition(305, "ValueColor", "Other")]
        [ThemeEntryDefinition(306, "ValueBackgroundColor", "Other")]
        [ThemeEntryDefinition(307, "PositionColor", "Other")]
        [ThemeEntryDefinition(308, "PositionBackgroundColor", "Other")]
        [ThemeEntryDefinition(309, "LimitValueColor", "Other")]
        [ThemeEntryDefinition(310, "LimitValueBackgroundColor", "Other")]

        [ThemeEntryDefinition(400, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(401, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(402, "ViewItemMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(403, "LimitGraphsMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(404, "BarGraphsMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(405, "VerticalGraphsSpacing", "BordersAndMargins")]
        [ThemeEntryDefinition(406, "TitleMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(407, "TitlePadding", "BordersAndMargins")]
        [ThemeEntryDefinition(408, "InformationLabelMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(409, "InformationLabelPadding", "BordersAndMargins")]
        [ThemeEntryDefinition(410, "ValueMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(411, "ValuePadding", "BordersAndMargins")]
        [ThemeEntryDefinition(412, "ValuesPositionMode", "BordersAndMargins")]
        [ThemeEntryDefinition(413, "ValuesRelativePosition", "BordersAndMargins")]
        [ThemeEntryDefinition(414, "ValuesAbsoluteOffset", "BordersAndMargins")]
        [ThemeEntryDefinition(415, "PositionMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(416, "PositionPadding", "BordersAndMargins")]
        [ThemeEntryDefinition(417, "LimitValueMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(418, "LimitValuePadding", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// Creates a new settings object. Title, PointsExpected and YAxisScale are copied with
        /// their own Clone, and a null one stays null in the copy. Enums, flags and Decimals are
        /// copied as values. ThemeOverrides is a string and can be shared. Filter is copied with
        /// its own Clone. A property not listed
        /// here keeps its initializer default in the copy.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new BarCrossSectionViewItemSettings()
            {
                Title = Title?.Clone() ?? null,
                ResultMappingMode = ResultMappingMode,
                Filter = Filter?.Clone(),
                XAxis = XAxis,
                FlipX = FlipX,
                PointsExpected = PointsExpected?.Clone(),
                YAxisScale = YAxisScale?.Clone(),
                ShowPrevious = ShowPrevious,
                ShowUnitId = ShowUnitId,
                ShowValues = ShowValues,
                ShowPositions = ShowPositions,
                ShowLimitValues = ShowLimitValues,
                Decimals = Decimals,
                ThemeOverrides = ThemeOverrides
            };
        }

        #region Implementation of ICloneable<BarCrossSectionViewItemSettings>

        BarCrossSectionViewItemSettings ICloneable<BarCrossSectionViewItemSettings>.Clone()
        {
            // The cast holds because the override above always constructs a
            // BarCrossSectionViewItemSettings. A derived type that overrides Clone must keep
            // returning this type, or this cast throws.
            return (BarCrossSectionViewItemSettings)Clone();
        }

        #endregion
    }
}
