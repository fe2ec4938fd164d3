using System.Linq;
using Abt.Controls.SciChart.Model.DataSeries;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a column graph.
    /// </summary>
    public class SCColumnGraphViewModel : SCGraphViewModelBase
    {
        #region Fields

        /// <summary>
        /// Defaults apply until a theme or caller assigns values; the ThemeEntryKey properties only
        /// name resource entries and do not change these fields themselves.
        /// </summary>
        private Color _strokeColor = Colors.DeepPink;
        private double _strokeThickness = 1;
        private Color _fillColor = Colors.WhiteSmoke;
        /// <summary>
        /// One x-axis unit wide by default, so columns fill the gap between x values only when the
        /// data is spaced one unit apart.
        /// </summary>
        private double _columnWidth = 1;
        private bool _uniformColumnWidth = true;
        /// <summary>
        /// The negative colours matter only for stacked data series; plain series keep the normal
        /// stroke and fill.
        /// </summary>
        private Color _negativeColor = Colors.DarkRed;
        private Color _negativeFillColor = Colors.Red;

        #endregion

        #region Properties

        #region Stroke

        /// <summary>
        /// Gets or sets the color of the stroke of the columns.
        /// </summary>
        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                // Exact equality guard: assigning the current colour raises no PropertyChanged,
                // which keeps bound views from redrawing for nothing.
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
        /// Gets or sets the thickness of the stroke of the columns.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                // Doubles are compared exactly, so a value differing only by rounding still counts
                // as a change and notifies.
                if (value == _strokeThickness) return;

                _strokeThickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="StrokeThickness"/> belongs to.
        /// </summary>
        public string StrokeThicknessThemeEntryKey { get; set; }

        #endregion

        #region Fill

        /// <summary>
        /// Gets or sets the color of the fill of the columns.
        /// </summary>
        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                if (value == _fillColor) return;

                _fillColor = value;
                OnPropertyChanged(nameof(FillColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="FillColor"/> belongs to.
        /// </summary>
        public string FillColorThemeEntryKey { get; set; }

        #endregion

        #region Width

        /// <summary>
        /// Gets the width of the columns.
        /// </summary>
        /// <remarks>
        /// As the columns have uniform width reserving their space on the graphs, the column data should also have values with uniform distances regarding
        /// the x-axis. Otherwise, the columns may overlap or gaps can appear between the columns, or the columns may overlap the lines or points in the same
        /// chart.
        /// </remarks>
        public double ColumnWidth
        {
            get { return _columnWidth; }
            set
            {
                // Same exact comparison as the other setters; NaN never equals itself, so
                // assigning NaN raises PropertyChanged every time.
                if (value == _columnWidth) return;

                _columnWidth = value;
                OnPropertyChanged(nameof(ColumnWidth));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="ColumnWidth"/> belongs to.
        /// </summary>
        public string ColumnWidthThemeEntryKey { get; set; }

        /// <summary>
        /// Gets whether the columns should have a uniform width starting from the beginning of the data even if
        /// the relation of the values is closer to each other in some places of the graph.
        /// </summary>
        public bool UniformColumnWidth
        {
            get { return _uniformColumnWidth; }
            set
            {
                // Notifies only on a real toggle, so re-applying the same theme setting does not
                // re-layout the columns.
                if (value == _uniformColumnWidth) return;

                _uniformColumnWidth = value;
                OnPropertyChanged(nameof(UniformColumnWidth));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="UniformColumnWidth"/> belongs to.
        /// </summary>
        public string UniformColumnWidthThemeEntryKey { get; set; }

        #endregion

        #region Color for negative value associations

        /// <summary>
        /// Gets or sets the color of the stroke of the fill of the columns associated to negative <see cref="DataSeriesType.Y"/> 
        /// values in case
        /// the <see cref="IXyDataSeries"/> is a stack data series.
        /// </summary>
        public Color NegativeColor
        {
            get { return _negativeColor; }
            set
            {
                // Every setter follows the same pattern: compare, store, then notify with nameof
                // so renaming the property keeps the event name in step.
                if (value == _negativeColor) return;

                _negativeColor = value;
                OnPropertyChanged(nameof(NegativeColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="NegativeColor"/> belongs to.
        /// </summary>
        public string NegativeColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the color of the fill of the columns associated to negative <see cref="DataSeriesType.Y"/> values in case
        /// the <see cref="IXyDataSeries"/> is a stack data series.
        /// </summary>
        public Color NegativeFillColor
        {
            get { return _negativeFillColor; }
            set
            {
                if (value == _negativeFillColor) return;

                _negativeFillColor = value;
                OnPropertyChanged(nameof(NegativeFillColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="NegativeFillColor"/> belongs to.
        /// </summary>
        public string NegativeFillColorThemeEntryKey { get; set; }

        #endregion

        #endregion
    }
}
