/*
 * Holds the options of a bar cross-section view item, each exposed as a ViewItemOption and
 * serialized under a fixed name for both DataContract and XML. Some options, such as Chaining,
 * ValueKind and Filter, are flagged with OnChange = GetData; the remaining display options carry
 * no OnChange flag. ThemeOverrides is a single string whose allowed entries are listed by
 * ThemeEntryDefinition attributes. Clone builds a full copy, which is also reached through the
 * typed ICloneable interface.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;
using Theming = CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product {
	[DataContract]
	public class BarCrossSectionViewItemSettings : ViewItemSettingBase, ICloneable<BarCrossSectionViewItemSettings> {
		/// <summary>
		/// The DataMember and XmlElement names fix the serialized names, so renaming the C#
		/// property alone leaves stored data readable.
		/// </summary>
		[ViewItemOption]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		public ChartTitle Title { get; set; } = new ChartTitle();

		/// <summary>
		/// Changes to this option are flagged with GetData.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
		[DataMember(Name = "Chaining")]
		[XmlElement("Chaining")]
		public CrossSectionChaining Chaining { get; set; }
		/// <summary>
		/// BabelKey supplies a specific label key instead of one derived from the property.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, BabelKey = "ViewItemOptionLabel_CrossSectionValueKind")]
		[DataMember(Name = "ValueKind")]
		[XmlElement("ValueKind")]
		public CrossSectionValueKind ValueKind { get; set; }
		/// <summary>
		/// This starts as a fresh TrendFilter, so it is non-null unless set to null.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
		[DataMember(Name = "Filter")]
		[XmlElement("Filter")]
		public TrendFilter Filter { get; set; } = new TrendFilter();
		/// <summary>
		/// This option is marked IsLiveOnly.
		/// </summary>
		[ViewItemOption(IsLiveOnly = true)]
		[DataMember(Name = "ResultMappingMode")]
		[XmlElement("ResultMappingMode")]
		public LoadResultMappingMode ResultMappingMode { get; set; }
		[ViewItemOption]
		[DataMember(Name = "XAxis")]
		[XmlElement("XAxis")]
		public CrossSectionXAxis XAxis { get; set; }
		[ViewItemOption]
		[DataMember(Name = "FlipX")]
		[XmlElement("FlipX")]
		public bool FlipX { get; set; }
		[ViewItemOption]
		[DataMember(Name = "PointsExpected")]
		[XmlElement("PointsExpected")]
		public ExpectedMeasurementPoints PointsExpected { get; set; } = new ExpectedMeasurementPoints();

		/// <summary>
		/// The Y axis defaults to ScaleToLimits over -1.0 to 1.0.
		/// </summary>
		[ViewItemOption]
		[DataMember(Name = "YAxisScale")]
		[XmlElement("YAxisScale")]
		public AxisScale YAxisScale { get; set; } = new AxisScale(AxisScaleMode.ScaleToLimits, -1.0, 1.0);
		/// <summary>
		/// This is the only option that supplies its own description key through BabelDescription.
		/// </summary>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, HasDescription = true, BabelDescription = "ViewItemOptionDescription_ShowPrevious_CrossSection")]
		[DataMember(Name = "ShowPrevious")]
		[XmlElement("ShowPrevious")]
		public bool ShowPrevious { get; set; } = true;
		[ViewItemOption]
		[DataMember(Name = "ShowUnitId")]
		[XmlElement("ShowUnitId")]
		public bool ShowUnitId { get; set; } = true;
		[ViewItemOption]
		[DataMember(Name = "ShowValues")]
		[XmlElement("ShowValues")]
		public bool ShowValues { get; set; } = true;
		[ViewItemOption]
		[DataMember(Name = "ShowPositions")]
		[XmlElement("ShowPositions")]
		public bool ShowPositions { get; set; } = true;
		[ViewItemOption]
		[DataMember(Name = "ShowLimitValues")]
		[XmlElement("ShowLimitValues")]
		public bool ShowLimitValues { get; set; } = true;
		/// <summary>
		/// This carries a description without a custom key.
		/// </summary>
		[ViewItemOption(HasDescription = true)]
		[DataMember(Name = "ColorizeBarsByTolerance")]
		[XmlElement("ColorizeBarsByTolerance")]
		public bool ColorizeBarsByTolerance { get; set; } = true;
		/// <summary>
		/// The offered choices are the integers 0 to 10, and the default is 2.
		/// </summary>
		[ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
		[DataMember(Name = "Decimals")]
		[XmlElement("Decimals")]
		public int Decimals { get; set; } = 2;

		/// <summary>
		/// Each ThemeEntryDefinition pairs a distinct numeric id with a Theme member name and,
		/// apart from the first five font sizes, a group name. The ids fall into blocks: 100–119
		/// and 160–162 for Bars, 150–159 for Results, 200–204 for Limits, 300–310 for Other, and
		/// 400–419 for BordersAndMargins. A new entry needs an id not already used here.
		/// </summary>
		[ThemeEntryDefinition(0, nameof(Theming.Theme.TitleFontSize))]
		[ThemeEntryDefinition(1, nameof(Theming.Theme.InformationLabelFontSize))]
		[ThemeEntryDefinition(2, nameof(Theming.Theme.ValueFontSize))]
		[ThemeEntryDefinition(3, nameof(Theming.Theme.PositionFontSize))]
		[ThemeEntryDefinition(4, nameof(Theming.Theme.LimitValueFontSize))]
		[ThemeEntryDefinition(100, nameof(Theming.Theme.UnknownBarColor), "Bars")]
		[ThemeEntryDefinition(101, nameof(Theming.Theme.UnknownBarSize), "Bars")]
		[ThemeEntryDefinition(102, nameof(Theming.Theme.InvalidBarColor), "Bars")]
		[ThemeEntryDefinition(103, nameof(Theming.Theme.InvalidBarSize), "Bars")]
		[ThemeEntryDefinition(104, nameof(Theming.Theme.NormalBarColor), "Bars")]
		[ThemeEntryDefinition(105, nameof(Theming.Theme.NormalBarSize), "Bars")]
		[ThemeEntryDefinition(106, nameof(Theming.Theme.WarningBarColor), "Bars")]
		[ThemeEntryDefinition(107, nameof(Theming.Theme.WarningBarSize), "Bars")]
		[ThemeEntryDefinition(108, nameof(Theming.Theme.ErrorBarColor), "Bars")]
		[ThemeEntryDefinition(109, nameof(Theming.Theme.ErrorBarSize), "Bars")]
		[ThemeEntryDefinition(110, nameof(Theming.Theme.PreviousUnknownBarColor), "Bars")]
		[ThemeEntryDefinition(111, nameof(Theming.Theme.PreviousUnknownBarSize), "Bars")]
		[ThemeEntryDefinition(112, nameof(Theming.Theme.PreviousInvalidBarColor), "Bars")]
		[ThemeEntryDefinition(113, nameof(Theming.Theme.PreviousInvalidBarSize), "Bars")]
		[ThemeEntryDefinition(114, nameof(Theming.Theme.PreviousNormalBarColor), "Bars")]
		[ThemeEntryDefinition(115, nameof(Theming.Theme.PreviousNormalBarSize), "Bars")]
		[ThemeEntryDefinition(116, nameof(Theming.Theme.PreviousWarningBarColor), "Bars")]
		[ThemeEntryDefinition(117, nameof(Theming.Theme.PreviousWarningBarSize), "Bars")]
		[ThemeEntryDefinition(118, nameof(Theming.Theme.PreviousErrorBarColor), "Bars")]
		[ThemeEntryDefinition(119, nameof(Theming.Theme.PreviousErrorBarSize), "Bars")]
		[ThemeEntryDefinition(150, nameof(Theming.Theme.Result00Color), "Results")]
		[ThemeEntryDefinition(151, nameof(Theming.Theme.Result01Color), "Results")]
		[ThemeEntryDefinition(152, nameof(Theming.Theme.Result02Color), "Results")]
		[ThemeEntryDefinition(153, nameof(Theming.Theme.Result03Color), "Results")]
		[ThemeEntryDefinition(154, nameof(Theming.Theme.Result04Color), "Results")]
		[ThemeEntryDefinition(155, nameof(Theming.Theme.Result05Color), "Results")]
		[ThemeEntryDefinition(156, nameof(Theming.Theme.Result06Color), "Results")]
		[ThemeEntryDefinition(157, nameof(Theming.Theme.Result07Color), "Results")]
		[ThemeEntryDefinition(158, nameof(Theming.Theme.Result08Color), "Results")]
		[ThemeEntryDefinition(159, nameof(Theming.Theme.Result09Color), "Results")]
		[ThemeEntryDefinition(160, nameof(Theming.Theme.BarSize), "Bars")]
		[ThemeEntryDefinition(161, nameof(Theming.Theme.PreviousBarSize), "Bars")]
		[ThemeEntryDefinition(162, nameof(Theming.Theme.PreviousOpacity), "Bars")]
		[ThemeEntryDefinition(200, nameof(Theming.Theme.LimitNominalColor), "Limits")]
		[ThemeEntryDefinition(201, nameof(Theming.Theme.LimitWarningColor), "Limits")]
		[ThemeEntryDefinition(202, nameof(Theming.Theme.LimitErrorColor), "Limits")]
		[ThemeEntryDefinition(203, nameof(Theming.Theme.LimitLineThickness), "Limits")]
		[ThemeEntryDefinition(204, nameof(Theming.Theme.LimitLineStyle), "Limits")]
		[ThemeEntryDefinition(300, nameof(Theming.Theme.BackgroundColor), "Other")]
		[ThemeEntryDefinition(301, nameof(Theming.Theme.TitleColor), "Other")]
		[ThemeEntryDefinition(302, nameof(Theming.Theme.TitleBackgroundColor), "Other")]
		[ThemeEntryDefinition(303, nameof(Theming.Theme.InformationLabelColor), "Other")]
		[ThemeEntryDefinition(304, nameof(Theming.Theme.InformationLabelBackgroundColor), "Other")]
		[ThemeEntryDefinition(305, nameof(Theming.Theme.ValueColor), "Other")]
		[ThemeEntryDefinition(306, nameof(Theming.Theme.ValueBackgroundColor), "Other")]
		[ThemeEntryDefinition(307, nameof(Theming.Theme.PositionColor), "Other")]
		[ThemeEntryDefinition(308, nameof(Theming.Theme.PositionBackgroundColor), "Other")]
		[ThemeEntryDefinition(309, nameof(Theming.Theme.LimitValueColor), "Other")]
		[ThemeEntryDefinition(310, nameof(Theming.Theme.LimitValueBackgroundColor), "Other")]
		[ThemeEntryDefinition(400, nameof(Theming.Theme.BorderThickness), "BordersAndMargins")]
		[ThemeEntryDefinition(401, nameof(Theming.Theme.BorderColor), "BordersAndMargins")]
		[ThemeEntryDefinition(402, nameof(Theming.Theme.ViewItemMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(403, nameof(Theming.Theme.YAxisMinWidth), "BordersAndMargins")]
		[ThemeEntryDefinition(404, nameof(Theming.Theme.LimitGraphsMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(405, nameof(Theming.Theme.BarGraphsMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(406, nameof(Theming.Theme.VerticalGraphsSpacing), "BordersAndMargins")]
		[ThemeEntryDefinition(407, nameof(Theming.Theme.TitleMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(408, nameof(Theming.Theme.TitlePadding), "BordersAndMargins")]
		[ThemeEntryDefinition(409, nameof(Theming.Theme.InformationLabelMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(410, nameof(Theming.Theme.InformationLabelPadding), "BordersAndMargins")]
		[ThemeEntryDefinition(411, nameof(Theming.Theme.ValueMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(412, nameof(Theming.Theme.ValuePadding), "BordersAndMargins")]
		[ThemeEntryDefinition(413, nameof(Theming.Theme.ValuesPositionMode), "BordersAndMargins")]
		[ThemeEntryDefinition(414, nameof(Theming.Theme.ValuesRelativePosition), "BordersAndMargins")]
		[ThemeEntryDefinition(415, nameof(Theming.Theme.ValuesAbsoluteOffset), "BordersAndMargins")]
		[ThemeEntryDefinition(416, nameof(Theming.Theme.PositionMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(417, nameof(Theming.Theme.PositionPadding), "BordersAndMargins")]
		[ThemeEntryDefinition(418, nameof(Theming.Theme.LimitValueMargin), "BordersAndMargins")]
		[ThemeEntryDefinition(419, nameof(Theming.Theme.LimitValuePadding), "BordersAndMargins")]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string ThemeOverrides { get; set; }

		/// <summary>
		/// Reference-typed options are copied through their own Clone, and a null option stays null
		/// through the ?. call. Other values are assigned directly. A property left out of this
		/// initializer would silently take its declared default in the copy; for example,
		/// ShowValues would come back as true.
		/// </summary>
		public override ViewItemSettingBase Clone() {
			return new BarCrossSectionViewItemSettings {
				Title = Title?.Clone(),
				Chaining = Chaining,
				ValueKind = ValueKind,
				Filter = Filter?.Clone(),
				ResultMappingMode = ResultMappingMode,
				XAxis = XAxis,
				FlipX = FlipX,
				PointsExpected = PointsExpected?.Clone(),
				YAxisScale = YAxisScale?.Clone(),
				ShowPrevious = ShowPrevious,
				ShowUnitId = ShowUnitId,
				ShowValues = ShowValues,
				ShowPositions = ShowPositions,
				ShowLimitValues = ShowLimitValues,
				ColorizeBarsByTolerance = ColorizeBarsByTolerance,
				Decimals = Decimals,
				ThemeOverrides = ThemeOverrides,
			};
		}

		/// <summary>
		/// The typed interface delegates to the override and casts the result back. The cast holds
		/// because the override always constructs this type.
		/// </summary>
		BarCrossSectionViewItemSettings ICloneable<BarCrossSectionViewItemSettings>.Clone() {
			return (BarCrossSectionViewItemSettings)Clone();
		}
	}
}
