using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Settings for the spectrum chart and its delta chart. Every property here is written under
    /// the same name by both the data contract serializer and the XML serializer, so renaming a
    /// DataMember or XmlElement name orphans values already stored under the old name. Version is
    /// set from CurrentVersion in the constructor, so every new or cloned instance carries the
    /// current number rather than the one it was loaded with.
    /// </summary>
    [DataContract]
    public class SpectrumViewItemSettings : ViewItemSettingBase, IViewItemSettingWithSnapshot, ICloneable<SpectrumViewItemSettings>
    {
        //This version has HQ data in the results
        //but there's still issues with axes/display update of historical plates,
        //so workaround is 'bump' the version to break the deserialization of older settings
        public const int CurrentVersion = 6;

        //Flag for showing point id; when true, the id of SpectrumPoint is shown underneath each point
        [ViewItemOption(IsGarmerioOnly = true)]
        [DataMember(Name = "ShowPointId")]
        [XmlElement("ShowPointId")]
        public bool ShowPointId { get; set; } = true;

        //Number of decimals in view
        //  When value is -1, then the Garmerio default will be used: 'Settings.General.AccuracyLevel'
        [ViewItemOption(IsGarmerioOnly = true, AnnotatedAvailableValues = new object[] { -1, "://L/SDecimals_Auto", 0, @"0", 1, @"1", 2, @"2", 3, @"3", 4, @"4", 5, @"5", 6, @"6", 7, @"7", 8, @"8", 9, @"9", 10, @"10" })]
        [DataMember(Name = "Decimals")]
        [XmlElement("Decimals")]
        public int Decimals { get; set; } = -1;  //-1 means automatic

        //Number of decimals in view of delta value
        //  When value is -1, then the Garmerio default will be used: 'Settings.General.AccuracyLevel'
        [ViewItemOption(IsGarmerioOnly = true, AnnotatedAvailableValues = new object[] { -1, "://L/SDecimals_Auto", 0, @"0", 1, @"1", 2, @"2", 3, @"3", 4, @"4", 5, @"5", 6, @"6", 7, @"7", 8, @"8", 9, @"9", 10, @"10" })]
        [DataMember(Name = "DeltaDecimals")]
        [XmlElement("DeltaDecimals")]
        public int DeltaDecimals { get; set; } = -1;  //-1 means automatic


        /// <summary>
        /// Creates a new instance of the <see cref="SpectrumViewItemSettings" />
        /// </summary>
        public SpectrumViewItemSettings()
        {
            // The constructor creates every reference-typed option, so a fresh instance never
            // hands null Title, Filter, axis scales, DeltaTitle or Annotations to the option
            // editors. A deserialized instance may still end up with null here if the stored data
            // lacks the element, which is why Clone uses ?. on each of them.
            Title = new ChartTitle();
            Filter = new TrendFilter();
            // The X and Y scales are separate instances so that changing one axis never changes
            // the other. The same holds for DeltaYAxisScale, which belongs to the delta chart
            // only.
            XAxisScale = new AxisScale();
            YAxisScale = new AxisScale();
            DeltaTitle = new ChartTitle();
            DeltaYAxisScale = new AxisScale();
            Annotations = new Annotations();
            // Null for all four value bounds means no stored graph range, as opposed to a range
            // starting at zero. These assignments only restate the default of a double? property.
            Value_MinX = null;
            Value_MaxX = null;
            Value_MinY = null;
            Value_MaxY = null;
            // This is the last step so the version number is present before the instance is
            // serialized. Stored settings whose version differs from CurrentVersion can then be
            // told apart from current ones.
            Version = CurrentVersion;
        }

        /// <summary>
        /// Gets/sets the id of the snapshot shown in the view item
        /// </summary>
        [DataMember(Name = "SnapshotId")]
        [XmlElement("SnapshotId")]
        public Guid? SnapshotId { get; set; }

        /// <summary>
        /// Defines the look of the title and whether or not the title should be visible.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "Title")]
        [XmlElement("Title")]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// The trend filter
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "Filter")]
        [XmlElement("Filter")]
        public TrendFilter Filter { get; set; }

        /// <summary>
        /// The settings for x axis scale
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true)]
        [ViewItemOption(IsInProcessOnly = true,
                        AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [DataMember(Name = "XAxisScale")]
        [XmlElement("XAxisScale")]
        public AxisScale XAxisScale { get; set; }

        /// <summary>
        /// The settings for y axis scale
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true)]
        [ViewItemOption(IsInProcessOnly = true,
                        AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [DataMember(Name = "YAxisScale")]
        [XmlElement("YAxisScale")]
        public AxisScale YAxisScale { get; set; }

        /// <summary>
        /// The flag for displaying previous results
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.GetData,
            HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowPrevious_Spectrum")]
        [DataMember(Name = "ShowPrevious")]
        [XmlElement("ShowPrevious")]
        public bool ShowPrevious { get; set; }

        /// <summary>
        /// Gets/sets the number of preceding measurements displayed in the graph
        /// </summary>
        [ViewItemOption(IsInProcessOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData,
                        AvailableValues = new object[] { 0,1,2,3,4,5,6,7,8,9,10,15,20,25,30,35,40,45,50 })]
        [DataMember(Name = "PreviousN")]
        [XmlElement("PreviousN")]
        public int PreviousN { get; set; }

        /// <summary>
        /// Gets/sets the delta display type for the view item
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true)]
        [DataMember(Name = "DeltaDisplay")]
        [XmlElement("DeltaDisplay")]
        public SpectrumDeltaDisplay DeltaDisplay { get; set; }

        /// <summary>
        /// The settings for y axis scale of the delta chart
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true,
            AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual})]
        [DataMember(Name = "DeltaYAxisScale")]
        [XmlElement("DeltaYAxisScale")]
        public AxisScale DeltaYAxisScale { get; set; }

        /// <summary>
        /// Gets/sets the settings for the title of the delta chart
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true)]
        [DataMember(Name = "DeltaTitle")]
        [XmlElement("DeltaTitle")]
        public ChartTitle DeltaTitle { get; set; }

        /// <summary>
        /// Gets/sets the flag determining if the view item should show information legend
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = "ShowLegend")]
        [XmlElement("ShowLegend")]
        public bool ShowLegend { get; set; }

        /// <summary>
        /// Gets/sets the annotations dynamically made during an inspection
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = "Annotations")]
        [XmlElement("Annotations")]
        public Annotations Annotations { get; set; }

        /// <summary>
        /// Gets/sets the theming overrides for the view item
        /// </summary>
        [ThemeEntryDefinition(0, "TitleFontSize")]
        [ThemeEntryDefinition(1, "LabelFontSize")]
        [ThemeEntryDefinition(2, "LegendFontSize")]
        [ThemeEntryDefinition(3, "InformationLabelFontSize")]
        [ThemeEntryDefinition(5, "XAxisAnnotationLabelFontSize")]
        [ThemeEntryDefinition(6, "YAxisAnnotationLabelFontSize")]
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
        [ThemeEntryDefinition(150, "AdditionalPointResultColor", "AdditionalPointResult")]
        [ThemeEntryDefinition(151, "AdditionalPointResultLineThickness", "AdditionalPointResult")]
        [ThemeEntryDefinition(200, "SnapshotColor", "Snapshot")]
        [ThemeEntryDefinition(201, "SnapshotLineThickness", "Snapshot")]
        [ThemeEntryDefinition(300, "DeltaRelativeHeight", "DeltaDisplay", ThemeEntryEditorType.Double, MinValue = 0.1, MaxValue = 100)]
        [ThemeEntryDefinition(301, "DeltaZeroLineThickness", "DeltaDisplay")]
        [ThemeEntryDefinition(302, "DeltaPreviousZeroLineColor", "DeltaDisplay")]
        [ThemeEntryDefinition(303, "DeltaNominalZeroLineColor", "DeltaDisplay")]
        [ThemeEntryDefinition(304, "DeltaSnapshotZeroLineColor", "DeltaDisplay")]
        [ThemeEntryDefinition(305, "DeltaBandPositiveFillColor", "DeltaDisplay")]
        [ThemeEntryDefinition(306, "DeltaBandNegativeFillColor", "DeltaDisplay")]
        [ThemeEntryDefinition(400, "LimitNominalColor", "Limits")]
        [ThemeEntryDefinition(401, "LimitWarningColor", "Limits")]
        [ThemeEntryDefinition(402, "LimitErrorColor", "Limits")]
        [ThemeEntryDefinition(403, "LimitLineThickness", "Limits")]
        [ThemeEntryDefinition(404, "LimitLineStyle", "Limits")]
        [ThemeEntryDefinition(410, "XAxisAnnotationLineColor", "Annotations")]
        [ThemeEntryDefinition(411, "XAxisAnnotationLineThickness", "Annotations")]
        [ThemeEntryDefinition(412, "XAxisAnnotationLabelBackgroundColor", "Annotations")]
        [ThemeEntryDefinition(413, "XAxisAnnotationLabelColor", "Annotations")]
        [ThemeEntryDefinition(420, "YAxisAnnotationLineColor", "Annotations")]
        [ThemeEntryDefinition(421, "YAxisAnnotationLineThickness", "Annotations")]
        [ThemeEntryDefinition(422, "YAxisAnnotationLabelBackgroundColor", "Annotations")]
        [ThemeEntryDefinition(423, "YAxisAnnotationLabelColor", "Annotations")]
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
        /// Gets/sets the font size for title
        /// </summary>
        [DataMember(Name = "TitleFontSize")]
        [XmlElement("TitleFontSize")]
        public double? TitleFontSize { get; set; }

        /// <summary>
        /// Gets/sets the font size for labels
        /// </summary>
        [DataMember(Name = "LabelFontSize")]
        [XmlElement("LabelFontSize")]
        public double? LabelFontSize { get; set; }

        /// <summary>
        /// Gets/sets the font size for information label
        /// </summary>
        [DataMember(Name = "InformationLabelFontSize")]
        [XmlElement("InformationLabelFontSize")]
        public double? InformationLabelFontSize { get; set; }

        #region View item value settings

        /// <summary>
        /// Gets/sets the min x value in the graph
        /// </summary>
        [DataMember(Name = "Value_MinX")]
        [XmlElement("Value_MinX")]
        public double? Value_MinX { get; set; }

        /// <summary>
        /// Gets/sets the max x value in the graph
        /// </summary>
        [DataMember(Name = "Value_MaxX")]
        [XmlElement("Value_MaxX")]
        public double? Value_MaxX { get; set; }

        /// <summary>
        /// Gets/sets the min y value in the graph
        /// </summary>
        [DataMember(Name = "Value_MinY")]
        [XmlElement("Value_MinY")]
        public double? Value_MinY { get; set; }

        /// <summary>
        /// Gets/sets the max y value in the graph
        /// </summary>
        [DataMember(Name = "Value_MaxY")]
        [XmlElement("Value_MaxY")]
        public double? Value_MaxY { get; set; }

        #endregion
        /// <summary>
        /// Clones the settings
        /// </summary>
        public override ViewItemSettingBase Clone() =>
            new SpectrumViewItemSettings
            {
                SnapshotId = SnapshotId,
                Title = Title?.Clone(),
                Filter = Filter?.Clone(), 
                XAxisScale = XAxisScale?.Clone(), 
                YAxisScale = YAxisScale?.Clone(),
                ShowPrevious = ShowPrevious,
                PreviousN = PreviousN,
                ShowPointId = ShowPointId,
                Decimals = Decimals,
                DeltaDisplay = DeltaDisplay,
                DeltaYAxisScale = DeltaYAxisScale?.Clone(),
                DeltaTitle = DeltaTitle?.Clone(),
                DeltaDecimals = DeltaDecimals,
                ShowLegend = ShowLegend,
                Annotations = Annotations?.Clone(),
                ThemeOverrides = ThemeOverrides,
                TitleFontSize = TitleFontSize,
                LabelFontSize = LabelFontSize,
                InformationLabelFontSize = InformationLabelFontSize,
                Value_MaxX = Value_MaxX,
                Value_MaxY = Value_MaxY,
                Value_MinX = Value_MinX,
                Value_MinY = Value_MinY
            };

        /// <summary>
        /// The typed clone casts the base Clone result. That cast only holds while the override
        /// above keeps constructing a SpectrumViewItemSettings, so a subclass has to override Clone
        /// as well.
        /// </summary>
        SpectrumViewItemSettings ICloneable<SpectrumViewItemSettings>.Clone() => (SpectrumViewItemSettings)Clone();
    }
}
