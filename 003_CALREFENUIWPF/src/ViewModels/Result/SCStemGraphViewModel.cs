using Abt.Controls.SciChart.Model.DataSeries;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a stem chart.
    /// </summary>
    public class SCStemGraphViewModel : SCGraphViewModelBase
    {
        #region Fields

        private Color _strokeColor = Colors.DeepPink;
        private double _strokeThickness = 1;
        /// <summary>
        /// The negative colour applies only to stacked data series; other series use StrokeColor
        /// for every stem.
        /// </summary>
        private Color _negativeColor = Colors.WhiteSmoke;

        #endregion

        #region Properties

        #region Color for negative value associations

        /// <summary>
        /// Gets or sets the color of the stroke of the stems.
        /// </summary>
        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                // Shared change guard; only a different colour notifies.
                if (value == _strokeColor) return;

                _strokeColor = value;
                OnPropertyChanged(nameof(StrokeColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeColor"/> belongs to.
        /// </summary>
        public string StrokeColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the stoke thickness of the stems.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                // Exact comparison of doubles; the same thickness raises no redraw.
                if (value == _strokeThickness) return;

                _strokeThickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeThickness"/> belongs to.
        /// </summary>
        public string StrokeThicknessThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the color of the stroke of the tips of the markers associated to negative <see cref="DataSeriesType.Y"/> values in case
        /// the <see cref="IXyDataSeries"/> is a stack data series.
        /// </summary>
        public Color NegativeColor
        {
            get { return _negativeColor; }
            set
            {
                // Notifies only on a real change, so re-applying a theme does not redraw the
                // stems.
                if (value == _negativeColor) return;

                _negativeColor = value;
                OnPropertyChanged(nameof(NegativeColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="NegativeColor"/> belongs to.
        /// </summary>
        public string NegativeColorThemeEntryKey { get; set; }

        #endregion

        #endregion
    }
}
