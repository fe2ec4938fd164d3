/*
 * Holds the persisted options of a mapped point view: a chart title, marker shapes for actual and
 * nominal positions, X and Y axis scales, legend and unit id switches, and a string of theme
 * overrides. The constructor creates the title and both axis scales and picks the circle shape for
 * actual positions, while ShowUnitId takes its default from an initializer. Each option is
 * serialized under the same name by data contract and XML serialization, and ViewItemOption
 * metadata lists the values an editor may offer. Clone copies the value options and passes Title
 * and both scales through their own Clone methods.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class MappedViewItemSettings : ViewItemSettingBase, ICloneable<MappedViewItemSettings>
    {
        /// <summary>
        /// Defaults are assigned here rather than by initializers; DataContractSerializer skips
        /// constructors, so objects it creates keep Title and the scales null when the payload
        /// omits them, which Clone tolerates through ?.
        /// </summary>
        public MappedViewItemSettings()
        {
            Title = new ChartTitle();
            ActualPositionShape = MappedViewPointShape.Circle;
            XAxisScale = new AxisScale();
            YAxisScale = new AxisScale();
        }

        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// Both shape options offer the same five values, including None.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { MappedViewPointShape.None, MappedViewPointShape.Circle, MappedViewPointShape.Square, MappedViewPointShape.Triangle, MappedViewPointShape.Plus })]
        [DataMember(Name = "ActualPositionShape")]
        [XmlElement("ActualPositionShape")]
        public MappedViewPointShape ActualPositionShape { get; set; }

        /// <summary>
        /// Unlike ActualPositionShape, this is not set in the constructor, so it starts at the
        /// enum's default value; it is also flagged live only.
        /// </summary>
        [ViewItemOption(IsLiveOnly = true, AvailableValues = new object[] { MappedViewPointShape.None, MappedViewPointShape.Circle, MappedViewPointShape.Square, MappedViewPointShape.Triangle, MappedViewPointShape.Plus })]
        [DataMember(Name = "NominalPositionShape")]
        [XmlElement("NominalPositionShape")]
        public MappedViewPointShape NominalPositionShape { get; set; }

        /// <summary>
        /// The listed values are two AxisScaleMode members, scale to maximum and manual, while the
        /// property itself holds an AxisScale object; YAxisScale offers the same two.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [DataMember(Name = "XAxisScale")]
        [XmlElement("XAxisScale")]
        public AxisScale XAxisScale { get; set; }

        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        public AxisScale YAxisScale { get; set; }

        [ViewItemOption]
        [DataMember(Name = "ShowLegend")]
        [XmlElement("ShowLegend")]
        public bool ShowLegend { get; set; }

        /// <summary>
        /// The only option defaulted by an initializer; ShowLegend has none and starts false.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowUnitId")]
        [XmlElement("ShowUnitId")]
        public bool ShowUnitId { get; set; } = true;

        /// <summary>
        /// Theme entry ids run in blocks per category: 0 to 3 without a category, 100s Points, 200s
        /// Legend, 300s Other and 400s BordersAndMargins, with 203 to 206 unused. Only
        /// LegendMarkerSize names an editor type, a double limited to 0 through 100. Declared
        /// without override, unlike the table settings.
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "LabelFontSize")]
        [ThemeEntryDefinition(2, "LegendFontSize")]
        [ThemeEntryDefinition(3, "InformationLabelFontSize")]
        [ThemeEntryDefinition(100, "UnknownPointColor", "Points")]
        [ThemeEntryDefinition(101, "UnknownPointSize", "Points")]
        [ThemeEntryDefinition(102, "InvalidPointColor", "Points")]
        [ThemeEntryDefinition(103, "InvalidPointSize", "Points")]
        [ThemeEntryDefinition(104, "NormalPointColor", "Points")]
        [ThemeEntryDefinition(105, "NormalPointSize", "Points")]
        [ThemeEntryDefinition(106, "WarningPointColor", "Points")]
        [ThemeEntryDefinition(107, "WarningPointSize", "Points")]
        [ThemeEntryDefinition(108, "ErrorPointColor", "Points")]
        [ThemeEntryDefinition(109, "ErrorPointSize", "Points")]
        [ThemeEntryDefinition(200, "LegendColor", "Legend")]
        [ThemeEntryDefinition(201, "LegendBackgroundColor", "Legend")]
        [ThemeEntryDefinition(202, "LegendMarkerSize", "Legend", ThemeEntryEditorType.Double, MinValue = 0, MaxValue = 100)]
        [ThemeEntryDefinition(207, "ActualPositionsLegendMarkerColor", "Legend")]
        [ThemeEntryDefinition(208, "NominalPositionsLegendMarkerColor", "Legend")]
        [ThemeEntryDefinition(300, "BackgroundColor", "Other")]
        [ThemeEntryDefinition(301, "GridLineColor", "Other")]
        [ThemeEntryDefinition(302, "AxisColor", "Other")]
        [ThemeEntryDefinition(303, "LabelColor", "Other")]
        [ThemeEntryDefinition(304, "TitleColor", "Other")]
        [ThemeEntryDefinition(305, "TitleBackgroundColor", "Other")]
        [ThemeEntryDefinition(306, "LoadLayoutColor", "Other")]
        [ThemeEntryDefinition(307, "InformationLabelColor", "Other")]
        [ThemeEntryDefinition(308, "InformationLabelBackgroundColor", "Other")]
        [ThemeEntryDefinition(309, "RubberBandFillColor", "Other")]
        [ThemeEntryDefinition(310, "RubberBandStrokeColor", "Other")]
        [ThemeEntryDefinition(400, "BorderThickness", "BordersAndMargins")]
        [ThemeEntryDefinition(401, "BorderColor", "BordersAndMargins")]
        [ThemeEntryDefinition(402, "ViewItemMargin", "BordersAndMargins")]
        [ThemeEntryDefinition(403, "YAxisMinWidth", "BordersAndMargins")]
        [ThemeEntryDefinition(404, "GraphsMargin", "BordersAndMargins")]
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// Every option is listed by hand; one left out takes the constructor or initializer
        /// default in the clone, so for example a missing ShowUnitId would always read true. The
        /// three reference options use ?. so null copies as null.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new MappedViewItemSettings
            {
                Title = Title?.Clone(),
                ActualPositionShape = ActualPositionShape,
                NominalPositionShape = NominalPositionShape,
                XAxisScale = XAxisScale?.Clone(),
                YAxisScale = YAxisScale?.Clone(),
                ShowLegend = ShowLegend,
                ShowUnitId = ShowUnitId,
                ThemeOverrides = ThemeOverrides
            };
        }

        /// <summary>
        /// Forwards to the override; the cast holds because the override always creates a
        /// MappedViewItemSettings.
        /// </summary>
        MappedViewItemSettings ICloneable<MappedViewItemSettings>.Clone()
        {
            return (MappedViewItemSettings) Clone();
        }
    }
}
