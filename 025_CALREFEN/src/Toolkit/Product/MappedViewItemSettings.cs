/*
 * Holds the options of a view item for mapped loads: a title, point shapes for actual and nominal
 * positions, X and Y axis scales, a legend switch and a theme override string. Each property has
 * both a DataMember name and an XmlElement name, so it round-trips through DataContractSerializer
 * and XmlSerializer under those fixed names. Renaming a property in code therefore keeps stored
 * settings readable only while its Name strings stay the same. The constructor seeds the
 * reference-typed members, and Clone builds an independent copy that the typed interface Clone
 * hands back.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Macro;
using CALREFEN.Themeing;
namespace CALREFEN.Toolkit.Product
{
    /// <summary>Represents the settings of view item for mapped loads.</summary>
    [DataContract]
    public class MappedViewItemSettings : ViewItemSettingBase, ICloneable<MappedViewItemSettings>
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it reads
        /// elements. DataContractSerializer does not run constructors, so members missing from a
        /// data-contract stream stay null or zero rather than taking these defaults.
        /// </summary>
        public MappedViewItemSettings()
        {
            // Title and both axis scales start as fresh objects, so a new instance can be read
            // without null checks; a clone can still hold null here when its source did.
            this.Title = new ChartTitle();
            // Only the actual shape gets an explicit default; NominalPositionShape keeps the
            // enum's zero value and ShowLegend starts false.
            this.ActualPositionShape = MappedViewPointShape.Circle;
            // Each axis gets its own AxisScale instance; sharing one object would make a change to
            // the X scale also change the Y scale.
            this.XAxisScale = new AxisScale();
            this.YAxisScale = new AxisScale();
        }

        /// <summary>The title of the graph.</summary>
        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
		public ChartTitle Title { get; set; }

        /// <summary>The shape of the actual position.</summary>
        [ViewItemOption(AvailableValues = new object[]{MappedViewPointShape.None, MappedViewPointShape.Circle, MappedViewPointShape.Square, MappedViewPointShape.Triangle, MappedViewPointShape.Plus})]
        [DataMember(Name = "ActualPositionShape")]
        [XmlElement("ActualPositionShape")]
        public MappedViewPointShape ActualPositionShape { get; set; }

        /// <summary>The shape of the nominal position.</summary>
        [ViewItemOption(IsLiveOnly = true, AvailableValues = new object[]{MappedViewPointShape.None, MappedViewPointShape.Circle, MappedViewPointShape.Square, MappedViewPointShape.Triangle, MappedViewPointShape.Plus})]
        [DataMember(Name = "NominalPositionShape")]
        [XmlElement("NominalPositionShape")]
        public MappedViewPointShape NominalPositionShape { get; set; }

        /// <summary>The scale of the X axis.</summary>
        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.Automatic, AxisScaleMode.Fixed })]
        [DataMember(Name = "XAxisScale")]
        [XmlElement("XAxisScale")]
        public AxisScale XAxisScale { get; set; }

        /// <summary>The scale of the Y axis.</summary>
        [ViewItemOption(AvailableValues = new object[] { AxisScaleMode.Automatic, AxisScaleMode.Fixed })]
        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        public AxisScale YAxisScale { get; set; }

        /// <summary>Set to <c>true</c> to show the legend.</summary>
        [ViewItemOption]
        [DataMember(Name = "ShowLegend")]
        [XmlElement("ShowLegend")]
        public bool ShowLegend { get; set; }

        /// <summary>The theme overrides.</summary>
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
        [ThemeEntryDefinition(202, "LegendMarkerSize", "Legend", ThemeEntryEditorType.Double, MinValue = 0.0, MaxValue = 100.0)]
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
        [DataMember(Name = "ThemeOverrides")]
        [XmlElement("ThemeOverrides")]
        public string ThemeOverrides { get; set; }

        /// <summary>
        /// The result must not share mutable state with this instance, so that editing the copy's
        /// title or axis scales leaves the original unchanged.
        /// </summary>
        public override ViewItemSettingBase Clone()
        {
            // All seven properties declared in this class are copied. The object initializer runs
            // after the constructor, so the fresh title and scales it made are replaced by clones
            // of this instance's objects, or by null where these are null. Enums and the bool copy
            // by value, and ThemeOverrides shares the same immutable string. A property added to
            // the class must also be added here, or clones fall back to the constructor default.
            return new MappedViewItemSettings
            {
                Title = this.Title?.Clone(),
                ActualPositionShape = this.ActualPositionShape,
                NominalPositionShape = this.NominalPositionShape,
                XAxisScale = this.XAxisScale?.Clone(),
                YAxisScale = this.YAxisScale?.Clone(),
                ShowLegend = this.ShowLegend,
                ThemeOverrides = this.ThemeOverrides
            };
        }

        #region ICloneable<MappedViewItemSettings> Members

        /// <summary>Creates a deep copy of this <see cref="MappedViewItemSettings"/>.</summary>
        /// <returns>Returns a deep copy of this <see cref="MappedViewItemSettings"/>.</returns>
        MappedViewItemSettings ICloneable<MappedViewItemSettings>.Clone()
        {
            // The cast cannot fail because the override always constructs a
            // MappedViewItemSettings. Callers holding an ICloneable<MappedViewItemSettings>
            // reference get the typed copy without casting it themselves.
            return (MappedViewItemSettings)this.Clone();
        }
        #endregion
    }
}
