/*
 * Turns a list of ClusterData into a set of SciChart data series and the graph view models that
 * draw them, for a clustered trend chart. SetTrend clears every series and rebuilds them through
 * AppendTrendInternal. Non-null cluster n goes at x = n, counting from 1, and then
 * UpdateHomeBounds works out the home x and y bounds. UpdateGraphs builds the graph list from the
 * Show* toggles, SigmaDisplay and MainDataGraphStyle, and only the property setters call it.
 * SetTrend and the lookup methods take the inherited UpdateLock, and the lookups map a chart x
 * back to its stored cluster through indices in the trend series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Common.Extensions;
using Abt.Controls.SciChart.Model.DataSeries;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using Colors = System.Windows.Media.Colors;
using Color = System.Windows.Media.Color;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
	/// <summary>
	/// Keeps one data series per drawable element: the main trend, the statistic lines, the sigma
	/// band, the candlesticks, one marker series per tolerance level and five limit lines. All of
	/// them share the same integer cluster x positions, so an index in one series lines up with the
	/// same cluster in the others.
	/// </summary>
	public class SCClusteredTrendChartViewModel : SCChartViewModelBase
	{
		#region Fields
		
		private LazyLocalizationString _xAxisLabel;
		private LazyLocalizationString _yAxisLabel;
		private Color _axisColor;
		private double _axisLabelFontSize;
		private string _yAxisNumberFormat;

		private Theme3Base _theme;

		private bool _showMainData;
		private bool _showMinimumLine;
		private bool _showMaximumLine;
		private bool _showAverageLine;
		private bool _showMedianLine;
		private bool _showMainDataPoints;
		private bool _showOhlcCandleSticks;

        /// <summary>
        /// Number of most recent clusters that the home x range covers. UpdateHomeBounds ignores it
        /// whenever _forcedCount has a value.
        /// </summary>
        private int _clusterCount;
		private SCClusteredTrendChartXAxisType _xAxisType;
		private IRange _visibleXRangeLimit;
		private NumericalEvaluationDescription _defaultLimits;
		/// <summary>
		/// Value passed to SetTrend. When it is set, it takes the place of ClusterCount in
		/// UpdateHomeBounds.
		/// </summary>
		private int? _forcedCount;
        
        /// <summary>
        /// Holds one (x, value) pair per non-null cluster. Its Count and indices drive
        /// UpdateHomeBounds and the point lookups.
        /// </summary>
        private readonly XyDataSeries<double, double> _trendDataSeries;
		/// <summary>
		/// Second y is the baseline the value is measured from: the current nominal limit or
		/// MainDataGraphStyle.ZeroLineY. The Column, Impulse and Band styles draw from this series.
		/// </summary>
		private readonly XyyDataSeries<double, double> _trendBandDataSeries;

		/// <summary>
		/// Filled in step with _trendDataSeries, one entry per non-null cluster, so an index into
		/// that series also indexes this list.
		/// </summary>
		private readonly List<SCClusteredTrendPointInformation> _trendPointInformation;
		/// <summary>
		/// Offset added to a series index before it is wrapped into _trendPointInformation.
		/// SetTrend resets it to 0.
		/// </summary>
		private int _trendPointInformationIndex;
		/// <summary>
		/// X of the last cluster appended. It is 0 after SetTrend, so the first cluster lands at x
		/// = 1.
		/// </summary>
		private double _lastX;

        private readonly XyDataSeries<double, double> _minimumLineDataSeries;
		private readonly XyDataSeries<double, double> _maximumLineDataSeries;
		private readonly XyDataSeries<double, double> _averageLineDataSeries;
		private readonly XyDataSeries<double, double> _medianLineDataSeries;
		private readonly XyyDataSeries<double, double> _sigmaBandDataSeries;
		private readonly OhlcDataSeries<double, double> _ohlcCandleSticksDataSeries;

        private readonly XyDataSeries<double, double> _errorPointsDataSeries;
		private readonly XyDataSeries<double, double> _warningPointsDataSeries;
		private readonly XyDataSeries<double, double> _nominalPointsDataSeries;
		private readonly XyDataSeries<double, double> _invalidPointsDataSeries;
		private readonly XyDataSeries<double, double> _unknownPointsDataSeries;

		private readonly XyDataSeries<double, double> _upperErrorDataSeries;
		/// <summary>
		/// Each *LastY field holds the last non-NaN value appended to its limit series, or NaN when
		/// no segment is open. AppendToLimitSeries uses it to decide when to break the line.
		/// </summary>
		private double _upperErrorLastY;
		private readonly XyDataSeries<double, double> _upperWarningDataSeries;
		private double _upperWarningLastY;
		private readonly XyDataSeries<double, double> _nominalDataSeries;
		private double _nominalLastY;
		private readonly XyDataSeries<double, double> _lowerWarningDataSeries;
		private double _lowerWarningLastY;
		private readonly XyDataSeries<double, double> _lowerErrorDataSeries;
		private double _lowerErrorLastY;

		#endregion

		#region Properties

		public SCChartTextViewModel Title { get; }

		public LazyLocalizationString XAxisLabel
		{
			get => _xAxisLabel;
			set
			{
				if (value == _xAxisLabel) return;
				_xAxisLabel = value;
				OnPropertyChanged();
			}
		}

		public LazyLocalizationString YAxisLabel
		{
			get => _yAxisLabel;
			set
			{
				if (value == _yAxisLabel) return;
				_yAxisLabel = value;
				OnPropertyChanged();
            }
		}

		public Color AxisColor
		{
			get => _axisColor;
			set
			{
				if (value == _axisColor) return;
				_axisColor = value;
				OnPropertyChanged();
            }
		}

		public double AxisLabelFontSize
		{
			get => _axisLabelFontSize;
			set
			{
				if (value == _axisLabelFontSize) return;
				_axisLabelFontSize = value;
				OnPropertyChanged();
			}
		}

		public string YAxisNumberFormat
		{
			get => _yAxisNumberFormat;
			set
			{
				if (value == _yAxisNumberFormat) return;
				_yAxisNumberFormat = value;
				OnPropertyChanged();
			}
		}

		private SCClusteredTrendGraphsStyle _graphsStyle = new SCClusteredTrendGraphsStyle();
		public SCClusteredTrendGraphsStyle GraphsStyle
		{
			get => _graphsStyle;
			set
			{
				if (value == _graphsStyle) return;
				// A null style is rejected with an exception, because UpdateGraphs reads
				// GraphsStyle members without checking.
				_graphsStyle = value ?? throw new NullReferenceException(nameof(value));
				OnPropertyChanged();
				UpdateGraphs();
			}
		}
		
		public Theme3Base Theme
		{
			get => _theme;
			set
			{
				if (value == _theme) return;
				_theme = value;
				OnPropertyChanged();
			}
		}

		public bool ShowMainData
		{
			get => _showMainData;
			set
			{
				if (value == _showMainData) return;
				_showMainData = value;
				OnPropertyChanged();
				// Showing or hiding the main data changes which y ranges go into the home bounds,
				// as well as which graphs are drawn.
				UpdateHomeBounds();
				UpdateGraphs();
			}
		}

		public bool ShowMinimumLine
		{
			get => _showMinimumLine;
			set
			{
				if (value == _showMinimumLine) return;
				_showMinimumLine = value;
				OnPropertyChanged();
				UpdateGraphs();
				UpdateHomeBounds();
			}
		}

		public bool ShowMaximumLine
		{
			get => _showMaximumLine;
			set
			{
				if (value == _showMaximumLine) return;
				_showMaximumLine = value;
				OnPropertyChanged();
				UpdateGraphs();
				UpdateHomeBounds();
			}
		}

		public bool ShowAverageLine
		{
			get => _showAverageLine;
			set
			{
				if (value == _showAverageLine) return;
				_showAverageLine = value;
				OnPropertyChanged();
				UpdateGraphs();
				UpdateHomeBounds();
			}
		}

		public bool ShowMedianLine
		{
			get => _showMedianLine;
			set
			{
				if (value == _showMedianLine) return;
				_showMedianLine = value;
				OnPropertyChanged();
				UpdateGraphs();
				UpdateHomeBounds();
			}
		}

		private TrendGraphStyle _mainDataGraphStyle = new TrendGraphStyle();
		public TrendGraphStyle MainDataGraphStyle
		{
			get => _mainDataGraphStyle;
			set
			{
				if (Equals(value, _mainDataGraphStyle)) return;
				// The kind stored here also controls how AppendToLimitSeries builds limit
				// segments. A change only affects data appended after it.
				_mainDataGraphStyle = value ?? throw new NullReferenceException(nameof(value));
				OnPropertyChanged();
				UpdateGraphs();
			}
		}

		public bool ShowMainDataPoints
		{
			get => _showMainDataPoints;
			set
			{
				if (value == _showMainDataPoints) return;
				_showMainDataPoints = value;
				OnPropertyChanged();
				UpdateGraphs();
			}
		}

		private TrendSigmaDisplay _sigmaDisplay = new TrendSigmaDisplay();
		public TrendSigmaDisplay SigmaDisplay
		{
			get => _sigmaDisplay;
			set
			{
				if (Equals(value, _sigmaDisplay)) return;
				// SigmaFactor is applied when points are appended, so a new factor only reshapes
				// the band after the next SetTrend. DisplayMode, by contrast, takes effect here at
				// once.
				_sigmaDisplay = value ?? throw new NullReferenceException(nameof(value));
				OnPropertyChanged();
				UpdateGraphs();
				UpdateHomeBounds();
			}
		}

		public bool ShowOhlcCandleSticks
		{
			get => _showOhlcCandleSticks;
			set
			{
				if (value == _showOhlcCandleSticks) return;
				_showOhlcCandleSticks = value;
				OnPropertyChanged();
				UpdateHomeBounds();
				UpdateGraphs();
			}
		}

        public int ClusterCount
		{
			get => _clusterCount;
			set
			{
				if (value == _clusterCount) return;
				_clusterCount = value;
				// Only the home bounds change; the graph list is not rebuilt.
				UpdateHomeBounds();
				OnPropertyChanged();
			}
		}
		public SCClusteredTrendChartXAxisType XAxisType
		{
			get => _xAxisType;
			set
			{
				if (value == _xAxisType) return;
				_xAxisType = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Set by UpdateHomeBounds and cleared to null there when there is no data or no defined y
		/// range.
		/// </summary>
		public IRange VisibleXRangeLimit
		{
			get => _visibleXRangeLimit;
			set
			{
				if (Equals(value, _visibleXRangeLimit)) return;
				_visibleXRangeLimit = value;
				OnPropertyChanged();
			}
		}

		private AxisScale _yAxisScale = new AxisScale();
		public AxisScale YAxisScale
		{
			get => _yAxisScale;
			set
			{
				if (Equals(value, _yAxisScale)) return;
				_yAxisScale = value ?? throw new NullReferenceException(nameof(value));
				OnPropertyChanged();
				// Clears the inherited IgnoreHomeBoundsChange flag before the new scale mode is
				// used to recompute the bounds.
				IgnoreHomeBoundsChange = false;
				UpdateHomeBounds();
			}
		}

		/// <summary>
		/// Limit values used only when SetTrend gets an empty or null trend, so the chart can still
		/// show limit lines. If this is null as well, nothing is plotted.
		/// </summary>
		public NumericalEvaluationDescription DefaultLimits
		{
			get => _defaultLimits;
			set
			{
				if (value == _defaultLimits) return;
				_defaultLimits = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Series are created once and kept for the life of the view model. SetTrend clears and
		/// refills these same instances rather than replacing them.
		/// </summary>
		public SCClusteredTrendChartViewModel()
		{
			Title = new SCChartTextViewModel();

			_trendDataSeries = new TrendyXyDataSeries<double, double>();
			_trendBandDataSeries = new TrendyXyyDataSeries<double, double>();

			_trendPointInformation = new List<SCClusteredTrendPointInformation>();

			_minimumLineDataSeries = new TrendyXyDataSeries<double, double>();
			_maximumLineDataSeries = new TrendyXyDataSeries<double, double>();
			_averageLineDataSeries = new TrendyXyDataSeries<double, double>();
			_medianLineDataSeries = new TrendyXyDataSeries<double, double>();
			_sigmaBandDataSeries = new TrendyXyyDataSeries<double, double>();
			_ohlcCandleSticksDataSeries = new TrendyOhlcDataSeries<double, double>();

			_errorPointsDataSeries = new TrendyXyDataSeries<double, double>();
			_warningPointsDataSeries = new TrendyXyDataSeries<double, double>();
			_nominalPointsDataSeries = new TrendyXyDataSeries<double, double>();
			_invalidPointsDataSeries = new TrendyXyDataSeries<double, double>();
			_unknownPointsDataSeries = new TrendyXyDataSeries<double, double>();

			_upperErrorDataSeries = new TrendyXyDataSeries<double, double>();
			_upperWarningDataSeries = new TrendyXyDataSeries<double, double>();
			_nominalDataSeries = new TrendyXyDataSeries<double, double>();
			_lowerWarningDataSeries = new TrendyXyDataSeries<double, double>();
			_lowerErrorDataSeries = new TrendyXyDataSeries<double, double>();
		}
		#endregion

		#region Update Methods

		/// <summary>
		/// Builds a new graph list and assigns it to Graphs in one step. The graph models take the
		/// current GraphsStyle values along with theme entry keys for each visual property. The
		/// five limit lines are always included, whatever the Show* toggles say.
		/// </summary>
		private void UpdateGraphs()
		{
			List<SCGraphViewModelBase> graphViewModels = new()
			{
				new SCLineGraphViewModel
				{
					Data = _upperErrorDataSeries,
					StrokeColor = GraphsStyle.ErrorLimitColor,
					StrokeColorThemeEntryKey = "LimitErrorColor",
					StrokeThickness = GraphsStyle.LimitStrokeThickness,
					StrokeThicknessThemeEntryKey = "LimitLineThickness",
					StrokeStyle = GraphsStyle.LimitStrokeStyle,
					StrokeStyleThemeEntryKey = "LimitLineStyle",
					ExtendToInfinity = true
				},
				new SCLineGraphViewModel
				{
					Data = _lowerErrorDataSeries,
					StrokeColor = GraphsStyle.ErrorLimitColor,
					StrokeColorThemeEntryKey = "LimitErrorColor",
					StrokeThickness = GraphsStyle.LimitStrokeThickness,
					StrokeThicknessThemeEntryKey = "LimitLineThickness",
					StrokeStyle = GraphsStyle.LimitStrokeStyle,
					StrokeStyleThemeEntryKey = "LimitLineStyle",
					ExtendToInfinity = true
				},
				new SCLineGraphViewModel
				{
					Data = _upperWarningDataSeries,
					StrokeColor = GraphsStyle.WarningLimitColor,
					StrokeColorThemeEntryKey = "LimitWarningColor",
					StrokeThickness = GraphsStyle.LimitStrokeThickness,
					StrokeThicknessThemeEntryKey = "LimitLineThickness",
					StrokeStyle = GraphsStyle.LimitStrokeStyle,
					StrokeStyleThemeEntryKey = "LimitLineStyle",
					ExtendToInfinity = true
				},
				new SCLineGraphViewModel
				{
					Data = _lowerWarningDataSeries,
					StrokeColor = GraphsStyle.WarningLimitColor,
					StrokeColorThemeEntryKey = "LimitWarningColor",
					StrokeThickness = GraphsStyle.LimitStrokeThickness,
					StrokeThicknessThemeEntryKey = "LimitLineThickness",
					StrokeStyle = GraphsStyle.LimitStrokeStyle,
					StrokeStyleThemeEntryKey = "LimitLineStyle",
					ExtendToInfinity = true
				},
				new SCLineGraphViewModel
				{
					Data = _nominalDataSeries,
					StrokeColor = GraphsStyle.NominalLimitColor,
					StrokeColorThemeEntryKey = "LimitNominalColor",
					StrokeThickness = GraphsStyle.LimitStrokeThickness,
					StrokeThicknessThemeEntryKey = "LimitLineThickness",
					StrokeStyle = GraphsStyle.LimitStrokeStyle,
					StrokeStyleThemeEntryKey = "LimitLineStyle",
					ExtendToInfinity = true
				}
			};

			// Each optional statistic line is added only while its toggle is on. UpdateHomeBounds
			// also leaves hidden lines out of the y range.
			if (ShowMinimumLine)
			{
				graphViewModels.Add(new SCLineGraphViewModel
				{
					Data = _minimumLineDataSeries,
					StrokeColor = GraphsStyle.MinimumLineColor,
					StrokeColorThemeEntryKey = "MinimumLineColor",
					StrokeThickness = GraphsStyle.MinimumLineStrokeThickness,
					StrokeThicknessThemeEntryKey = "MinimumLineThickness",
					StrokeStyle = GraphsStyle.MinimumLineStrokeStyle,
					StrokeStyleThemeEntryKey = "MinimumLineStyle"
				});
			}

			if (ShowMaximumLine)
			{
				graphViewModels.Add(new SCLineGraphViewModel
				{
					Data = _maximumLineDataSeries,
					StrokeColor = GraphsStyle.MaximumLineColor,
					StrokeColorThemeEntryKey = "MaximumLineColor",
					StrokeThickness = GraphsStyle.MaximumLineStrokeThickness,
					StrokeThicknessThemeEntryKey = "MaximumLineThickness",
					StrokeStyle = GraphsStyle.MaximumLineStrokeStyle,
					StrokeStyleThemeEntryKey = "MaximumLineStyle"
				});
			}

			if (ShowAverageLine)
			{
				graphViewModels.Add(new SCLineGraphViewModel
				{
					Data = _averageLineDataSeries,
					StrokeColor = GraphsStyle.AverageLineColor,
					StrokeColorThemeEntryKey = "AverageLineColor",
					StrokeThickness = GraphsStyle.AverageLineStrokeThickness,
					StrokeThicknessThemeEntryKey = "AverageLineThickness",
					StrokeStyle = GraphsStyle.AverageLineStrokeStyle,
					StrokeStyleThemeEntryKey = "AverageLineStyle"
				});
			}

			if (ShowMedianLine)
			{
				graphViewModels.Add(new SCLineGraphViewModel
				{
					Data = _medianLineDataSeries,
					StrokeColor = GraphsStyle.MedianLineColor,
					StrokeColorThemeEntryKey = "MedianLineColor",
					StrokeThickness = GraphsStyle.MedianLineStrokeThickness,
					StrokeThicknessThemeEntryKey = "MedianLineThickness",
					StrokeStyle = GraphsStyle.MedianLineStrokeStyle,
					StrokeStyleThemeEntryKey = "MedianLineStyle"
				});
			}

			// The sigma band is drawn only in SigmaBand mode. The same series serves as both the
			// upper and lower edge, with one fill color for either sign.
			if (SigmaDisplay.DisplayMode == TrendSigmaDisplayMode.SigmaBand)
			{
				graphViewModels.Add(new SCBandGraphViewModel
				{
					Data = _sigmaBandDataSeries,
					StrokeColor = GraphsStyle.SigmaBandColor,
					StrokeColorThemeEntryKey = "SigmaBandStrokeColor",
					Stroke2Color = GraphsStyle.SigmaBandColor,
					StrokeColor2ThemeEntryKey = "SigmaBandStrokeColor",
					StrokeThickness = GraphsStyle.SigmaBandStrokeThickness,
					StrokeThicknessThemeEntryKey = "SigmaBandStrokeThickness",
					PositiveFillColor = GraphsStyle.SigmaBandAreaColor,
					PositiveFillColorThemeEntryKey = "SigmaBandFillColor",
					NegativeFillColor = GraphsStyle.SigmaBandAreaColor,
					NegativeFillColorThemeEntryKey = "SigmaBandFillColor",
				});
			}

			if (ShowOhlcCandleSticks)
			{
				graphViewModels.Add(new SCOhlcGraphViewModel
				{
					Data = _ohlcCandleSticksDataSeries,
					StrokeThicknessThemeEntryKey = "OhlcStrokeThickness",

					UpWickColor = GraphsStyle.OhlcUpWickColor,
					UpWickColorThemeEntryKey = "OhlcUpWickColor",
					UpBodyColor = GraphsStyle.OhlcUpBodyColor,
					UpBodyColorThemeEntryKey = "OhlcUpBodyColor",
					DownWickColor = GraphsStyle.OhlcDownWickColor,
					DownWickColorThemeEntryKey = "OhlcDownWickColor",
					DownBodyColor = GraphsStyle.OhlcDownBodyColor,
					DownBodyColorThemeEntryKey = "OhlcDownBodyColor"
				});
			}

			if (ShowMainData)
			{
				// Line style draws the plain (x, value) series. Column, Impulse and Band draw
				// _trendBandDataSeries, whose second y is the baseline, so values below the
				// baseline take the negative colors. Any other kind adds no main graph.
				switch (MainDataGraphStyle.TrendGraphStyleKind)
				{
					case TrendGraphStyleKind.Line:
						graphViewModels.Add(new SCLineGraphViewModel
						{
							Data = _trendDataSeries,
							StrokeColor = GraphsStyle.TrendColor,
							StrokeColorThemeEntryKey = "TrendLineColor",
							StrokeThickness = GraphsStyle.TrendStrokeThickness,
							StrokeThicknessThemeEntryKey = "TrendLineThickness"
						});
						break;
					case TrendGraphStyleKind.Column:
						graphViewModels.Add(new SCColumnGraphViewModel
						{
							Data = _trendBandDataSeries,
							StrokeColor = GraphsStyle.TrendColor,
							StrokeColorThemeEntryKey = "TrendColumnPositiveStrokeColor",
							StrokeThickness = GraphsStyle.TrendStrokeThickness,
							StrokeThicknessThemeEntryKey = "TrendColumnStrokeThickness",
							FillColor = GraphsStyle.TrendPositiveAreaColor,
							FillColorThemeEntryKey = "TrendColumnPositiveFillColor",
							ColumnWidth = MainDataGraphStyle.ColumnWidth,
							UniformColumnWidth = MainDataGraphStyle.UniformColumnWidth,
							NegativeColor = GraphsStyle.TrendNegativeColor,
							NegativeColorThemeEntryKey = "TrendColumnNegativeStrokeColor",
							NegativeFillColor = GraphsStyle.TrendNegativeAreaColor,
							NegativeFillColorThemeEntryKey = "TrendColumnNegativeFillColor",
						});
						break;
					case TrendGraphStyleKind.Impulse:
						graphViewModels.Add(new SCStemGraphViewModel
						{
							Data = _trendBandDataSeries,
							StrokeColor = GraphsStyle.TrendColor,
							StrokeColorThemeEntryKey = "TrendImpulsePositiveColor",
							StrokeThickness = GraphsStyle.TrendStrokeThickness,
							StrokeThicknessThemeEntryKey = "TrendImpulseLineThickness",
							NegativeColor = GraphsStyle.TrendNegativeColor,
							NegativeColorThemeEntryKey = "TrendImpulseNegativeColor",
						});
						break;
					case TrendGraphStyleKind.Band:
						graphViewModels.Add(new SCBandGraphViewModel
						{
							Data = _trendBandDataSeries,
							StrokeColor = GraphsStyle.TrendColor,
							StrokeColorThemeEntryKey = "TrendBandStrokeColor",
							Stroke2Color = Colors.Transparent,
							StrokeThickness = GraphsStyle.TrendStrokeThickness,
							StrokeThicknessThemeEntryKey = "TrendColumnStrokeThickness",
							PositiveFillColor = GraphsStyle.TrendPositiveAreaColor,
							PositiveFillColorThemeEntryKey = "TrendBandPositiveFillColor",
							NegativeFillColor = GraphsStyle.TrendNegativeAreaColor,
							NegativeFillColorThemeEntryKey = "TrendBandNegativeFillColor",
						});
						break;
				}

				// Tolerance markers are added only when the main data is shown as well. Each level
				// draws from its own series, filled by the switch on point.Error in
				// AppendTrendInternal.
				if (ShowMainDataPoints)
				{
					graphViewModels.Add(new SCScatterGraphViewModel
					{
						Data = _unknownPointsDataSeries,
						MarkerColor = GraphsStyle.UnknownPointColor,
						MarkerColorThemeEntryKey = "UnknownPointColor",
						MarkerSize = GraphsStyle.UnknownPointSize,
						MarkerSizeThemeEntryKey = "UnknownPointSize"
					});

					graphViewModels.Add(new SCScatterGraphViewModel
					{
						Data = _nominalPointsDataSeries,
						MarkerColor = GraphsStyle.NominalPointColor,
						MarkerColorThemeEntryKey = "NormalPointColor",
						MarkerSize = GraphsStyle.NominalPointSize,
						MarkerSizeThemeEntryKey = "NormalPointSize"
					});

					graphViewModels.Add(new SCScatterGraphViewModel
					{
						Data = _invalidPointsDataSeries,
						MarkerColor = GraphsStyle.InvalidPointColor,
						MarkerColorThemeEntryKey = "InvalidPointColor",
						MarkerSize = GraphsStyle.InvalidPointSize,
						MarkerSizeThemeEntryKey = "InvalidPointSize"
					});

					graphViewModels.Add(new SCScatterGraphViewModel
					{
						Data = _warningPointsDataSeries,
						MarkerColor = GraphsStyle.WarningPointColor,
						MarkerColorThemeEntryKey = "WarningPointColor",
						MarkerSize = GraphsStyle.WarningPointSize,
						MarkerSizeThemeEntryKey = "WarningPointSize"
					});

					graphViewModels.Add(new SCScatterGraphViewModel
					{
						Data = _errorPointsDataSeries,
						MarkerColor = GraphsStyle.ErrorPointColor,
						MarkerColorThemeEntryKey = "ErrorPointColor",
						MarkerSize = GraphsStyle.ErrorPointSize,
						MarkerSizeThemeEntryKey = "ErrorPointSize"
					});
				}
			}

			Graphs = graphViewModels;
		}
		#endregion

		#region Public Interface

		/// <summary>
		/// Runs inside SuspendUpdates and under UpdateLock, so the chart never sees a half-cleared
		/// set of series. UpdateHomeBounds runs after the lock is released but before the
		/// suspension ends.
		/// </summary>
		public void SetTrend(List<ClusterData> trend, int? forcedCount)
		{
			using (SuspendUpdates())
			{
				lock (UpdateLock)
				{
					_forcedCount = forcedCount;

					_trendDataSeries.Clear();
					_trendBandDataSeries.Clear();
					_trendPointInformation.Clear();
					_trendPointInformationIndex = 0;
					_lastX = 0;

					_minimumLineDataSeries.Clear();
					_maximumLineDataSeries.Clear();
					_averageLineDataSeries.Clear();
					_medianLineDataSeries.Clear();
					_sigmaBandDataSeries.Clear();
					_ohlcCandleSticksDataSeries.Clear();

					_errorPointsDataSeries.Clear();
					_warningPointsDataSeries.Clear();
					_nominalPointsDataSeries.Clear();
					_invalidPointsDataSeries.Clear();
					_unknownPointsDataSeries.Clear();

					_upperErrorDataSeries.Clear();
					// The last limit values are reset to NaN so that the first limit value of the
					// new trend never inserts a line break.
					_upperErrorLastY = double.NaN;
					_upperWarningDataSeries.Clear();
					_upperWarningLastY = double.NaN;
					_nominalDataSeries.Clear();
					_nominalLastY = double.NaN;
					_lowerWarningDataSeries.Clear();
					_lowerWarningLastY = double.NaN;
					_lowerErrorDataSeries.Clear();
					_lowerErrorLastY = double.NaN;

					AppendTrendInternal(trend);
				}

				UpdateHomeBounds();
			}
		}

		public void AppendTrend(Math.Calculation.Trend trend)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Takes no lock of its own; SetTrend calls it under UpdateLock after clearing every
		/// series.
		/// </summary>
		public void AppendTrendInternal(List<ClusterData> trend)
		{
			// for empty trend we add 1 empty cluster to be able to create a default empty plot with default limit values
			if (trend == null || trend.Count == 0)
			{
				// Synthesizes a single NaN-valued cluster that carries the default limits, so the
				// limit series still get a point at x = 1. With no DefaultLimits, it returns
				// before trimming anything.
				var defaultLimits = DefaultLimits;
				if (defaultLimits == null) return;

				trend = new List<ClusterData>
				{
					new ClusterData
					{
						ClusterId = "0",
						EvaluationData = defaultLimits,
						Minimum = double.NaN,
						Maximum = double.NaN,
						Average = double.NaN,
						Median = double.NaN,
						Value = double.NaN,
					}
				};
			}

            foreach (var point in trend)
            {
                // CurrentX is computed before the null check, but _lastX only advances for
                // non-null points. A null entry therefore leaves no gap: the next cluster takes
                // the same x.
                var currentX = _lastX + 1;

                if (point is null)
                {
                    continue;
                }

                var yValue = point.Value;
                _trendDataSeries.Append(currentX, yValue);
                _minimumLineDataSeries.Append(currentX, point.Minimum);
                _maximumLineDataSeries.Append(currentX, point.Maximum);
                _averageLineDataSeries.Append(currentX, point.Average);
                _medianLineDataSeries.Append(currentX, point.Median);

                // Each point goes into exactly one tolerance marker series. An Error value outside
                // these five cases gets no marker but still appears in the trend series.
                switch (point.Error)
                {
                    case ToleranceLevel.Unknown:
                        _unknownPointsDataSeries.Append(currentX, yValue);
                        break;
                    case ToleranceLevel.Invalid:
                        _invalidPointsDataSeries.Append(currentX, yValue);
                        break;
                    case ToleranceLevel.NominalValues:
                        _nominalPointsDataSeries.Append(currentX, yValue);
                        break;
                    case ToleranceLevel.Warning:
                        _warningPointsDataSeries.Append(currentX, yValue);
                        break;
                    case ToleranceLevel.Error:
                        _errorPointsDataSeries.Append(currentX, yValue);
                        break;
                }

                var evalData = point.EvaluationData;
                // Clusters without evaluation data add nothing to the limit series, and the *LastY
                // values keep their previous state.
                if (evalData is not null)
                {
                    AppendToLimitSeries(_upperErrorDataSeries, currentX, evalData.MaxErrorValue, ref _upperErrorLastY);
                    AppendToLimitSeries(_upperWarningDataSeries, currentX, evalData.MaxWarningValue, ref _upperWarningLastY);
                    AppendToLimitSeries(_nominalDataSeries, currentX, evalData.NominalValue, ref _nominalLastY);
                    AppendToLimitSeries(_lowerWarningDataSeries, currentX, evalData.MinWarningValue, ref _lowerWarningLastY);
                    AppendToLimitSeries(_lowerErrorDataSeries, currentX, evalData.MinErrorValue, ref _lowerErrorLastY);
                }

                // The baseline is the nominal limit only when FromNominal is set and a nominal
                // value is known. That value may already have been updated for this cluster just
                // above. Otherwise ZeroLineY is used. For example, value 12 with nominal 10 is
                // appended as (x, 12, 10).
                _trendBandDataSeries.Append(currentX, yValue, double.IsNaN(_nominalLastY) || !MainDataGraphStyle.FromNominal ? MainDataGraphStyle.ZeroLineY : _nominalLastY);
                var avg = point.Average;
                // The band spans Average ± SigmaFactor·Sigma. For example, an average of 10, a
                // sigma of 2 and a factor of 3 give an upper edge of 16 and a lower edge of 4.
                var stdDev = SigmaDisplay.SigmaFactor * point.Sigma;

                _sigmaBandDataSeries.Append(currentX, avg + stdDev, avg - stdDev);
                // Candles use First as open, Maximum as high, Minimum as low and Last as close.
                _ohlcCandleSticksDataSeries.Append(currentX, point.First, point.Maximum, point.Minimum, point.Last);

                var info = new SCClusteredTrendPointInformation
                {
                    Data = point
                };
                _trendPointInformation.Add(info);

                // This must come after the AppendToLimitSeries calls, which read _lastX as the
                // previous cluster's x when they place a break.
                _lastX = currentX;
            }

			CutAllDataSeriesToTrendSize();
        }

        /// <summary>
        /// Rounds x to the nearest cluster position with Math.Round's default to-even rounding, so
        /// 3.4 gives 3 and 2.5 gives 2. An x that does not land exactly on a cluster returns an
        /// empty information object.
        /// </summary>
        public SCClusteredTrendPointInformation GetTrendPointInformationAt(IComparable x)
		{
			lock (UpdateLock)
			{
				var index = _trendDataSeries.FindIndex(System.Math.Round((double)x), SearchMode.Exact);
				if (index == -1) return new SCClusteredTrendPointInformation();

				index += (int)_trendPointInformationIndex;
				var count = _trendPointInformation.Count;
				try
				{
					// The index is wrapped by the list size. An empty list makes the modulo throw
					// DivideByZeroException, which is turned into an empty result.
					return _trendPointInformation[index % count];
				}
				catch (DivideByZeroException)
				{
					return new SCClusteredTrendPointInformation();
				}
			}
		}

		/// <summary>
		/// When both bounds are DateTime values, they are used directly. Otherwise, chart x
		/// positions are mapped to cluster time stamps.
		/// </summary>
		public DateRange GetDateRangeFor(IComparable x1, IComparable x2)
		{
			lock (UpdateLock)
			{
				if (x1 is DateTime time1 && x2 is DateTime time2)
				{
					return new DateRange(time1, time2);
				}

				// Rounding the start down and the end up widens the range to whole clusters. For
				// example, 2.3 to 4.6 maps to the clusters at x = 2 and x = 5.
				var index1 = _trendDataSeries.FindIndex(x1, SearchMode.RoundDown);
				var index2 = _trendDataSeries.FindIndex(x2, SearchMode.RoundUp);
				if (index1 == -1 || index2 == -1) return new DateRange();
				index1 += (int)_trendPointInformationIndex;
				index2 += (int)_trendPointInformationIndex;

				return new DateRange(_trendPointInformation[index1 % _trendPointInformation.Count].TimeStamp,
					_trendPointInformation[index2 % _trendPointInformation.Count].TimeStamp);
			}
		}

		#endregion

		#region Method
		
		/// <summary>
		/// Home x range is the last clusterCount positions. The visible limit reaches back to
		/// -clusterCount so that a short trend can still be panned to a full window. For example,
		/// 20 clusters with ClusterCount 5 give a home x range of 15–20 and a visible limit of
		/// -5–20. The y range is the union of the windowed ranges of the series chosen by the scale
		/// mode.
		/// </summary>
		private void UpdateHomeBounds()
		{
			if (_trendDataSeries.Count == 0)
			{
				VisibleXRangeLimit = null;
				HomeBounds = null;
				return;
			}

			var clusterCount = _forcedCount ?? ClusterCount;

			// Cluster x positions run from 1 to Count, so this window covers the last clusterCount
			// of them. If clusterCount exceeds Count, the minimum goes below zero.
			var xRange = new DoubleRange(_trendDataSeries.Count - clusterCount, _trendDataSeries.Count);
			var yXRange = xRange;

			var visibleXRange = new DoubleRange(System.Math.Min(-clusterCount, xRange.Min), xRange.Max);

			var yRanges = new List<DoubleRange>();

			// Custom mode uses the user's Min and Max as the only y range and skips all series.
			if (YAxisScale.AxisScaleMode == AxisScaleMode.Custom)
			{
				yRanges.Add(new DoubleRange(YAxisScale.Min, YAxisScale.Max));
			}
			else
			{
				var hasLimitSeries = _upperErrorDataSeries.Count > 0 || _upperWarningDataSeries.Count > 0 ||
					_nominalDataSeries.Count > 0 || _lowerWarningDataSeries.Count > 0 || _lowerErrorDataSeries.Count > 0;

				// For any kind other than Line, the main data lives in the band series, so that
				// series decides whether trend data exists.
				var hasTrendSeries = MainDataGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Line ? _trendDataSeries.Count > 0 : _trendBandDataSeries.Count > 0;
				// Data ranges are used in Default and IgnoreLimits modes, and in any mode when no
				// limit series has points, such as ForceLimits without limits.
				if (YAxisScale.AxisScaleMode == AxisScaleMode.IgnoreLimits || !hasLimitSeries || YAxisScale.AxisScaleMode == AxisScaleMode.Default)
				{
					if (ShowMainData)
						yRanges.Add(MainDataGraphStyle.TrendGraphStyleKind == TrendGraphStyleKind.Line ?
                            _trendDataSeries.GetWindowedYRange(yXRange).AsDoubleRange() :
                            _trendBandDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());

                    if (ShowMinimumLine)
						yRanges.Add(_minimumLineDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());

					if (ShowMaximumLine)
						yRanges.Add(_maximumLineDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());

					if (ShowAverageLine)
						yRanges.Add(_averageLineDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());

					if (ShowMedianLine)
						yRanges.Add(_medianLineDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());

					if (SigmaDisplay.DisplayMode == TrendSigmaDisplayMode.SigmaBand)
						yRanges.Add(_sigmaBandDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());

					if (ShowOhlcCandleSticks)
						yRanges.Add(_ohlcCandleSticksDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());
				}

				// Limit ranges are used in Default and ForceLimits modes, and in any mode when
				// there is no trend data. Empty limit series give undefined ranges, which are
				// filtered out below.
				if (YAxisScale.AxisScaleMode == AxisScaleMode.ForceLimits || !hasTrendSeries || YAxisScale.AxisScaleMode == AxisScaleMode.Default)
				{
					yRanges.Add(_upperErrorDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());
					yRanges.Add(_upperWarningDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());
					yRanges.Add(_nominalDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());
					yRanges.Add(_lowerWarningDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());
					yRanges.Add(_lowerErrorDataSeries.GetWindowedYRange(yXRange).AsDoubleRange());
				}
            }

			// Only defined ranges take part. The first one seeds the fold, and union with itself
			// leaves it unchanged. If none are defined, both bounds are cleared below.
			var aggregateYRange = yRanges.FirstOrDefault(x => x.IsDefined);
			if (aggregateYRange is not null)
			{
				aggregateYRange = yRanges.Where(x => x.IsDefined).Aggregate(aggregateYRange, (x, y) => x.Union(y).AsDoubleRange());
				// if aggregate range is zero, we can not display the graph because we take logarithm of the series in order to respect aspect ratio
				if (aggregateYRange.IsZero)
				{
					// A zero-height range, for example all values equal to 5, is widened by 1 on
					// each side to 4–6.
					aggregateYRange.SetMinMax(aggregateYRange.Min - 1, aggregateYRange.Max + 1);
				}

				VisibleXRangeLimit = visibleXRange;
				HomeBounds = new[] { xRange, aggregateYRange };
			}
			else
			{
				VisibleXRangeLimit = null;
				HomeBounds = null;
			}
		}

		/// <summary>
		/// For Column, Impulse and Band styles, every non-NaN limit value is appended as a point.
		/// For Line style, each run of equal values becomes its own segment. When the value
		/// changes, a NaN is placed at the previous cluster's x to break the line. When the value
		/// turns NaN, a NaN at the current x ends the open segment.
		/// </summary>
		private void AppendToLimitSeries(XyDataSeries<double, double> limitDataSeries, double x, double limitValue, ref double limitLastY)
		{
			if (MainDataGraphStyle.TrendGraphStyleKind != TrendGraphStyleKind.Line)
			{
                if (!double.IsNaN(limitValue))
                {
                    limitDataSeries.Append(x, limitValue);
                    limitLastY = limitValue;
                }
			}
			else
			{
                if (!double.IsNaN(limitValue))
                {
                    if (!double.IsNaN(limitLastY) && limitLastY != limitValue)
                    {
                        // For example, values 5, 5, 7 at x = 1, 2, 3 produce (1,5), (2,5),
                        // (2,NaN), (3,7). The 5 and 7 runs stay unconnected instead of being
                        // joined by a sloped line.
                        limitDataSeries.Append(_lastX, double.NaN);
                    }

                    limitDataSeries.Append(x, limitValue);
                    limitLastY = limitValue;
                }
                else if (!double.IsNaN(limitLastY))
                {
                    limitDataSeries.Append(x, double.NaN);
                    limitLastY = double.NaN;
                }
            }
        }

        /// <summary>
        /// Only the marker and limit series are trimmed, against the trend series' smallest x. The
        /// statistic, sigma, candlestick and band series are left as they are.
        /// </summary>
        private void CutAllDataSeriesToTrendSize()
        {
            var xMin = (double)_trendDataSeries.XMin;
			CutDataSeriesToXMin(_errorPointsDataSeries, xMin);
			CutDataSeriesToXMin(_warningPointsDataSeries, xMin);
			CutDataSeriesToXMin(_nominalPointsDataSeries, xMin);
			CutDataSeriesToXMin(_invalidPointsDataSeries, xMin);
			CutDataSeriesToXMin(_unknownPointsDataSeries, xMin);
			CutDataSeriesToXMin(_upperErrorDataSeries, xMin);
			CutDataSeriesToXMin(_upperWarningDataSeries, xMin);
			CutDataSeriesToXMin(_nominalDataSeries, xMin);
			CutDataSeriesToXMin(_lowerWarningDataSeries, xMin);
			CutDataSeriesToXMin(_lowerErrorDataSeries, xMin);
		}

		/// <summary>
		/// RoundDown finds the last point at or below xMin. Everything before that point is
		/// removed, so one point at or before xMin is kept. An index of 0 or -1 leaves the series
		/// unchanged.
		/// </summary>
		private static void CutDataSeriesToXMin(XyDataSeries<double, double> dataSeries, double xMin)
		{
			var index = dataSeries.FindIndex(xMin, SearchMode.RoundDown);
			if (index > 0)
			{
				dataSeries.RemoveRange(0, index);
			}
		}

		#endregion
	}
}
