using System;
using System.Windows.Media;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// The view model for a chart legend control.
    /// </summary>
    public class ChartLegendViewModel : ViewModelBase
    {
        /// <summary>
        /// Fires whenever <see cref="InvokeLegendSelectionChanged"/> was called.
        /// </summary>
        /// <remarks>
        /// This event is distinct from individual property change notifications and is provided especially for the common use case of "Apply" buttons in legend windows where one applies the changed color or line width to the original block only after the user has finished editing the legend.
        /// </remarks>
        public event EventHandler? LegendSelectionChanged;

        /// <summary>
        /// This is not raised by the property setters; the editing code calls it once the user
        /// confirms the changes.
        /// </summary>
        internal void InvokeLegendSelectionChanged()
        {
            LegendSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The fields start at their type defaults: hidden, transparent-black colours and zero
        /// sizes, until a caller sets them.
        /// </summary>
        private bool _isVisible;
        private Color _color;
        private double _fontSize;
        private double _markerSize;
        private Color _backgroundColor;

        /// <summary>
        /// Gets the <see cref="ChartViewModelBase"/> for which this legend view model is used.
        /// </summary>
        /// <remarks>
        /// May be <see langword="null"/>. In this case <see cref="AdtChart"/> or <see cref="SCChart"/> is expected to be not <see langword="null"/>.
        /// </remarks>
        public ChartViewModelBase? Chart { get; }

        /// <summary>
        /// Gets the <see cref="SCChartViewModelBase"/> for which this legend view model is used.
        /// </summary>
        /// <remarks>
        /// May be <see langword="null"/>. In this case <see cref="Chart"/> or <see cref="AdtChart"/> is expected to be not <see langword="null"/>.
        /// </remarks>
        public SCChartViewModelBase? SCChart { get; }

        /// <summary>
        /// Gets the <see cref="AdtChartViewModelBase"/> for which this legend view model is used.
        /// </summary>
        /// <remarks>
        /// May be <see langword="null"/>. In this case <see cref="Chart"/> or <see cref="SCChart"/> is expected to be not <see langword="null"/>.
        /// </remarks>
        public AdtChartViewModelBase? AdtChart { get; }
        /// <summary>
        /// Gets or sets whether the chart's legend is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Skips notification when the value is unchanged, so bound views do not refresh
                // needlessly.
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="ChartLegendEntryViewModel"/>s for all the series in this chart's legend.
        /// </summary>
        public ChartLegendEntryListViewModel Entries { get; }

        /// <summary>
        /// Gets or sets the color of the legend.
        /// </summary>
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                if (value == _color)
                    return;
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Gets or sets the font size in the legend.
        /// </summary>
        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (value == _fontSize)
                    return;
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Gets or sets the size of the markers in the legend.
        /// </summary>
        public double MarkerSize
        {
            get
            {
                return _markerSize;
            }
            set
            {
                if (value == _markerSize)
                    return;
                _markerSize = value;
                OnPropertyChanged(nameof(MarkerSize));
            }
        }

        /// <summary>
        /// Gets or sets the color of the legend's background.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                if (value == _backgroundColor)
                    return;
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartLegendViewModel"/> class without an associated chart.
        /// </summary>
        public ChartLegendViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartLegendViewModel"/> class for the legend of a <see cref="Controls.Charting.LiChart{TXmlElementAccess}"/> control.
        /// </summary>
        /// <param name="chart">The chart for which this legend view model is used.</param>
        public ChartLegendViewModel(ChartViewModelBase chart)
        {
            // Exactly one of Chart, SCChart and AdtChart is set by each constructor; the other two
            // stay null.
            Chart = chart;
            Entries = new ChartLegendEntryListViewModel();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartLegendViewModel"/> class for the legend of a <see cref="Controls.Charting.OscilloscopeChart"/>, <see cref="Controls.Charting.ScopeImageViewer"/>, <see cref="Controls.Charting.MultiScopeImagePlot"/> or <see cref="Controls.Charting.FixedEnumScopeImageViewer"/> control.
        /// </summary>
        /// <param name="chart">The chart for which this legend view model is used.</param>
        public ChartLegendViewModel(SCChartViewModelBase chart)
        {
            // Only SCChart is set here; Chart and AdtChart remain null.
            SCChart = chart;
            Entries = new ChartLegendEntryListViewModel();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartLegendViewModel"/> class for the legend of a <see cref="Controls.Charting.AdtTrendChart"/> control.
        /// </summary>
        /// <param name="chart">The chart for which this legend view model is used.</param>
        public ChartLegendViewModel(AdtTrendChartViewModel chart)
        {
            // The AdtTrendChartViewModel is stored through the AdtChartViewModelBase-typed
            // property.
            AdtChart = chart;
            Entries = new ChartLegendEntryListViewModel();
        }
    }
}
