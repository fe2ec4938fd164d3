using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents a scatter chart.
    /// </summary>
    public class SCScatterGraphViewModel : SCGraphViewModelBase
    {
        #region Fields

        private Color _markerColor = Colors.DeepSkyBlue;
        /// <summary>
        /// Marker size is in device-independent pixels, so 10 stays the same visual size whatever
        /// the axis range.
        /// </summary>
        private double _markerSize = 10;

        #endregion

        #region Properties

        #region Marker

        /// <summary>
        /// Gets or sets the color of the fill of the markers.
        /// </summary>
        public Color MarkerColor
        {
            get { return _markerColor; }
            set
            {
                // Exact comparison; only a different colour notifies the bound marker.
                if (value == _markerColor) return;

                _markerColor = value;
                OnPropertyChanged(nameof(MarkerColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="MarkerColor"/> belongs to.
        /// </summary>
        public string MarkerColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the diameter of the markers in device independent pixels.
        /// </summary>
        /// <seealso cref="IBubbleRenderableSeries"/>
        public double MarkerSize
        {
            get { return _markerSize; }
            set
            {
                // Size is stored unchecked; zero or negative sizes pass straight to the view.
                if (value == _markerSize) return;

                _markerSize = value;
                OnPropertyChanged(nameof(MarkerSize));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="MarkerSize"/> belongs to.
        /// </summary>
        public string MarkerSizeThemeEntryKey { get; set; }

        /// <summary>
        /// Gets the type of the markers.
        /// </summary>
        public SCScatterGraphMarkerType MarkerType { get; set; }

        #endregion

        #endregion
    }
}
