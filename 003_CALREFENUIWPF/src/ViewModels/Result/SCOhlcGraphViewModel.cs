using Abt.Controls.SciChart.Model.DataSeries;
using System.Linq;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Represents an OHLC graph.
    /// </summary>
    public class SCOhlcGraphViewModel : SCGraphViewModelBase
    {
        #region Fields

        /// <summary>
        /// Up and down candles share one stroke thickness; only their colours differ.
        /// </summary>
        private double _strokeThickness = 1;
        /// <summary>
        /// Up candles default to one hue and down candles to another, so the direction stays
        /// readable before a theme is applied.
        /// </summary>
        private Color _upWickColor = Colors.DeepPink;
        private Color _upBodyColor = Colors.DeepPink;
        private Color _downWickColor = Colors.DeepSkyBlue;
        /// <summary>
        /// Wick and body colours are separate properties, so a theme may colour a candle's outline
        /// and fill independently.
        /// </summary>
        private Color _downBodyColor = Colors.DeepSkyBlue;

        #endregion

        #region Properties

        #region Stroke

        /// <summary>
        /// Gets or sets the thickness of the stroke of the candle sticks.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                // Exact comparison; an identical thickness raises no PropertyChanged and causes no
                // re-render.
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

        #region Wick

        /// <summary>
        /// Gets or sets the color of the wicks of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _open_ to _close_.
        /// </summary>
        public Color UpWickColor
        {
            get { return _upWickColor; }
            set
            {
                // Each colour notifies on its own, so changing the up colours leaves the down
                // candles' bindings untouched.
                if (value == _upWickColor) return;

                _upWickColor = value;
                OnPropertyChanged(nameof(UpWickColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="UpWickColor"/> belongs to.
        /// </summary>
        public string UpWickColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the color of the body of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _open_ to _close_.
        /// </summary>
        public Color UpBodyColor
        {
            get { return _upBodyColor; }
            set
            {
                if (value == _upBodyColor) return;

                _upBodyColor = value;
                OnPropertyChanged(nameof(UpBodyColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="UpBodyColor"/> belongs to.
        /// </summary>
        public string UpBodyColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the color of the wicks of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _close_ to _open_.
        /// </summary>
        public Color DownWickColor
        {
            get { return _downWickColor; }
            set
            {
                if (value == _downWickColor) return;

                _downWickColor = value;
                OnPropertyChanged(nameof(DownWickColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="DownWickColor"/> belongs to.
        /// </summary>
        public string DownWickColorThemeEntryKey { get; set; }

        /// <summary>
        /// Gets or sets the color of the body of the candle sticks representing the limits of the value range and the OHLC values in case aggregated data changes
        /// from _close_ to _open_.
        /// </summary>
        public Color DownBodyColor
        {
            get { return _downBodyColor; }
            set
            {
                // Colours compare by their channel values, so an equal colour built elsewhere does
                // not notify.
                if (value == _downBodyColor) return;

                _downBodyColor = value;
                OnPropertyChanged(nameof(DownBodyColor));
            }
        }

        /// <summary>
        /// Gets the lookup key of the resource dictionary entry the <see cref="DownBodyColor"/> belongs to.
        /// </summary>
        public string DownBodyColorThemeEntryKey { get; set; }

        #endregion

        #endregion
    }
}
