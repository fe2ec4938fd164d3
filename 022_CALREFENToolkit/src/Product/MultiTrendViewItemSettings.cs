/*
 * Holds the options of a multi-trend chart view item and copies them. Each option is a property
 * serialized under its own name through both DataMember and XmlElement. ViewItemOption attributes
 * on each option set where it is offered, which values it allows and whether a change asks for
 * GetData. The ThemeOverrides string carries numbered ChartStyles entries: 0 and 1 for font sizes,
 * then result series in pairs where ResultNN gets 100 + 2×NN for color and the next number for
 * thickness (Result07: 114 and 115), then 200s points, 220s markers, 300s limits, 400s legend,
 * 500s other, 600s borders and margins.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product.Theming;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Under DataContract only members marked DataMember are serialized, and the data-contract
    /// serializer builds instances without running the constructor or property initializers, so
    /// members absent from stored data stay null or zero. Every serialized name is taken with
    /// nameof, so renaming a property also renames its element in both data-contract and XML
    /// output, and stored settings under the old name no longer bind to it.
    /// </summary>
    [DataContract]
    public class MultiTrendViewItemSettings : ViewItemSettingBase, ICloneable<MultiTrendViewItemSettings>
    {
        /// <summary>
        /// Starts the four object-valued settings as new default instances, so a freshly built or
        /// XML-deserialized object begins with them non-null; Clone below replaces all four right
        /// after this runs.
        /// </summary>
        public MultiTrendViewItemSettings()
        {
            Title = new ChartTitle();
            Duration = new TrendDuration();
            Filter = new TrendFilter();
            YAxisScale = new AxisScale();
        }

        [ViewItemOption]
        [DataMember(Name = nameof(Title))]
        [XmlElement(nameof(Title))]
        public ChartTitle Title { get; set; }

        /// <summary>
        /// ShowLegend, ShowPoints and ShowInvalidOrUnsafeMarkers use a bare ViewItemOption with no
        /// flags, no value list and no OnChange action.
        /// </summary>
        [ViewItemOption]
        [DataMember(Name = nameof(ShowLegend))]
        [XmlElement(nameof(ShowLegend))]
        public bool ShowLegend { get; set; }

        /// <summary>
        /// Duration has three ViewItemOption entries with different flag sets. The IsLiveOnly one
        /// gives no AvailableValues, while the IsHistoryOnly and IsInProcessOnly ones limit the
        /// mode to Default, Count or Time. All three request GetData on change.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true,IsLiveOnly = true,OnChange = ViewItemOptionOnChange.GetData)]
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true,
            OnChange = ViewItemOptionOnChange.GetData,AvailableValues = new object[]{TrendDurationMode.Default,TrendDurationMode.Count,TrendDurationMode.Time})]
        [ViewItemOption(IsInProcessOnly = true,AvailableValues = new object[] { TrendDurationMode.Default, TrendDurationMode.Count, TrendDurationMode.Time},OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(Duration))]
        [XmlElement(nameof(Duration))]
        public TrendDuration Duration { get; set; }

        /// <summary>
        /// Together with XAxisPositionDecimals, this is the only option here that names its own
        /// BabelKey string; a change requests GetData.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true,OnChange = ViewItemOptionOnChange.GetData,BabelKey = "ViewItemOptionLabel_TrendXAxisLabelMode")]
        [DataMember(Name = nameof(XAxisLabelMode))]
        [XmlElement(nameof(XAxisLabelMode))]
        public TrendXAxisLabelMode XAxisLabelMode { get; set; }

        /// <summary>
        /// Offers 0 to 3 as choices; with no initializer a new instance starts at 0, which is one
        /// of them. Unlike XAxisLabelMode it declares no OnChange.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true,AvailableValues = new object[]{0,1,2,3},BabelKey = "ViewItemOptionLabel_TrendXAxisPositionDecimals")]
        [DataMember(Name = nameof(XAxisPositionDecimals))]
        [XmlElement(nameof(XAxisPositionDecimals))]
        public int XAxisPositionDecimals { get; set; }

        /// <summary>
        /// Filter, like Duration, Title and YAxisScale, is object-valued, so Clone copies it
        /// through its own Clone rather than sharing the reference.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true,OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(Filter))]
        [XmlElement(nameof(Filter))]
        public TrendFilter Filter { get; set; }

        /// <summary>
        /// Two entries: the IsGarmerioOnly one lists no values, and the IsInProcessOnly one narrows
        /// the scale mode to ScaleToMaximum or ScaleManual. Neither declares OnChange, unlike
        /// Duration and Filter.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true)]
        [ViewItemOption(IsInProcessOnly = true, AvailableValues = new object[] { AxisScaleMode.ScaleToMaximum, AxisScaleMode.ScaleManual })]
        [DataMember(Name = nameof(YAxisScale))]
        [XmlElement(nameof(YAxisScale))]
        public AxisScale YAxisScale { get; set; }

        /// <summary>
        /// StackTrends and GroupByResultName carry none of the Is...Only flags, only a GetData
        /// request on change.
        /// </summary>
        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(StackTrends))]
        [XmlElement(nameof(StackTrends))]
        public bool StackTrends { get; set; }

        [ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(GroupByResultName))]
        [XmlElement(nameof(GroupByResultName))]
        public bool GroupByResultName { get; set; }

        /// <summary>
        /// A GetData option offered only under the IsGarmerioOnly flag, like XAxisLabelMode and
        /// Filter.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(ShowGapsBetweenLoads))]
        [XmlElement(nameof(ShowGapsBetweenLoads))]
        public bool ShowGapsBetweenLoads { get; set; }

        [ViewItemOption]
        [DataMember(Name = nameof(ShowPoints))]
        [XmlElement(nameof(ShowPoints))]
        public bool ShowPoints { get; set; }

        [ViewItemOption]
        [DataMember(Name = nameof(ShowInvalidOrUnsafeMarkers))]
        [XmlElement(nameof(ShowInvalidOrUnsafeMarkers))]
        public bool ShowInvalidOrUnsafeMarkers { get; set; }

        /// <summary>
        /// Shares the pairing of IsGarmerioOnly and IsHistoryOnly only with Duration's second
        /// entry; a change requests GetData.
        /// </summary>
        [ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
        [DataMember(Name = nameof(TimeAxisSyncMode))]
        [XmlElement(nameof(TimeAxisSyncMode))]
        public TimeAxisSyncMode TimeAxisSyncMode { get; set; }

        /// <summary>
        /// Defaults to 2 through the property initializer, within the offered range 0 to 10.
        /// Data-contract deserialization skips that initializer, so a stored object lacking
        /// Decimals reads as 0.
        /// </summary>
        [ViewItemOption(AvailableValues = new object[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 })]
        [DataMember(Name = nameof(Decimals))]
        [XmlElement(nameof(Decimals))]
        public int Decimals { get; set; } = 2;

        //Settings Overrides
        [ThemeEntryDefinition(0, nameof(ChartStyles.TitleFontSize))]
        [ThemeEntryDefinition(1, nameof(ChartStyles.LabelFontSize))]
        #region Result00
        [ThemeEntryDefinition(100, nameof(ChartStyles.Result00Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(101, nameof(ChartStyles.Result00LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result01
        [ThemeEntryDefinition(102, nameof(ChartStyles.Result01Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(103, nameof(ChartStyles.Result01LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result02
        [ThemeEntryDefinition(104, nameof(ChartStyles.Result02Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(105, nameof(ChartStyles.Result02LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result03
        [ThemeEntryDefinition(106, nameof(ChartStyles.Result03Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(107, nameof(ChartStyles.Result03LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result04
        [ThemeEntryDefinition(108, nameof(ChartStyles.Result04Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(109, nameof(ChartStyles.Result04LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result05
        [ThemeEntryDefinition(110, nameof(ChartStyles.Result05Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(111, nameof(ChartStyles.Result05LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result06
        [ThemeEntryDefinition(112, nameof(ChartStyles.Result06Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(113, nameof(ChartStyles.Result06LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result07
        [ThemeEntryDefinition(114, nameof(ChartStyles.Result07Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(115, nameof(ChartStyles.Result07LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result08
        [ThemeEntryDefinition(116, nameof(ChartStyles.Result08Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(117, nameof(ChartStyles.Result08LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result09
        [ThemeEntryDefinition(118, nameof(ChartStyles.Result09Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(119, nameof(ChartStyles.Result09LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result10
        [ThemeEntryDefinition(120, nameof(ChartStyles.Result10Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(121, nameof(ChartStyles.Result10LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result11
        [ThemeEntryDefinition(122, nameof(ChartStyles.Result11Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(123, nameof(ChartStyles.Result11LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result12
        [ThemeEntryDefinition(124, nameof(ChartStyles.Result12Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(125, nameof(ChartStyles.Result12LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result13
        [ThemeEntryDefinition(126, nameof(ChartStyles.Result13Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(127, nameof(ChartStyles.Result13LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result14
        [ThemeEntryDefinition(128, nameof(ChartStyles.Result14Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(129, nameof(ChartStyles.Result14LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result15
        [ThemeEntryDefinition(130, nameof(ChartStyles.Result15Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(131, nameof(ChartStyles.Result15LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result16
        [ThemeEntryDefinition(132, nameof(ChartStyles.Result16Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(133, nameof(ChartStyles.Result16LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result17
        [ThemeEntryDefinition(134, nameof(ChartStyles.Result17Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(135, nameof(ChartStyles.Result17LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result18
        [ThemeEntryDefinition(136, nameof(ChartStyles.Result18Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(137, nameof(ChartStyles.Result18LineThickness), ThemingUtility.Results)]
        #endregion
        #region Result19
        [ThemeEntryDefinition(138, nameof(ChartStyles.Result19Color), ThemingUtility.Results)]
        [ThemeEntryDefinition(139, nameof(ChartStyles.Result19LineThickness), ThemingUtility.Results)]
        #endregion

        #region Points
        [ThemeEntryDefinition(200, nameof(ChartStyles.UnknownPointColor), ThemingUtility.Points)]
        [ThemeEntryDefinition(201, nameof(ChartStyles.UnknownPointSize), ThemingUtility.Points)]
        [ThemeEntryDefinition(202, nameof(ChartStyles.InvalidPointColor), ThemingUtility.Points)]
        [ThemeEntryDefinition(203, nameof(ChartStyles.InvalidPointSize), ThemingUtility.Points)]
        [ThemeEntryDefinition(204, nameof(ChartStyles.NormalPointColor), ThemingUtility.Points)]
        [ThemeEntryDefinition(205, nameof(ChartStyles.NormalPointSize), ThemingUtility.Points)]
        [ThemeEntryDefinition(206, nameof(ChartStyles.WarningPointColor), ThemingUtility.Points)]
        [ThemeEntryDefinition(207, nameof(ChartStyles.WarningPointSize), ThemingUtility.Points)]
        [ThemeEntryDefinition(208, nameof(ChartStyles.ErrorPointColor), ThemingUtility.Points)]
        [ThemeEntryDefinition(209, nameof(ChartStyles.ErrorPointSize), ThemingUtility.Points)]
        #endregion

        #region Markers
        [ThemeEntryDefinition(220, nameof(ChartStyles.UnsafeMarkerLineColor), ThemingUtility.Markers)]
        [ThemeEntryDefinition(221, nameof(ChartStyles.UnsafeMarkerLineThickness), ThemingUtility.Markers)]
        [ThemeEntryDefinition(222, nameof(ChartStyles.UnsafeMarkerLineStyle), ThemingUtility.Markers)]
        [ThemeEntryDefinition(223, nameof(ChartStyles.InvalidMarkerLineColor), ThemingUtility.Markers)]
        [ThemeEntryDefinition(224, nameof(ChartStyles.InvalidMarkerLineThickness), ThemingUtility.Markers)]
        [ThemeEntryDefinition(225, nameof(ChartStyles.InvalidMarkerLineStyle), ThemingUtility.Markers)]
        #endregion

        #region Limits
        [ThemeEntryDefinition(300, nameof(ChartStyles.LimitNominalColor), ThemingUtility.Limits)]
        [ThemeEntryDefinition(301, nameof(ChartStyles.LimitWarningColor), ThemingUtility.Limits)]
        [ThemeEntryDefinition(302, nameof(ChartStyles.LimitErrorColor), ThemingUtility.Limits)]
        [ThemeEntryDefinition(303, nameof(ChartStyles.LimitLineThickness), ThemingUtility.Limits)]
        [ThemeEntryDefinition(304, nameof(ChartStyles.LimitLineStyle), ThemingUtility.Limits)]
        #endregion

        #region Legend
        [ThemeEntryDefinition(400, nameof(ChartStyles.LegendColor), ThemingUtility.Legend)]
        [ThemeEntryDefinition(401, nameof(ChartStyles.LegendBackgroundColor), ThemingUtility.Legend)]
        [ThemeEntryDefinition(402, nameof(ChartStyles.LegendMarkerSize), ThemingUtility.Legend, ThemeEntryEditorType.Double, MinValue = 0, MaxValue = 100)]
        #endregion

        #region Other
        [ThemeEntryDefinition(500, nameof(ChartStyles.BackgroundColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(501, nameof(ChartStyles.GridLineColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(502, nameof(ChartStyles.AxisColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(503, nameof(ChartStyles.LabelColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(504, nameof(ChartStyles.TitleColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(505, nameof(ChartStyles.TitleBackgroundColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(506, nameof(ChartStyles.RubberBandFillColor), ThemingUtility.Other)]
        [ThemeEntryDefinition(507, nameof(ChartStyles.RubberBandStrokeColor), ThemingUtility.Other)]
        #endregion

        #region BordersAndMargins
        [ThemeEntryDefinition(600, nameof(ChartStyles.BorderThickness), ThemingUtility.BordersAndMargins)]
        [ThemeEntryDefinition(601, nameof(ChartStyles.BorderColor), ThemingUtility.BordersAndMargins)]
        [ThemeEntryDefinition(602, nameof(ChartStyles.ViewItemMargin), ThemingUtility.BordersAndMargins)]
        [ThemeEntryDefinition(603, nameof(ChartStyles.YAxisMinWidth), ThemingUtility.BordersAndMargins)]
        [ThemeEntryDefinition(604, nameof(ChartStyles.GraphsMargin), ThemingUtility.BordersAndMargins)]
        #endregion

        [DataMember(Name = nameof(ThemeOverrides))]
        [XmlElement(nameof(ThemeOverrides))]
        public string ThemeOverrides { get; set; }

		/// <summary>
		/// The object initializer runs after the constructor, so the four default objects made
		/// there are discarded and replaced by clones of this instance's values. A null source
		/// member stays null in the copy, because ?. yields null instead of calling Clone.
		/// Value-typed settings are copied by value, and ThemeOverrides shares the same immutable
		/// string. A property added to this class must also be added here, or the copy gets its
		/// default.
		/// </summary>
		public override ViewItemSettingBase Clone()
		{
			return new MultiTrendViewItemSettings()
			{
				Title = Title?.Clone(),
				ShowLegend = ShowLegend,
				Duration = Duration?.Clone(),
				XAxisLabelMode = XAxisLabelMode,
				XAxisPositionDecimals = XAxisPositionDecimals,
				Filter = Filter?.Clone(),
				ShowGapsBetweenLoads = ShowGapsBetweenLoads,
				ShowPoints = ShowPoints,
				ShowInvalidOrUnsafeMarkers = ShowInvalidOrUnsafeMarkers,
				Decimals = Decimals,
				TimeAxisSyncMode = TimeAxisSyncMode,
				YAxisScale = YAxisScale?.Clone(),
                StackTrends = StackTrends,
				GroupByResultName = GroupByResultName,
				ThemeOverrides = ThemeOverrides
			};
		}

		/// <summary>
		/// Gives the typed ICloneable view by casting the override's result. The cast holds while
		/// Clone returns this type, which the override above does; a derived class overriding Clone
		/// to return another type would make it throw InvalidCastException.
		/// </summary>
		MultiTrendViewItemSettings ICloneable<MultiTrendViewItemSettings>.Clone()
		{
			return (MultiTrendViewItemSettings) Clone();
		}
    }
}
