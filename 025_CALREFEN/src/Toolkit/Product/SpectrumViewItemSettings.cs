/*
 * Holds the saved options for a spectrum view. These include titles, a filter, axis scales for the
 * main and delta plots, the previous-result display, legend and annotations, explicit axis value
 * limits, and a string of theme overrides. The DataMember and XmlElement attributes give each
 * property a fixed name for both DataContractSerializer and XmlSerializer. The ViewItemOption
 * attributes tag properties with flags such as IsGarmerioOnly, IsLiveOnly and IsInProcessOnly,
 * offered values, and an OnChange action. Clone yields a copy whose nested objects are cloned in
 * turn, and the typed ICloneable overload returns that same copy.
 */
using CALREFEN.Common;
using CALREFEN.Themeing;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.Product
{
   /// <summary>
   /// DataContractSerializer creates instances without running the constructor. The constructor
   /// defaults (the nested objects and Version) therefore apply only to objects built in code or by
   /// XmlSerializer, which calls the parameterless constructor. A nested object missing from a data
   /// contract payload stays null.
   /// </summary>
   [DataContract]
   public class SpectrumViewItemSettings : ViewItemSettingBase, IViewItemSettingWithSnapshot, ICloneable<SpectrumViewItemSettings>
   {
      /// <summary>
      /// Written into Version by the constructor, so every new instance carries this value,
      /// including every Clone result.
      /// </summary>
      public const int CurrentVersion = 5;

      /// <summary>
      /// Creates every nested option object up front so a new instance needs no null checks on
      /// them; ShowPrevious and ShowLegend start false and PreviousN at 0.
      /// </summary>
      public SpectrumViewItemSettings()
      {
         Title = new ChartTitle();
         Filter = new TrendFilter();
         XAxisScale = new AxisScale();
         YAxisScale = new AxisScale();
         DeltaTitle = new ChartTitle();
         DeltaYAxisScale = new AxisScale();
         Annotations = new Annotations();
         // These nulls equal the default for double?, so the four assignments leave the values as
         // they would be anyway.
         Value_MinX = null;
         Value_MaxX = null;
         Value_MinY = null;
         Value_MaxY = null;
         Version = CurrentVersion;
      }

      /// <summary>
      /// Nullable, so a view with no snapshot stores null; Guid is a value type, so Clone copies it
      /// in full.
      /// </summary>
      [DataMember(Name = "SnapshotId"), XmlElement("SnapshotId")]
      public Guid? SnapshotId { get; set; }

      [DataMember(Name = "Title"), XmlElement("Title"), ViewItemOption]
      public ChartTitle Title { get; set; }

      /// <summary>
      /// Tagged IsGarmerioOnly and IsLiveOnly, and a change carries the UpdateCalculationOptions
      /// action.
      /// </summary>
      [DataMember(Name = "Filter"), XmlElement("Filter"), ViewItemOption(IsGarmerioOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.UpdateCalculationOptions)]
      public TrendFilter Filter { get; set; }


      /// <summary>
      /// Carries two ViewItemOption attributes. The first is flagged IsGarmerioOnly; the second is
      /// flagged IsInProcessOnly and offers only the User and AutoMinMax scale modes. YAxisScale
      /// below uses the same pair.
      /// </summary>
      [DataMember(Name = "XAxisScale"), XmlElement("XAxisScale"), ViewItemOption(IsGarmerioOnly = true), ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[] { AxisScaleMode.User, AxisScaleMode.AutoMinMax })]
      public AxisScale XAxisScale { get; set; }

      [DataMember(Name = "YAxisScale"), XmlElement("YAxisScale"), ViewItemOption(IsGarmerioOnly = true), ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[] { AxisScaleMode.User, AxisScaleMode.AutoMinMax })]
      public AxisScale YAxisScale { get; set; }

      [DataMember(Name = "ShowPrevious"), XmlElement("ShowPrevious"), ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.UpdateCalculationOptions,
         HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowPrevious_Spectrum")]
      public bool ShowPrevious { get; set; }

      /// <summary>
      /// The offered counts run from 0 through 10 one by one, then from 15 to 50 in steps of five,
      /// 19 values in all; the setter itself accepts any int.
      /// </summary>
      [DataMember(Name = "PreviousN"), XmlElement("PreviousN"), ViewItemOption(IsInProcessOnly = true, IsLiveOnly = true, OnChange = ViewItemOptionOnChange.UpdateCalculationOptions, AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 15, 20, 25, 30, 35, 40, 45, 50 })]
      public int PreviousN { get; set; }

      [DataMember(Name = "DeltaDisplay"), XmlElement("DeltaDisplay"), ViewItemOption(IsGarmerioOnly = true)]
      public SpectrumDeltaDisplay DeltaDisplay { get; set; }

      /// <summary>
      /// Scales the delta plot separately from YAxisScale, offering the same two modes.
      /// </summary>
      [DataMember(Name = "DeltaYAxisScale"), XmlElement("DeltaYAxisScale"), ViewItemOption(IsGarmerioOnly = true, AvailableValues = new object[] { AxisScaleMode.User, AxisScaleMode.AutoMinMax })]
      public AxisScale DeltaYAxisScale { get; set; }

      [DataMember(Name = "DeltaTitle"), XmlElement("DeltaTitle"), ViewItemOption(IsGarmerioOnly = true)]
      public ChartTitle DeltaTitle { get; set; }

      [DataMember(Name = "ShowLegend"), XmlElement("ShowLegend"), ViewItemOption]
      public bool ShowLegend { get; set; }

      [DataMember(Name = "Annotations"), XmlElement("Annotations"), ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.UpdateCalculationOptions)]
      public Annotations Annotations { get; set; }

      /// <summary>
      /// Attaches the theme entries this view exposes to ThemeOverrides. Each ThemeEntryDefinition
      /// gives an id and an entry name, and every entry after the first six also gives a group
      /// name. Only DeltaRelativeHeight (0.1 to 100.0) and LegendMarkerSize (0.0 to 100.0) declare
      /// a Double editor with bounds.
      /// </summary>
      [ThemeEntryDefinition(0, "TitleFontSize"),
       ThemeEntryDefinition(1, "LabelFontSize"),
       ThemeEntryDefinition(2, "LegendFontSize"),
       ThemeEntryDefinition(3, "InformationLabelFontSize"),
       ThemeEntryDefinition(5, "XAxisAnnotationLabelFontSize"),
       ThemeEntryDefinition(6, "YAxisAnnotationLabelFontSize"),
       // Results
       ThemeEntryDefinition(100, "Result00Color", "Results"),
       ThemeEntryDefinition(101, "Result00LineThickness", "Results"),
       ThemeEntryDefinition(102, "Result01Color", "Results"),
       ThemeEntryDefinition(103, "Result01LineThickness", "Results"),
       ThemeEntryDefinition(104, "Result02Color", "Results"),
       ThemeEntryDefinition(105, "Result02LineThickness", "Results"),
       ThemeEntryDefinition(106, "Result03Color", "Results"),
       ThemeEntryDefinition(107, "Result03LineThickness", "Results"),
       ThemeEntryDefinition(108, "Result04Color", "Results"),
       ThemeEntryDefinition(109, "Result04LineThickness", "Results"),
       ThemeEntryDefinition(110, "Result05Color", "Results"),
       ThemeEntryDefinition(111, "Result05LineThickness", "Results"),
       ThemeEntryDefinition(112, "Result06Color", "Results"),
       ThemeEntryDefinition(113, "Result06LineThickness", "Results"),
       ThemeEntryDefinition(114, "Result07Color", "Results"),
       ThemeEntryDefinition(115, "Result07LineThickness", "Results"),
       ThemeEntryDefinition(116, "Result08Color", "Results"),
       ThemeEntryDefinition(117, "Result08LineThickness", "Results"),
       ThemeEntryDefinition(118, "Result09Color", "Results"),
       ThemeEntryDefinition(119, "Result09LineThickness", "Results"),
       ThemeEntryDefinition(120, "PreviousOpacity", "Results"),
       // Snapshot
       ThemeEntryDefinition(200, "SnapshotColor", "Snapshot"),
       ThemeEntryDefinition(201, "SnapshotLineThickness", "Snapshot"),
       // Delta
       ThemeEntryDefinition(300, "DeltaRelativeHeight", "DeltaDisplay", ThemeEntryEditorType.Double, MinValue = 0.1, MaxValue = 100.0),
       ThemeEntryDefinition(301, "DeltaZeroLineThickness", "DeltaDisplay"),
       ThemeEntryDefinition(302, "DeltaPreviousZeroLineColor", "DeltaDisplay"),
       ThemeEntryDefinition(303, "DeltaNominalZeroLineColor", "DeltaDisplay"),
       ThemeEntryDefinition(304, "DeltaSnapshotZeroLineColor", "DeltaDisplay"),
       ThemeEntryDefinition(305, "DeltaBandPositiveFillColor", "DeltaDisplay"),
       ThemeEntryDefinition(306, "DeltaBandNegativeFillColor", "DeltaDisplay"),
       // Limits
       ThemeEntryDefinition(400, "LimitNominalColor", "Limits"),
       ThemeEntryDefinition(401, "LimitWarningColor", "Limits"),
       ThemeEntryDefinition(402, "LimitErrorColor", "Limits"),
       ThemeEntryDefinition(403, "LimitLineThickness", "Limits"),
       ThemeEntryDefinition(404, "LimitLineStyle", "Limits"),
       // Annotations
       ThemeEntryDefinition(410, "XAxisAnnotationLineColor", "Annotations"),
       ThemeEntryDefinition(411, "XAxisAnnotationLineThickness", "Annotations"),
       ThemeEntryDefinition(412, "XAxisAnnotationLabelBackgroundColor", "Annotations"),
       ThemeEntryDefinition(413, "XAxisAnnotationLabelColor", "Annotations"),
       ThemeEntryDefinition(420, "YAxisAnnotationLineColor", "Annotations"),
       ThemeEntryDefinition(421, "YAxisAnnotationLineThickness", "Annotations"),
       ThemeEntryDefinition(422, "YAxisAnnotationLabelBackgroundColor", "Annotations"),
       ThemeEntryDefinition(423, "YAxisAnnotationLabelColor", "Annotations"),
       // Legend
       ThemeEntryDefinition(500, "LegendColor", "Legend"),
       ThemeEntryDefinition(501, "LegendBackgroundColor", "Legend"),
       ThemeEntryDefinition(502, "LegendMarkerSize", "Legend", ThemeEntryEditorType.Double, MinValue = 0.0, MaxValue = 100.0),
       // Other
       ThemeEntryDefinition(600, "BackgroundColor", "Other"),
       ThemeEntryDefinition(601, "GridLineColor", "Other"),
       ThemeEntryDefinition(602, "AxisColor", "Other"),
       ThemeEntryDefinition(603, "LabelColor", "Other"),
       ThemeEntryDefinition(604, "TitleColor", "Other"),
       ThemeEntryDefinition(605, "TitleBackgroundColor", "Other"),
       ThemeEntryDefinition(606, "InformationLabelColor", "Other"),
       ThemeEntryDefinition(607, "InformationLabelBackgroundColor", "Other"),
       ThemeEntryDefinition(610, "RubberBandFillColor", "Other"),
       ThemeEntryDefinition(611, "RubberBandStrokeColor", "Other"),
       // Border and margins
       ThemeEntryDefinition(700, "BorderThickness", "BordersAndMargins"),
       ThemeEntryDefinition(701, "BorderColor", "BordersAndMargins"),
       ThemeEntryDefinition(702, "ViewItemMargin", "BordersAndMargins"),
       // Overrides
       DataMember(Name = "ThemeOverrides"), XmlElement("ThemeOverrides")]
      public string ThemeOverrides { get; set; }

      /// <summary>
      /// The font sizes carry no ViewItemOption attribute, only serialization names; null means no
      /// value stored.
      /// </summary>
      [DataMember(Name = "TitleFontSize"), XmlElement("TitleFontSize")]
      public double? TitleFontSize { get; set; }

      [DataMember(Name = "LabelFontSize"), XmlElement("LabelFontSize")]
      public double? LabelFontSize { get; set; }

      [DataMember(Name = "InformationLabelFontSize"), XmlElement("InformationLabelFontSize")]
      public double? InformationLabelFontSize { get; set; }

      /// <summary>
      /// The four explicit axis limits are nullable and start null.
      /// </summary>
      [DataMember(Name = "Value_MinX"), XmlElement("Value_MinX")]
      public double? Value_MinX { get; set; }
      [DataMember(Name = "Value_MaxX"), XmlElement("Value_MaxX")]
      public double? Value_MaxX { get; set; }
      [DataMember(Name = "Value_MinY"), XmlElement("Value_MinY")]
      public double? Value_MinY { get; set; }
      [DataMember(Name = "Value_MaxY"), XmlElement("Value_MaxY")]
      public double? Value_MaxY { get; set; }

      /// <summary>
      /// Builds a new instance and copies every member declared in this class. The nested objects
      /// go through their own Clone with ?. so a null stays null, replacing the ones the
      /// constructor created. The remaining members are assigned directly. Version is not copied;
      /// the copy gets CurrentVersion from its constructor.
      /// </summary>
      public override ViewItemSettingBase Clone()
      {
         return new SpectrumViewItemSettings()
         {
            SnapshotId = SnapshotId,
            Title = Title?.Clone(),
            Filter = Filter?.Clone(),
            XAxisScale = XAxisScale?.Clone(),
            YAxisScale = YAxisScale?.Clone(),
            ShowPrevious = ShowPrevious,
            PreviousN = PreviousN,
            DeltaDisplay = DeltaDisplay,
            DeltaYAxisScale = DeltaYAxisScale?.Clone(),
            DeltaTitle = DeltaTitle?.Clone(),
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
      }
      /// <summary>
      /// Explicit implementation, so this typed Clone is reached only through
      /// ICloneable&lt;SpectrumViewItemSettings&gt;; the cast holds because the override above
      /// always creates this class.
      /// </summary>
      SpectrumViewItemSettings ICloneable<SpectrumViewItemSettings>.Clone()
      {
         return (SpectrumViewItemSettings)Clone();
      }
   }
}
