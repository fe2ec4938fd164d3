using System.Linq;
using System.Windows.Media;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a style of a trend graph.
    /// </summary>
    public class SCClusteredTrendGraphsStyle : SCTrendGraphsStyle
    {
        #region Properties

        #region Minimum

        /// <summary>
        /// Gets or sets the color of the minimum value lines. Ignored if minimum lines are not drawn for the trend graph.
        /// </summary>
        public Color MinimumLineColor { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the minimum value lines. Ignored if minimum lines are not drawn for the trend graph.
        /// </summary>
        public double MinimumLineStrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the stroke style of the minimum value lines. Ignored if minimum lines are not drawn for the trend graph.
        /// </summary>
        public StrokeStyle MinimumLineStrokeStyle { get; set; }

        #endregion

        #region Maximum

        /// <summary>
        /// Gets or sets the color of the maximum value lines. Ignored if maximum lines are not drawn for the trend graph.
        /// </summary>
        public Color MaximumLineColor { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the maximum value lines. Ignored if maximum lines are not drawn for the trend graph.
        /// </summary>
        public double MaximumLineStrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the stroke style of the maximum value lines. Ignored if maximum lines are not drawn for the trend graph.
        /// </summary>
        public StrokeStyle MaximumLineStrokeStyle { get; set; }

        #endregion

        #region Average

        /// <summary>
        /// Gets or sets the color of the average value lines. Ignored if average lines are not drawn for the trend graph.
        /// </summary>
        public Color AverageLineColor { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the average value lines. Ignored if average lines are not drawn for the trend graph.
        /// </summary>
        public double AverageLineStrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the stroke style of the average value lines. Ignored if average lines are not drawn for the trend graph.
        /// </summary>
        public StrokeStyle AverageLineStrokeStyle { get; set; }

        #endregion

        #region Median

        /// <summary>
        /// Gets or sets the color of the median value lines. Ignored if median lines are not drawn for the trend graph.
        /// </summary>
        public Color MedianLineColor { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the median value lines. Ignored if median lines are not drawn for the trend graph.
        /// </summary>
        public double MedianLineStrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the stroke style of the median value lines. Ignored if median lines are not drawn for the trend graph.
        /// </summary>
        public StrokeStyle MedianLineStrokeStyle { get; set; }

        #endregion

        #region Sigma

        /// <summary>
        /// Gets or sets the color of the sigma band. Ignored if sigma is not drawn for the trend graph.
        /// </summary>
        public Color SigmaBandColor { get; set; }

        /// <summary>
        /// Gets or sets the stroke thickness of the boundaries of the sigma band. Ignored if sigma is not drawn for the trend graph.
        /// </summary>
        public double SigmaBandStrokeThickness { get; set; }

        /// <summary>
        /// Gets or sets the color of the area of the sigma band. Ignored if sigma is not drawn for the trend graph.
        /// </summary>
        public Color SigmaBandAreaColor { get; set; }

        #endregion

        #region OHLC

        /// <summary>
        /// Gets or sets the color of the wicks of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _open_ to _close_.
        /// </summary>
        public Color OhlcUpWickColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the body of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _open_ to _close_.
        /// </summary>
        public Color OhlcUpBodyColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the wicks of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _close_ to _open_.
        /// </summary>
        public Color OhlcDownWickColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the body of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _close_ to _open_.
        /// </summary>
        public Color OhlcDownBodyColor { get; set; }

        #endregion

        #endregion
    }
}
