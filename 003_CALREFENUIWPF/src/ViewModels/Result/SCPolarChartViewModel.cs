/*
 * Turns one polar result into points on a complex-plane chart and sets the chart's home range.
 * SetValue stores the new PolarViewItemData, and UpdatePoints rebuilds the shared _dataSeries by
 * putting the result's complex value into one of five tolerance-level series. UpdateGraphs then
 * wraps each series in a scatter graph view model whose marker color and size come from theme
 * entry keys. UpdateHomeBounds sizes both axes from the evaluation limit magnitudes and the result
 * magnitude, unless an axis scale is set to Manual. Order matters: the points must be rebuilt
 * before the graphs are built, and EvaluationDescription must be set before the bounds are
 * computed.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.ResultView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a view model for a polar chart.
    /// </summary>
    public class SCPolarChartViewModel : SCChartViewModelBase
    {
        #region Fields

        /// <summary>
        /// Both scales start as non-null instances, and their setters reject null, so
        /// UpdateHomeBounds can normally read Min, Max and AxisScaleMode without a null check.
        /// </summary>
        private AxisScale _xAxisScale = new AxisScale();
        private AxisScale _yAxisScale = new AxisScale();

        private ComplexEvaluationDescription _evaluationDescription;

        private LazyLocalizationString _xAxisLabel;
        private LazyLocalizationString _yAxisLabel;
        private string _axisNumberFormat;

        private PolarViewItemData _value;
        private bool _showSchematic;
        private Theme3Base _theme;

        /// <summary>
        /// UpdatePoints replaces this object rather than clearing it. Graph view models built
        /// earlier keep the old series, so UpdateGraphs has to run after UpdatePoints to pick up
        /// the new points.
        /// </summary>
        private PointDataSeries _dataSeries = new PointDataSeries();

        #endregion

        #region Properties
        #region Texts

        /// <summary>
        /// Gets the view model for the title annotation of the chart.
        /// </summary>
        public SCChartTextViewModel Title { get; }

        #endregion

        #region DataSeries
        /// <summary>
        /// Gets the evaluation description.
        /// </summary>
        public ComplexEvaluationDescription EvaluationDescription
        {
            get { return _evaluationDescription; }
            set
            {
                // Equals(object, object) uses the description's own equality, so an equal
                // description does not raise PropertyChanged again.
                if (Equals(value, _evaluationDescription)) return;

                _evaluationDescription = value;
                OnPropertyChanged(nameof(EvaluationDescription));
            }
        }

        #endregion

        #region Axes

        /// <summary>
        /// Gets or sets the X axis label to be shown.
        /// </summary>
        public LazyLocalizationString XAxisLabel
        {
            get { return _xAxisLabel; }
            set
            {
                if (value == _xAxisLabel) return;

                _xAxisLabel = value;
                OnPropertyChanged(nameof(XAxisLabel));
            }
        }

        /// <summary>
        /// Gets or sets the Y axis label to be shown.
        /// </summary>
        public LazyLocalizationString YAxisLabel
        {
            get { return _yAxisLabel; }
            set
            {
                if (value == _yAxisLabel) return;

                _yAxisLabel = value;
                OnPropertyChanged(nameof(YAxisLabel));
            }
        }

        /// <summary>
        /// Gets or sets the format specifier of the number type labels of the axes.
        /// </summary>
        public string AxisNumberFormat
        {
            get { return _axisNumberFormat; }
            set
            {
                if (value == _axisNumberFormat) return;

                _axisNumberFormat = value;
                OnPropertyChanged(nameof(AxisNumberFormat));
            }
        }

        public AxisScale XAxisScale
        {
            get { return _xAxisScale; }
            set
            {
                if (Equals(value, _xAxisScale)) return;

                // A null value gets past the Equals check whenever the current scale is non-null.
                // It then throws before the field is assigned, so the previous scale stays in
                // place.
                _xAxisScale = value ?? throw new NullReferenceException(nameof(value));
                OnPropertyChanged(nameof(XAxisScale));

                // Clears the base class flag IgnoreHomeBoundsChange and then recomputes the bounds
                // at once. A changed scale, such as switching to Manual with new Min and Max, is
                // therefore reflected in HomeBounds straight away.
                IgnoreHomeBoundsChange = false;
                UpdateHomeBounds();
            }
        }

        public AxisScale YAxisScale
        {
            get { return _yAxisScale; }
            set
            {
                if (Equals(value, _yAxisScale)) return;

                _yAxisScale = value ?? throw new NullReferenceException(nameof(value));
                OnPropertyChanged(nameof(YAxisScale));

                IgnoreHomeBoundsChange = false;
                UpdateHomeBounds();
            }
        }

        /// <summary>
        /// Gets or sets the value the chart should be updated with.
        /// </summary>
        public PolarViewItemData Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        #endregion

        #region Visualization and Functionality

        /// <summary>
        /// Gets whether to show the schematic.
        /// </summary>
        public bool ShowSchematic
        {
            get { return _showSchematic; }
            set
            {
                if (value == _showSchematic) return;

                _showSchematic = value;
                OnPropertyChanged(nameof(ShowSchematic));
            }
        }

        /// <summary>
        /// Gets or sets the theme to be used for the <see cref="SCPolarChartViewModel"/>.
        /// </summary>
        public Toolkit.Product.Theming.Theme3Base Theme
        {
            get { return _theme; }
            set
            {
                if (value == _theme) return;

                _theme = value;
                OnPropertyChanged(nameof(Theme));
            }
        }

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SCPolarChartViewModel class.
        /// </summary>
        public SCPolarChartViewModel()
        {
            // Title is get-only and created once here, so bindings to it and to its members last
            // for the whole lifetime of the chart view model.
            Title = new SCChartTextViewModel();
        }

        #endregion

        /// <summary>
        /// Updates the graph.
        /// </summary>
        private void UpdateGraphs()
        {
            // Five scatter graphs are built, one per tolerance series. UpdatePoints puts a point
            // into at most one of them, so at least four are empty after each update. Only theme
            // keys are set here, so the marker colors and sizes depend on the theme entries with
            // these names.
            List<SCGraphViewModelBase> graphs = new List<SCGraphViewModelBase>
            {
                new SCScatterGraphViewModel()
                {
                    Data=_dataSeries.UnknownPoints,
                    MarkerColorThemeEntryKey="UnknownPointColor",
                    MarkerSizeThemeEntryKey="UnknownPointSize",
                },
                new SCScatterGraphViewModel()
                {
                    Data=_dataSeries.NominalPoints,
                    MarkerColorThemeEntryKey="NormalPointColor",
                    MarkerSizeThemeEntryKey="NormalPointSize",
                },
                new SCScatterGraphViewModel()
                {
                    Data=_dataSeries.InvalidPoints,
                    MarkerColorThemeEntryKey="InvalidPointColor",
                    MarkerSizeThemeEntryKey="InvalidPointSize",
                },
                new SCScatterGraphViewModel()
                {
                    Data=_dataSeries.WarningPoints,
                    MarkerColorThemeEntryKey="WarningPointColor",
                    MarkerSizeThemeEntryKey="WarningPointSize",
                },
                new SCScatterGraphViewModel()
                {
                    Data=_dataSeries.ErrorPoints,
                    MarkerColorThemeEntryKey="ErrorPointColor",
                    MarkerSizeThemeEntryKey="ErrorPointSize",
                }
            };

            // A new list is assigned on every call instead of changing the existing collection, so
            // anything bound to Graphs sees a replacement.
            Graphs=graphs;
        }

        /// <summary>
        /// Sets the <see cref="Value"/>.
        /// </summary>
        public void SetValue(PolarViewItemData value)
        {
            // All of Value, the points, the description, the graphs and the bounds are changed
            // inside one SuspendUpdates scope from the base class.
            using (SuspendUpdates())
            {
                // The lock covers swapping Value, the point series and EvaluationDescription, so
                // these change together. Graphs and bounds are rebuilt after the lock is released.
                lock (UpdateLock)
                {
                    var previousValue = Value;
                    Value = value;

                    // previousValue is captured before the assignment. Passing the same value
                    // again therefore keeps the existing points and description, but the graphs
                    // and bounds are still rebuilt below.
                    if (value != previousValue)
                    {
                        UpdatePoints();

                        // A null value or a null Result gives a null description, and
                        // UpdateHomeBounds then skips the limit magnitudes.
                        EvaluationDescription = value?.Result?.EvaluationData;
                    }
                }

                UpdateGraphs();
                UpdateHomeBounds();
            }
        }

        /// <summary>
        /// Updates data series collecting data point information related to the phasors.
        /// </summary>
        private void UpdatePoints()
        {
            // A fresh series is created first, so a null result leaves all five series empty and
            // nothing is plotted.
            _dataSeries = new PointDataSeries();
            var result = Value?.Result;

            if (result == null)
            {
                return;
            }

            // The real part becomes X and the imaginary part becomes Y. A ToleranceLevel not
            // listed here matches no case, so the result gets no point.
            switch (result.Error)
            {
                case ToleranceLevel.Error:
                    _dataSeries.ErrorPoints.Append(result.Value.Real, result.Value.Imaginary);
                    break;
                case ToleranceLevel.Warning:
                    _dataSeries.WarningPoints.Append(result.Value.Real, result.Value.Imaginary);
                    break;
                case ToleranceLevel.OK:
                    _dataSeries.NominalPoints.Append(result.Value.Real, result.Value.Imaginary);
                    break;
                case ToleranceLevel.Invalid:
                    _dataSeries.InvalidPoints.Append(result.Value.Real, result.Value.Imaginary);
                    break;
                case ToleranceLevel.Undetermined:
                    _dataSeries.UnknownPoints.Append(result.Value.Real, result.Value.Imaginary);
                    break;
            }
        }

        /// <summary>
        /// Updates the range of the axes based on the <see cref="Value"/> and the <see cref="EvaluationDescription"/>.
        /// </summary>
        private void UpdateHomeBounds()
        {
            // Without a value there is no home range; HomeBounds becomes null rather than a
            // default range.
            if (Value == null)
            {
                HomeBounds = null;
                return;
            }

            // maxValue ends as the largest non-NaN value among the five limit magnitudes and the
            // result magnitude. Starting from 0 means negative values never win. Example: limits
            // 2.5, 2 and 1 with a result magnitude of 3.2 give 3.2, so both axes default to [-3.2,
            // 3.2].
            double maxValue = 0;
            if (EvaluationDescription != null)
            {
                if (!double.IsNaN(EvaluationDescription.MaxErrorMagnitudeValue))
                    maxValue = System.Math.Max(maxValue, EvaluationDescription.MaxErrorMagnitudeValue);

                if (!double.IsNaN(EvaluationDescription.MaxWarningMagnitudeValue))
                    maxValue = System.Math.Max(maxValue, EvaluationDescription.MaxWarningMagnitudeValue);

                if (!double.IsNaN(EvaluationDescription.NominalMagnitudeValue))
                    maxValue = System.Math.Max(maxValue, EvaluationDescription.NominalMagnitudeValue);

                if (!double.IsNaN(EvaluationDescription.MinWarningMagnitudeValue))
                    maxValue = System.Math.Max(maxValue, EvaluationDescription.MinWarningMagnitudeValue);

                if (!double.IsNaN(EvaluationDescription.MinErrorMagnitudeValue))
                    maxValue = System.Math.Max(maxValue, EvaluationDescription.MinErrorMagnitudeValue);
            }

            if (Value.Result != null && !double.IsNaN(Value.Result.Value.Magnitude))
                maxValue = System.Math.Max(maxValue, Value.Result.Value.Magnitude);

            // This covers the case where every value is NaN, zero or negative. Both axes then fall
            // back to [-1, 1] instead of a zero-width range.
            if (maxValue == 0)
                maxValue = 1;

            // A Manual scale uses its own limits, ordered so that a reversed pair still works: Min
            // = 5 and Max = -5 give [-5, 5]. Any other mode gets a symmetric range around the
            // origin, so the chart is centered on zero.
            var homeXBounds = XAxisScale != null && XAxisScale.AxisScaleMode == AxisScaleMode.Manual
                ? new DoubleRange(System.Math.Min(XAxisScale.Min, XAxisScale.Max), System.Math.Max(XAxisScale.Min, XAxisScale.Max))
                : new DoubleRange(-maxValue, maxValue);

            var homeYBounds = YAxisScale != null && YAxisScale.AxisScaleMode == AxisScaleMode.Manual
                ? new DoubleRange(System.Math.Min(YAxisScale.Min, YAxisScale.Max), System.Math.Max(YAxisScale.Min, YAxisScale.Max))
                : new DoubleRange(-maxValue, maxValue);

            // The array order is X range first, then Y range.
            HomeBounds = new IRange[]{homeXBounds,homeYBounds};
        }

        /// <summary>
        /// Represents collections containing information relating to the points added to a <see cref="SCPolarChart"/>.
        /// </summary>
        private class PointDataSeries
        {
            #region Properties

            /// <summary>
            /// Gets point information collection for points having <see cref="EvaluationError.Error"/> error.
            /// </summary>
            public IDataSeries<double,double> ErrorPoints { get;  }

            /// <summary>
            /// Gets point information collection for points having <see cref="EvaluationError.Warning"/> error.
            /// </summary>
            public IDataSeries<double, double> WarningPoints { get; }

            /// <summary>
            /// Gets point information collection for points having <see cref="EvaluationError.None"/> error.
            /// </summary>
            public IDataSeries<double, double> NominalPoints { get;  }

            /// <summary>
            /// Gets point information collection for points having <see cref="EvaluationError.OutOfSystemRange"/> error.
            /// </summary>
            public IDataSeries<double, double> InvalidPoints { get; }

            /// <summary>
            /// Gets point information collection for points having <see cref="EvaluationError.Calculation"/> error.
            /// </summary>
            public IDataSeries<double, double> UnknownPoints { get; }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the PointDataSeries class.
            /// </summary>
            public PointDataSeries()
            {
                // Each series accepts unsorted data, so points can be appended without their X
                // values (the real parts) being in ascending order.
                ErrorPoints = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };
                WarningPoints = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };
                NominalPoints = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };
                InvalidPoints = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };
                UnknownPoints = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };
            }

            #endregion
        }
    }
}
