/*
 * Holds the options of a polar chart: a title, scale settings for the X and Y axes, a decimals
 * count, and a string of theme overrides whose available entries are declared by the
 * ThemeEntryDefinition attributes. The constructor and the Decimals initializer supply defaults,
 * and Clone produces an independent copy that both the base-class Clone and the typed ICloneable
 * Clone return.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;
using static CALREFEN.Toolkit.Product.Theming.ChartStyles;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Data-contract deserialization skips constructors and property initializers, so Title, the
    /// axis scales and Decimals come back as null or 0 when they are absent from the stored data.
    /// </summary>
    [DataContract]
    public class PolarViewItemSettings : ViewItemSettingBase, ICloneable<PolarViewItemSettings>
    {
        [ViewItemOption]
        [XmlElement("Title")]
        [DataMember(Name = "Title")]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// Both axes offer the same two scale modes, ScaleToMaximum and ScaleManual, through
        /// AvailableValues.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [XmlElement("XAxisScale")]
        [DataMember(Name = "XAxisScale")]
        public AxisScale XAxisScale { get; set; }

        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [XmlElement("YAxisScale")]
        [DataMember(Name = "YAxisScale")]
        public AxisScale YAxisScale { get; set; }

        /// <summary>
        /// Theme entries are grouped by the third argument. The two font sizes have no category,
        /// followed by point colours and sizes for the unknown, invalid, normal, warning and error
        /// states, then limit line colours, thickness and style, then general colours, and finally
        /// borders and margins. Unlike the plate list settings, ThemeOverrides is declared directly
        /// here rather than overriding a base member.
        /// </summary>
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_TitleFontSize, nameof(TitleFontSize))]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LabelFontSize, nameof(LabelFontSize))]

        [ThemeEntryDefinition(ThemeEntryIndex.Polar_UnknownPointColor, nameof(UnknownPointColor), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_UnknownPointSize, nameof(UnknownPointSize), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_InvalidPointColor, nameof(InvalidPointColor), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_InvalidPointSize, nameof(InvalidPointSize), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_NormalPointColor, nameof(NormalPointColor), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_NormalPointSize, nameof(NormalPointSize), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_WarningPointColor, nameof(WarningPointColor), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_WarningPointSize, nameof(WarningPointSize), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_ErrorPointColor, nameof(ErrorPointColor), "Points")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_ErrorPointSize, nameof(ErrorPointSize), "Points")]

        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LimitNominalColor, nameof(LimitNominalColor), "Limits")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LimitWarningColor, nameof(LimitWarningColor), "Limits")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LimitErrorColor, nameof(LimitErrorColor), "Limits")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LimitLineThickness, nameof(LimitLineThickness), "Limits")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LimitLineStyle, nameof(LimitLineStyle), "Limits")]

        [ThemeEntryDefinition(ThemeEntryIndex.Polar_BackgroundColor, nameof(BackgroundColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_GridLineColor, nameof(GridLineColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_AxisColor, nameof(AxisColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_LabelColor, nameof(LabelColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_TitleColor, nameof(TitleColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_TitleBackgroundColor, nameof(TitleBackgroundColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_RubberBandFillColor, nameof(RubberBandFillColor), "Other")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_RubberBandStrokeColor, nameof(RubberBandStrokeColor), "Other")]

        [ThemeEntryDefinition(ThemeEntryIndex.Polar_BorderThickness, nameof(BorderThickness), "BordersAndMargins")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_BorderColor, nameof(BorderColor), "BordersAndMargins")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_ViewItemMargin, nameof(ViewItemMargin), "BordersAndMargins")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_YAxisMinWidth, nameof(YAxisMinWidth), "BordersAndMargins")]
        [ThemeEntryDefinition(ThemeEntryIndex.Polar_GraphsMargin, nameof(GraphsMargin), "BordersAndMargins")]

        [XmlElement("ThemeOverrides")]
        [DataMember(Name = "ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// The initializer gives 2 for instances built with new, and the listed values run from 0
        /// to 10.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        [XmlElement("Decimals")]
        [DataMember(Name = "Decimals")]
        public int Decimals { get; set; } = 2;

        /// <summary>
        /// Runs after the Decimals initializer and supplies a fresh title and two fresh axis
        /// scales, so none of these three option objects is null on a new instance.
        /// </summary>
        public PolarViewItemSettings()
        {
            Title = new ChartTitle();
            XAxisScale = new AxisScale();
            YAxisScale = new AxisScale();
        }

        /// <summary>
        /// The object initializer replaces the constructor's fresh objects with clones of this
        /// instance's objects, so the copy shares no option object with the source. A null Title or
        /// scale in the source stays null in the copy instead of being defaulted. ThemeOverrides is
        /// a string and is assigned directly.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            return new PolarViewItemSettings
            {
                Title = Title?.Clone(),
                XAxisScale = XAxisScale?.Clone(),
                YAxisScale = YAxisScale?.Clone(),
                Decimals = Decimals,
                ThemeOverrides = ThemeOverrides
            };
        }

        /// <summary>
        /// This is the typed clone, and the cast always succeeds because the override above
        /// constructs a PolarViewItemSettings.
        /// </summary>
        PolarViewItemSettings ICloneable<PolarViewItemSettings>.Clone()
        {
            return (PolarViewItemSettings)Clone();
        }
    }
}
