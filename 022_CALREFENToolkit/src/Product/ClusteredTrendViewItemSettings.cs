#nullable disable

namespace CALREFEN.Toolkit.Product
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using CALREFEN.Toolkit.Product.Theming;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	/// <summary>
	///   A <see cref="T:ClusteredTrendViewItemSettings" /> implements the <see cref="ViewItemSettingBase" />.
	///   for the <see cref="ClusteredTrendView" />.
	/// </summary>
	[DataContract]
	[SuppressMessage("ReSharper", "StyleCop.SA1201")]
	public class ClusteredTrendViewItemSettings : ViewItemSettingBase, CALREFEN.Common.ICloneable<ClusteredTrendViewItemSettings>
	{
		/// <summary>
		///   Minimum value of the <see cref="ClusterCount"/> property.
		/// </summary>
		public const int MinClusterCount = 10;
		/// <summary>
		///   Maximum value of the <see cref="ClusterCount"/> property.
		/// </summary>
		public const int MaxClusterCount = 200;
		/// <summary>
		///   Default value of the <see cref="ClusterCount"/> property.
		/// </summary>
		public const int DefaultClusterCount = 50;
		/// <summary>
		///   The current version of the settings.
		/// </summary>
		public const int CurrentVersion = 2;

		/// <summary>
		///   Initializes a new instance of the <see cref="ClusteredTrendViewItemSettings" /> class.
		/// </summary>
		public ClusteredTrendViewItemSettings()
		{
			// Every reference-typed option starts non-null, so a new instance renders without null
			// checks. Clone may later overwrite any of these with null, because it copies nulls as
			// they are.
			this.Title = new ChartTitle();
			this.Clustering = new TrendClustering();
			// DefaultClusterCount (50) lies inside MinClusterCount..MaxClusterCount (10..200). The
			// property setter itself accepts any int. The range is only declared on the
			// ViewItemOption attribute, so values loaded from storage are not clamped here.
			this.ClusterCount = DefaultClusterCount;
			this.YAxisScale = new AxisScale();
			// Average is the default statistic for each cluster. Changing MainDataPointKind is
			// marked GetData, so the data is fetched again rather than only redrawn.
			this.MainDataPointKind = ClusteredTrendDataPointKind.Average;
			// Points are shown by default. Per the property comment, this setting has no effect
			// while ShowOhlcCandleSticks is true.
			this.ShowMainDataPoints = true;
			this.MainDataPointGraphStyle = new TrendGraphStyle();
			this.SigmaDisplay = new TrendSigmaDisplay();
			// A new instance always carries CurrentVersion (2). Clone builds its copy through this
			// constructor and never assigns Version, so a copy reports CurrentVersion even when
			// the source has another value. Keep this in mind if any code branches on Version
			// after cloning.
			this.Version = CurrentVersion;
		}


		#region Title

		/// <summary>
		///   Gets or sets the title settings of the chart.
		/// </summary>
		/// <value>The chart title settings.</value>
		[ViewItemOption]
		[DataMember(Name = "Title")]
		[XmlElement("Title")]
		[SuppressMessage("ReSharper", "ValueParameterNotUsed")]
		public ChartTitle Title { get; set; }

		#endregion

		#region Clustering

		/// <summary>
		///   Gets or sets the clustering of measurement points into graph items.
		/// </summary>
		/// <value>The clustering options.</value>
		[ViewItemOption(IsLiveOnly = true, OnChange = ViewItemOptionOnChange.GetData, AvailableValues = new object[] { TrendClusteringMode.Plate, TrendClusteringMode.Time })]
		[DataMember(Name = "Clustering")]
		[XmlElement("Clustering")]
		public TrendClustering Clustering { get; set; }

		/// <summary>
		///   Gets or sets the number of clusters that are shown.
		/// </summary>
		/// <value>The number of clusters.</value>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData, MinValue = MinClusterCount, MaxValue = MaxClusterCount)]
		[DataMember(Name = "ClusterCount")]
		[XmlElement("ClusterCount")]
		public int ClusterCount { get; set; }

		#endregion

		#region Y-Axis

		/// <summary>
		///   Gets or sets the scale of the Y-axis.
		/// </summary>
		/// <value>The Y-axis scale.</value>
		[ViewItemOption]
		[DataMember(Name = "YAxisScale")]
		[XmlElement("YAxisScale")]
		[SuppressMessage("ReSharper", "ValueParameterNotUsed")]
		public AxisScale YAxisScale { get; set; }

		#endregion

		#region Minimum Line

		/// <summary>
		///   Gets or sets a flag whether the horizontal line which indicates the minimum of the main data points
		///   in the shown clusters is displayed.
		/// </summary>
		/// <value><c>true</c> if the minimum line is displayed; otherwise, <c>false</c>.</value>
		[ViewItemOption]
		[DataMember(Name = "ShowMinimumLine")]
		[XmlElement("ShowMinimumLine")]
		public bool ShowMinimumLine { get; set; }

		#endregion

		#region Maximum Line

		/// <summary>
		///   Gets or sets a flag whether the horizontal line which indicates the maximum of the main data points
		///   in the shown clusters is displayed.
		/// </summary>
		/// <value><c>true</c> if the maximum line is displayed; otherwise, <c>false</c>.</value>
		[ViewItemOption]
		[DataMember(Name = "ShowMaximumLine")]
		[XmlElement("ShowMaximumLine")]
		public bool ShowMaximumLine { get; set; }

		#endregion

		#region Average Line

		/// <summary>
		///   Gets or sets a flag whether the horizontal line which indicates the average of the main data points
		///   in the shown clusters is displayed.
		/// </summary>
		/// <value><c>true</c> if the average line is displayed; otherwise, <c>false</c>.</value>
		[ViewItemOption]
		[DataMember(Name = "ShowAverageLine")]
		[XmlElement("ShowAverageLine")]
		public bool ShowAverageLine { get; set; }

		#endregion

		#region Median Line

		/// <summary>
		///   Gets or sets a flag whether the horizontal line which indicates the median of the main data points
		///   in the shown clusters is displayed.
		/// </summary>
		/// <value><c>true</c> if the median line is displayed; otherwise, <c>false</c>.</value>
		[ViewItemOption]
		[DataMember(Name = "ShowMedianLine")]
		[XmlElement("ShowMedianLine")]
		public bool ShowMedianLine { get; set; }

		#endregion

		#region Main Data Points

		/// <summary>
		///   Gets or sets the kind of data points which is used for the trend graph.
		/// </summary>
		/// <value>The kind of data points.</value>
		[ViewItemOption(OnChange = ViewItemOptionOnChange.GetData)]
		[DataMember(Name = "MainDataPointKind")]
		[XmlElement("MainDataPointKind")]
		public ClusteredTrendDataPointKind MainDataPointKind { get; set; }

		/// <summary>
		///   Gets or sets a flag whether the points of the trend graph are shown. Only applicable if the trend graph is not drawn as candle sticks.
		/// </summary>
		/// <value><c>true</c> if points are shown; otherwise, <c>false</c>.</value>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_ShowPoints")]
		[DataMember(Name = "ShowMainDataPoints")]
		[XmlElement("ShowMainDataPoints")]
		public bool ShowMainDataPoints { get; set; }

		/// <summary>
		///   Gets or sets the style of the trend graph.
		/// </summary>
		/// <value>The trend graph style.</value>
		[ViewItemOption(BabelKey = "ViewItemOptionLabel_GraphStyle")]
		[DataMember(Name = "MainDataPointGraphStyle")]
		[XmlElement("MainDataPointGraphStyle")]
		public TrendGraphStyle MainDataPointGraphStyle { get; set; }

		#endregion

		#region Sigma Band

		/// <summary>
		///   Gets or sets the sigma display settings.
		/// </summary>
		/// <value>The sigma display settings.</value>
		[ViewItemOption]
		[DataMember(Name = "SigmaDisplay")]
		[XmlElement("SigmaDisplay")]
		public TrendSigmaDisplay SigmaDisplay { get; set; }

		#endregion

		#region OHLC Candle Sticks

		/// <summary>
		///   Gets or sets a flag whether the trend graph is displayed in the form of open-high-low-close candle sticks.
		/// </summary>
		/// <value><c>true</c> if candle sticks are shown; otherwise, <c>false</c>.</value>
		[DataMember(Name = "ShowOhlcCandleSticks")]
		[XmlElement("ShowOhlcCandleSticks")]
		public bool ShowOhlcCandleSticks { get; set; }

		#endregion

		#region TimeAxisSyncMode

		/// <summary>
		///   Sets the time axis sync mode. If set to Sync, this trend view will
		///   show all points that fall into the selected time range, even if there
		///   are no points from this EFA in that time range.
		/// </summary>
		/// <value>The time axis sync mode.</value>
		[ViewItemOption(IsGarmerioOnly = true, IsHistoryOnly = true, OnChange = ViewItemOptionOnChange.GetData)]
		[DataMember(Name = "TimeAxisSyncMode")]
		[XmlElement("TimeAxisSyncMode")]
		public TimeAxisSyncMode TimeAxisSyncMode { get; set; }

		#endregion

		/// <inheritdoc />
		public override ViewItemSettingBase Clone()
		{
			// The object initializer runs after the constructor. Every member listed here
			// therefore replaces the constructor default, and a null in the source produces a null
			// in the copy, not a fresh default object. Reference-typed members are deep-copied
			// through their own Clone. Value types, nullable doubles, nullable StrokeStyle values
			// and enums are copied directly. ThemeOverrides is a string, so sharing it is enough.
			// Any new settings property must be added to this list. If it is not, the copy
			// silently falls back to the constructor or initializer default; for example, Decimals
			// would return to 2. The members after ThemeOverrides are the older per-colour
			// settings. They are copied here so a clone keeps them even though no ViewItemOption
			// exposes them. ShowOhlcCandleSticks has no ViewItemOption either, yet it is copied
			// the same way.
			return new ClusteredTrendViewItemSettings
			       {
				       Title = this.Title?.Clone(),
				       Clustering = this.Clustering?.Clone(),
				       ClusterCount = this.ClusterCount,
				       YAxisScale = this.YAxisScale?.Clone(),
				       ShowMinimumLine = this.ShowMinimumLine,
				       ShowMaximumLine = this.ShowMaximumLine,
				       ShowAverageLine = this.ShowAverageLine,
				       ShowMedianLine = this.ShowMedianLine,
				       MainDataPointKind = this.MainDataPointKind,
				       ShowMainDataPoints = this.ShowMainDataPoints,
				       MainDataPointGraphStyle = this.MainDataPointGraphStyle?.Clone(),
				       SigmaDisplay = this.SigmaDisplay?.Clone(),
				       ShowOhlcCandleSticks = this.ShowOhlcCandleSticks,
				       Decimals = this.Decimals,
				       TimeAxisSyncMode = this.TimeAxisSyncMode,
				       ThemeOverrides = this.ThemeOverrides,

				       BackgroundColor = this.BackgroundColor?.Clone(),
				       BorderColor = this.BorderColor?.Clone(),
				       AxisColor = this.AxisColor?.Clone(),
				       LabelColor = this.LabelColor?.Clone(),
				       LabelFontSize = this.LabelFontSize,
				       GridLinesColor = this.GridLinesColor?.Clone(),
				       TitleColor = this.TitleColor?.Clone(),
				       TitleBackgroundColor = this.TitleBackgroundColor?.Clone(),
				       TitleFontSize = this.TitleFontSize,
				       LimitErrorColor = this.LimitErrorColor?.Clone(),
				       LimitWarningColor = this.LimitWarningColor?.Clone(),
				       LimitNominalColor = this.LimitNominalColor?.Clone(),
				       LimitStrokeThickness = this.LimitStrokeThickness,
				       LimitStrokeStyle = this.LimitStrokeStyle,
				       ErrorPointColor = this.ErrorPointColor?.Clone(),
				       ErrorPointSize = this.ErrorPointSize,
				       WarningPointColor = this.WarningPointColor?.Clone(),
				       WarningPointSize = this.WarningPointSize,
				       NominalPointColor = this.NominalPointColor?.Clone(),
				       NominalPointSize = this.NominalPointSize,
				       UnknownPointColor = this.UnknownPointColor?.Clone(),
				       UnknownPointSize = this.UnknownPointSize,
				       InvalidPointColor = this.InvalidPointColor?.Clone(),
				       InvalidPointSize = this.InvalidPointSize,

				       TrendColor = this.TrendColor?.Clone(),
				       TrendNegativeColor = this.TrendNegativeColor?.Clone(),
				       TrendStrokeThickness = this.TrendStrokeThickness,
				       TrendPositiveAreaColor = this.TrendPositiveAreaColor?.Clone(),
				       TrendNegativeAreaColor = this.TrendNegativeAreaColor?.Clone(),
				       MinimumLineColor = this.MinimumLineColor?.Clone(),
				       MinimumLineStrokeThickness = this.MinimumLineStrokeThickness,
				       MinimumLineStrokeStyle = this.MinimumLineStrokeStyle,
				       MaximumLineColor = this.MaximumLineColor?.Clone(),
				       MaximumLineStrokeThickness = this.MaximumLineStrokeThickness,
				       MaximumLineStrokeStyle = this.MaximumLineStrokeStyle,
				       AverageLineColor = this.AverageLineColor?.Clone(),
				       AverageLineStrokeThickness = this.AverageLineStrokeThickness,
				       AverageLineStrokeStyle = this.AverageLineStrokeStyle,
				       MedianLineColor = this.MedianLineColor?.Clone(),
				       MedianLineStrokeThickness = this.MedianLineStrokeThickness,
				       MedianLineStrokeStyle = this.MedianLineStrokeStyle,
				       SigmaBandColor = this.SigmaBandColor?.Clone(),
				       SigmaBandStrokeThickness = this.SigmaBandStrokeThickness,
				       SigmaBandAreaColor = this.SigmaBandAreaColor?.Clone(),

				       OhlcUpWickColor = this.OhlcUpWickColor?.Clone(),
				       OhlcUpBodyColor = this.OhlcUpBodyColor?.Clone(),
				       OhlcDownWickColor = this.OhlcDownWickColor?.Clone(),
				       OhlcDownBodyColor = this.OhlcDownBodyColor?.Clone()
			       };
		}

		/// <inheritdoc />
		ClusteredTrendViewItemSettings CALREFEN.Common.ICloneable<ClusteredTrendViewItemSettings>.Clone()
		{
			// Relies on the override above always creating a ClusteredTrendViewItemSettings, so
			// this cast cannot fail. If the override ever returns a different ViewItemSettingBase
			// subtype, this cast will throw an InvalidCastException.
			return (ClusteredTrendViewItemSettings)this.Clone();
		}

		#region Number of decimals

		/// <summary>
		///   The number of decimals that is applied whenever numbers are shown.
		/// </summary>
		/// <value>The decimals.</value>
		[ViewItemOption(AvailableValues = new object[]
		                                  {
			                                  0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10
		                                  })]
		[DataMember(Name = "Decimals")]
		[XmlElement("Decimals")]
		public int Decimals { get; set; } = 2;

		#endregion
		#region Theme overrides

		/// <summary>
		///   Gets or sets the theme overrides.
		/// </summary>
		/// <value>The theme overrides.</value>
		[ThemeEntryDefinition(ThemeEntryDefinitions.TitleFontSize, nameof(ThemeEntryDefinitions.TitleFontSize))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LabelFontSize, nameof(ThemeEntryDefinitions.LabelFontSize))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendLineColor, nameof(ThemeEntryDefinitions.TrendLineColor), nameof(ThemeEntryCategories.TrendLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendLineThickness, nameof(ThemeEntryDefinitions.TrendLineThickness), nameof(ThemeEntryCategories.TrendLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendColumnStrokeThickness, nameof(ThemeEntryDefinitions.TrendColumnStrokeThickness), nameof(ThemeEntryCategories.TrendColumn))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendColumnPositiveStrokeColor, nameof(ThemeEntryDefinitions.TrendColumnPositiveStrokeColor), nameof(ThemeEntryCategories.TrendColumn))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendColumnPositiveFillColor, nameof(ThemeEntryDefinitions.TrendColumnPositiveFillColor), nameof(ThemeEntryCategories.TrendColumn))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendColumnNegativeStrokeColor, nameof(ThemeEntryDefinitions.TrendColumnNegativeStrokeColor), nameof(ThemeEntryCategories.TrendColumn))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendColumnNegativeFillColor, nameof(ThemeEntryDefinitions.TrendColumnNegativeFillColor), nameof(ThemeEntryCategories.TrendColumn))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendImpulseLineThickness, nameof(ThemeEntryDefinitions.TrendImpulseLineThickness), nameof(ThemeEntryCategories.TrendImpulse))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendImpulsePositiveColor, nameof(ThemeEntryDefinitions.TrendImpulsePositiveColor), nameof(ThemeEntryCategories.TrendImpulse))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendImpulseNegativeColor, nameof(ThemeEntryDefinitions.TrendImpulseNegativeColor), nameof(ThemeEntryCategories.TrendImpulse))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendBandStrokeThickness, nameof(ThemeEntryDefinitions.TrendBandStrokeThickness), nameof(ThemeEntryCategories.TrendBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendBandStrokeColor, nameof(ThemeEntryDefinitions.TrendBandStrokeColor), nameof(ThemeEntryCategories.TrendBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendBandPositiveFillColor, nameof(ThemeEntryDefinitions.TrendBandPositiveFillColor), nameof(ThemeEntryCategories.TrendBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TrendBandNegativeFillColor, nameof(ThemeEntryDefinitions.TrendBandNegativeFillColor), nameof(ThemeEntryCategories.TrendBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MinimumLineColor, nameof(ThemeEntryDefinitions.MinimumLineColor), nameof(ThemeEntryCategories.MinimumLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MinimumLineThickness, nameof(ThemeEntryDefinitions.MinimumLineThickness), nameof(ThemeEntryCategories.MinimumLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MinimumLineStyle, nameof(ThemeEntryDefinitions.MinimumLineStyle), nameof(ThemeEntryCategories.MinimumLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MaximumLineColor, nameof(ThemeEntryDefinitions.MaximumLineColor), nameof(ThemeEntryCategories.MaximumLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MaximumLineThickness, nameof(ThemeEntryDefinitions.MaximumLineThickness), nameof(ThemeEntryCategories.MaximumLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MaximumLineStyle, nameof(ThemeEntryDefinitions.MaximumLineStyle), nameof(ThemeEntryCategories.MaximumLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.AverageLineColor, nameof(ThemeEntryDefinitions.AverageLineColor), nameof(ThemeEntryCategories.AverageLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.AverageLineThickness, nameof(ThemeEntryDefinitions.AverageLineThickness), nameof(ThemeEntryCategories.AverageLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.AverageLineStyle, nameof(ThemeEntryDefinitions.AverageLineStyle), nameof(ThemeEntryCategories.AverageLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MedianLineColor, nameof(ThemeEntryDefinitions.MedianLineColor), nameof(ThemeEntryCategories.MedianLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MedianLineThickness, nameof(ThemeEntryDefinitions.MedianLineThickness), nameof(ThemeEntryCategories.MedianLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.MedianLineStyle, nameof(ThemeEntryDefinitions.MedianLineStyle), nameof(ThemeEntryCategories.MedianLine))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.SigmaBandStrokeColor, nameof(ThemeEntryDefinitions.SigmaBandStrokeColor), nameof(ThemeEntryCategories.SigmaBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.SigmaBandStrokeThickness, nameof(ThemeEntryDefinitions.SigmaBandStrokeThickness), nameof(ThemeEntryCategories.SigmaBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.SigmaBandFillColor, nameof(ThemeEntryDefinitions.SigmaBandFillColor), nameof(ThemeEntryCategories.SigmaBand))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.UnknownPointColor, nameof(ThemeEntryDefinitions.UnknownPointColor), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.UnknownPointSize, nameof(ThemeEntryDefinitions.UnknownPointSize), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.InvalidPointColor, nameof(ThemeEntryDefinitions.InvalidPointColor), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.InvalidPointSize, nameof(ThemeEntryDefinitions.InvalidPointSize), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.NormalPointColor, nameof(ThemeEntryDefinitions.NormalPointColor), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.NormalPointSize, nameof(ThemeEntryDefinitions.NormalPointSize), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.WarningPointColor, nameof(ThemeEntryDefinitions.WarningPointColor), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.WarningPointSize, nameof(ThemeEntryDefinitions.WarningPointSize), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.ErrorPointColor, nameof(ThemeEntryDefinitions.ErrorPointColor), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.ErrorPointSize, nameof(ThemeEntryDefinitions.ErrorPointSize), nameof(ThemeEntryCategories.Points))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LimitNominalColor, nameof(ThemeEntryDefinitions.LimitNominalColor), nameof(ThemeEntryCategories.Limits))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LimitWarningColor, nameof(ThemeEntryDefinitions.LimitWarningColor), nameof(ThemeEntryCategories.Limits))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LimitErrorColor, nameof(ThemeEntryDefinitions.LimitErrorColor), nameof(ThemeEntryCategories.Limits))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LimitLineThickness, nameof(ThemeEntryDefinitions.LimitLineThickness), nameof(ThemeEntryCategories.Limits))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LimitLineStyle, nameof(ThemeEntryDefinitions.LimitLineStyle), nameof(ThemeEntryCategories.Limits))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.BackgroundColor, nameof(ThemeEntryDefinitions.BackgroundColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.GridLineColor, nameof(ThemeEntryDefinitions.GridLineColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.AxisColor, nameof(ThemeEntryDefinitions.AxisColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.LabelColor, nameof(ThemeEntryDefinitions.LabelColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TitleColor, nameof(ThemeEntryDefinitions.TitleColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.TitleBackgroundColor, nameof(ThemeEntryDefinitions.TitleBackgroundColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.RubberBandFillColor, nameof(ThemeEntryDefinitions.RubberBandFillColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.RubberBandStrokeColor, nameof(ThemeEntryDefinitions.RubberBandStrokeColor), nameof(ThemeEntryCategories.Other))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.BorderThickness, nameof(ThemeEntryDefinitions.BorderThickness), nameof(ThemeEntryCategories.BordersAndMargins))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.BorderColor, nameof(ThemeEntryDefinitions.BorderColor), nameof(ThemeEntryCategories.BordersAndMargins))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.ViewItemMargin, nameof(ThemeEntryDefinitions.ViewItemMargin), nameof(ThemeEntryCategories.BordersAndMargins))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.YAxisMinWidth, nameof(ThemeEntryDefinitions.YAxisMinWidth), nameof(ThemeEntryCategories.BordersAndMargins))]
		[ThemeEntryDefinition(ThemeEntryDefinitions.GraphsMargin, nameof(ThemeEntryDefinitions.GraphsMargin), nameof(ThemeEntryCategories.BordersAndMargins))]
		[DataMember(Name = "ThemeOverrides")]
		[XmlElement("ThemeOverrides")]
		public string ThemeOverrides { get; set; }

		#endregion

		#region Pre-7.15.0 Theme Overrides

		/// <summary>
		/// Gets or sets the background color of the graph.
		/// </summary>
		/// <value>The background color.</value>
		[DataMember(Name = "BackgroundColor")]
		[XmlElement("BackgroundColor")]
		public Color4D BackgroundColor { get; set; }
		/// <summary>
		/// Gets or sets the border color of the graph.
		/// </summary>
		/// <value>The border color.</value>
		[DataMember(Name = "BorderColor")]
		[XmlElement("BorderColor")]
		public Color4D BorderColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the graph axis.
		/// </summary>
		/// <value>The color of the graph axis.</value>
		[DataMember(Name = "AxisColor")]
		[XmlElement("AxisColor")]
		public Color4D AxisColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the graph's value labels.
		/// </summary>
		/// <value>The color of the value labels.</value>
		[DataMember(Name = "LabelColor")]
		[XmlElement("LabelColor")]
		public Color4D LabelColor { get; set; }

		/// <summary>
		///   Gets or sets the font size of the value labels.
		/// </summary>
		/// <value>The value labels font size.</value>
		[DataMember(Name = "LabelFontSize")]
		[XmlElement("LabelFontSize")]
		public double? LabelFontSize { get; set; }

		/// <summary>
		///   Gets or sets the color of the grid lines.
		/// </summary>
		/// <value>The color of the grid lines.</value>
		[DataMember(Name = "GridLinesColor")]
		[XmlElement("GridLinesColor")]
		public Color4D GridLinesColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the graph title.
		/// </summary>
		/// <value>The color of the graph title.</value>
		[DataMember(Name = "TitleColor")]
		[XmlElement("TitleColor")]
		public Color4D TitleColor { get; set; }

		/// <summary>
		///   Gets or sets the background color of the graph title.
		/// </summary>
		/// <value>The background color of the graph title.</value>
		[DataMember(Name = "TitleBackgroundColor")]
		[XmlElement("TitleBackgroundColor")]
		public Color4D TitleBackgroundColor { get; set; }

		/// <summary>
		///   Gets or sets the font size of the graph title.
		/// </summary>
		/// <value>The font size of the graph title.</value>
		[DataMember(Name = "TitleFontSize")]
		[XmlElement("TitleFontSize")]
		public double? TitleFontSize { get; set; }

		/// <summary>
		///   Gets or sets the color to display error limit lines.
		/// </summary>
		/// <value>The color of the error limit line.</value>
		[DataMember(Name = "LimitErrorColor")]
		[XmlElement("LimitErrorColor")]
		public Color4D LimitErrorColor { get; set; }

		/// <summary>
		///   Gets or sets the color to display warning limit lines.
		/// </summary>
		/// <value>The color of the warning limit line.</value>
		[DataMember(Name = "LimitWarningColor")]
		[XmlElement("LimitWarningColor")]
		public Color4D LimitWarningColor { get; set; }

		/// <summary>
		///   Gets or sets the color to display nominal limit lines.
		/// </summary>
		/// <value>The color of the nominal limit line.</value>
		[DataMember(Name = "LimitNominalColor")]
		[XmlElement("LimitNominalColor")]
		public Color4D LimitNominalColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness to use when drawing a limit.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "LimitStrokeThickness")]
		[XmlElement("LimitStrokeThickness")]
		public double? LimitStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the stroke style to use when drawing a limit.
		/// </summary>
		/// <value>The stroke style.</value>
		[DataMember(Name = "LimitStrokeStyle")]
		[XmlElement("LimitStrokeStyle")]
		public StrokeStyle? LimitStrokeStyle { get; set; }

		/// <summary>
		///   Gets or sets the point color of an "Error" measured value point.
		/// </summary>
		/// <value>The point color.</value>
		[DataMember(Name = "ErrorPointColor")]
		[XmlElement("ErrorPointColor")]
		public Color4D ErrorPointColor { get; set; }

		/// <summary>
		///   Gets or sets the point size of an "Error" measured value point.
		/// </summary>
		/// <value>The point size.</value>
		[DataMember(Name = "ErrorPointSize")]
		[XmlElement("ErrorPointSize")]
		public double? ErrorPointSize { get; set; }

		/// <summary>
		///   Gets or sets the point color of a "Warning" measured value point.
		/// </summary>
		/// <value>The point color.</value>
		[DataMember(Name = "WarningPointColor")]
		[XmlElement("WarningPointColor")]
		public Color4D WarningPointColor { get; set; }

		/// <summary>
		///   Gets or sets the point size of a "Warning" measured value point.
		/// </summary>
		/// <value>The point size.</value>
		[DataMember(Name = "WarningPointSize")]
		[XmlElement("WarningPointSize")]
		public double? WarningPointSize { get; set; }

		/// <summary>
		///   Gets or sets the point color of a "Normal" measured value point.
		/// </summary>
		/// <value>The point color.</value>
		[DataMember(Name = "NominalPointColor")]
		[XmlElement("NominalPointColor")]
		public Color4D NominalPointColor { get; set; }

		/// <summary>
		///   Gets or sets the point size of a "Normal" measured value point.
		/// </summary>
		/// <value>The point size.</value>
		[DataMember(Name = "NominalPointSize")]
		[XmlElement("NominalPointSize")]
		public double? NominalPointSize { get; set; }

		/// <summary>
		///   Gets or sets the point color of an "Unknown" measured value point.
		/// </summary>
		/// <value>The point color.</value>
		[DataMember(Name = "UnknownPointColor")]
		[XmlElement("UnknownPointColor")]
		public Color4D UnknownPointColor { get; set; }

		/// <summary>
		///   Gets or sets the point size of an "Unknown" measured value point.
		/// </summary>
		/// <value>The point size.</value>
		[DataMember(Name = "UnknownPointSize")]
		[XmlElement("UnknownPointSize")]
		public double? UnknownPointSize { get; set; }

		/// <summary>
		///   Gets or sets the point color of an "Invalid" measured value point.
		/// </summary>
		/// <value>The point color.</value>
		[DataMember(Name = "InvalidPointColor")]
		[XmlElement("InvalidPointColor")]
		public Color4D InvalidPointColor { get; set; }

		/// <summary>
		///   Gets or sets the point size of an "Invalid" measured value point.
		/// </summary>
		/// <value>The point size.</value>
		[DataMember(Name = "InvalidPointSize")]
		[XmlElement("InvalidPointSize")]
		public double? InvalidPointSize { get; set; }

		/// <summary>
		///   Gets or sets the color of the line drawn between the trend graph points.
		/// </summary>
		/// <value>The line color.</value>
		[DataMember(Name = "TrendColor")]
		[XmlElement("TrendColor")]
		public Color4D TrendColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the line drawn between the trend graph that is assigned to negative values.
		/// </summary>
		/// <value>The line color.</value>
		[DataMember(Name = "TrendNegativeColor")]
		[XmlElement("TrendNegativeColor")]
		public Color4D TrendNegativeColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness for trend lines.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "TrendStrokeThickness")]
		[XmlElement("TrendStrokeThickness")]
		public double? TrendStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the color area that is drawn between the trend graph and the x axis.
		/// </summary>
		/// <value>The area color.</value>
		[DataMember(Name = "TrendPositiveAreaColor")]
		[XmlElement("TrendPositiveAreaColor")]
		public Color4D TrendPositiveAreaColor { get; set; }

		/// <summary>
		///   Gets or sets the color area that is drawn between the trend graph and the x axis for negative values.
		/// </summary>
		/// <value>The area color.</value>
		[DataMember(Name = "TrendNegativeAreaColor")]
		[XmlElement("TrendNegativeAreaColor")]
		public Color4D TrendNegativeAreaColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the line that indicates the min mark.
		/// </summary>
		/// <value>The min line color.</value>
		[DataMember(Name = "MinimumLineColor")]
		[XmlElement("MinimumLineColor")]
		public Color4D MinimumLineColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness to use when drawing the min line.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "MinimumLineStrokeThickness")]
		[XmlElement("MinimumLineStrokeThickness")]
		public double? MinimumLineStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the stroke style to use when drawing the min line.
		/// </summary>
		/// <value>The stroke style.</value>
		[DataMember(Name = "MinimumLineStrokeStyle")]
		[XmlElement("MinimumLineStrokeStyle")]
		public StrokeStyle? MinimumLineStrokeStyle { get; set; }

		/// <summary>
		///   Gets or sets the color of the line that indicates the max mark.
		/// </summary>
		/// <value>The max line color.</value>
		[DataMember(Name = "MaximumLineColor")]
		[XmlElement("MaximumLineColor")]
		public Color4D MaximumLineColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness to use when drawing the max line.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "MaximumLineStrokeThickness")]
		[XmlElement("MaximumLineStrokeThickness")]
		public double? MaximumLineStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the stroke style to use when drawing the max line.
		/// </summary>
		/// <value>The stroke style.</value>
		[DataMember(Name = "MaximumLineStrokeStyle")]
		[XmlElement("MaximumLineStrokeStyle")]
		public StrokeStyle? MaximumLineStrokeStyle { get; set; }

		/// <summary>
		///   Gets or sets the color of the line that indicates the average mark.
		/// </summary>
		/// <value>The average line color.</value>
		[DataMember(Name = "AverageLineColor")]
		[XmlElement("AverageLineColor")]
		public Color4D AverageLineColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness to use when drawing the average line.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "AverageLineStrokeThickness")]
		[XmlElement("AverageLineStrokeThickness")]
		public double? AverageLineStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the stroke style to use when drawing the average line.
		/// </summary>
		/// <value>The stroke style.</value>
		[DataMember(Name = "AverageLineStrokeStyle")]
		[XmlElement("AverageLineStrokeStyle")]
		public StrokeStyle? AverageLineStrokeStyle { get; set; }

		/// <summary>
		///   Gets or sets the color of the line that indicates the median mark.
		/// </summary>
		/// <value>The median line color.</value>
		[DataMember(Name = "MedianLineColor")]
		[XmlElement("MedianLineColor")]
		public Color4D MedianLineColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness to use when drawing the median line.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "MedianLineStrokeThickness")]
		[XmlElement("MedianLineStrokeThickness")]
		public double? MedianLineStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the stroke style to use when drawing the median line.
		/// </summary>
		/// <value>The stroke style.</value>
		[DataMember(Name = "MedianLineStrokeStyle")]
		[XmlElement("MedianLineStrokeStyle")]
		public StrokeStyle? MedianLineStrokeStyle { get; set; }

		/// <summary>
		///   Gets or sets the color of the lines that indicate the +/- 3 sigma mark.
		/// </summary>
		/// <value>The sigma band color.</value>
		[DataMember(Name = "SigmaBandColor")]
		[XmlElement("SigmaBandColor")]
		public Color4D SigmaBandColor { get; set; }

		/// <summary>
		///   Gets or sets the stroke thickness to use when drawing the sigma band lines.
		/// </summary>
		/// <value>The stroke thickness.</value>
		[DataMember(Name = "SigmaBandStrokeThickness")]
		[XmlElement("SigmaBandStrokeThickness")]
		public double? SigmaBandStrokeThickness { get; set; }

		/// <summary>
		///   Gets or sets the color of the area between the sigma band lines.
		/// </summary>
		/// <value>The sigma band area color.</value>
		[DataMember(Name = "SigmaBandAreaColor")]
		[XmlElement("SigmaBandAreaColor")]
		public Color4D SigmaBandAreaColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the candle stick wick when close is above open.
		/// </summary>
		/// <value>The candle stick wick color.</value>
		[DataMember(Name = "OhlcUpWickColor")]
		[XmlElement("OhlcUpWickColor")]
		public Color4D OhlcUpWickColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the candle stick body when close is above open.
		/// </summary>
		/// <value>The candle stick body color.</value>
		[DataMember(Name = "OhlcUpBodyColor")]
		[XmlElement("OhlcUpBodyColor")]
		public Color4D OhlcUpBodyColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the candle stick wick when close is below open.
		/// </summary>
		/// <value>The candle stick wick color.</value>
		[DataMember(Name = "OhlcDownWickColor")]
		[XmlElement("OhlcDownWickColor")]
		public Color4D OhlcDownWickColor { get; set; }

		/// <summary>
		///   Gets or sets the color of the candle stick body when close is below open.
		/// </summary>
		/// <value>The candle stick body color.</value>
		[DataMember(Name = "OhlcDownBodyColor")]
		[XmlElement("OhlcDownBodyColor")]
		public Color4D OhlcDownBodyColor { get; set; }

		#endregion
	}
}
