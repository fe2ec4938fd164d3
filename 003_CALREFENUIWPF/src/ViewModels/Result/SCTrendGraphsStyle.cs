using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Factories;
using CALREFEN.UI.WPF.Modifiers;
using CALREFEN.UI.WPF.Services;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a style of a trend graph.
    /// </summary>
    public class SCTrendGraphsStyle
    {
        #region Properties

        #region Error Limit

        /// <summary>
        /// Gets or sets the color of the error limit lines. Ignored if error limits are not supposed to be shown for the
        /// related trend graph.
        /// </summary>
        public Color ErrorLimitColor { get; set; }

        #endregion

        #region Warning Limit

        /// <summary>
        /// Gets or sets the color of the warning limit lines. Ignored if warning limits are not supposed to be shown for the
        /// related trend graph.
        /// </summary>
        public Color WarningLimitColor { get; set; }

        #endregion

        #region Nominal Limit

        /// <summary>
        /// Gets or sets the color of the nominal limit line. Ignored if nominal limits are not supposed to be shown for the
        /// related trend graph.
        /// </summary>
        public Color NominalLimitColor { get; set; }

        #endregion

        #region Shared Limit Styles

        /// <summary>
        /// Gets or sets the stroke thickness of the limit lines. Ignored if limits are not supposed to be shown for the
        /// related trend graph.
        /// </summary>
        public double LimitStrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the stroke style of the limit lines. Ignored if limits are not supposed to be shown for the
        /// related trend graph.
        /// </summary>
        public StrokeStyle LimitStrokeStyle { get; set; }

        #endregion

        #region Error Data Points

        /// <summary>
        /// Gets or sets the color of the error data points related to the data points having the severity of
        /// <see cref="LimitSeverity.Error"/> in a trend graph.
        /// </summary>
        public Color ErrorPointColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the error data points related to the data points having the severity of
        /// <see cref="LimitSeverity.Error"/> in a trend graph.
        /// </summary>
        public double ErrorPointSize { get; set; }

        #endregion

        #region Warning Data Points

        /// <summary>
        /// Gets or sets the color of the warning data points related to the data points having the severity of
        /// <see cref="LimitSeverity.Warning"/> in a trend graph.
        /// </summary>
        public Color WarningPointColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the warning data points related to the data points having the severity of
        /// <see cref="LimitSeverity.Warning"/> in a trend graph.
        /// </summary>
        public double WarningPointSize { get; set; }

        #endregion

        #region Nominal Data Points

        /// <summary>
        /// Gets or sets the color of the nominal data points related to the data points having the severity of
        /// <see cref="LimitSeverity.None"/> in a trend graph.
        /// </summary>
        public Color NominalPointColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the nominal data points related to the data points having the severity of
        /// <see cref="LimitSeverity.None"/> in a trend graph.
        /// </summary>
        public double NominalPointSize { get; set; }

        #endregion

        #region Unknown Data Points

        /// <summary>
        /// Gets or sets the color of the unknown data points related to the data points having the severity of
        /// <see cref="LimitSeverity.Calculation"/> in a trend graph.
        /// </summary>
        public Color UnknownPointColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the unknown data points related to the data points having the severity of
        /// <see cref="LimitSeverity.Calculation"/> in a trend graph.
        /// </summary>
        public double UnknownPointSize { get; set; }

        #endregion

        #region Invalid Data Points

        /// <summary>
        /// Gets or sets the color of the invalid data points related to the data points not being within the intervals of values defined for the clusters.
        /// <see cref="LimitSeverity.OutOfRange"/> in a trend graph.
        /// </summary>
        public Color InvalidPointColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the invalid data points related to the data points not being within the intervals of values defined for the clusters.
        /// <see cref="LimitSeverity.OutOfRange"/> in a trend graph.
        /// </summary>
        public double InvalidPointSize { get; set; }

        #endregion

        #region Trend
        /// <summary>
        /// Gets the color of the trend line, which connects the data points.
        /// </summary>
        public Color TrendColor { get; set; }

        /// <summary>
        /// Gets the color of the trend line having negative values, which connects the data points.
        /// </summary>
        public Color TrendNegativeColor { get; set; }

        /// <summary>
        /// Gets the thickness of the trend line.
        /// </summary>
        public double TrendStrokeThickness { get; set; }

        /// <summary>
        /// Gets the color of the areas of the gradient fill under the trend graph having positive (or zero) values.
        /// </summary>
        public Color TrendPositiveAreaColor { get; set; }

        /// <summary>
        /// Gets the color of the areas of the gradient fill under the trend graph having negative values.
        /// </summary>
        public Color TrendNegativeAreaColor { get; set; }
        #endregion

        #endregion
    }
}
