/*
 * Band graph data with a second Y series, Y2s, beside the inherited points, plus theme keys for
 * positive and negative fills and two strokes.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    [DebuggerDisplay("{ToString(),nq}")]
    public class DualColorBandGraphViewModel : GraphViewModel
    {
        #region Fields

        private List<double> _y2s = new List<double>();
        private double _opacity = 1.0;

        #endregion

        #region Constructors

        public DualColorBandGraphViewModel()
        {
        }

        #endregion

        #region Public interface

        public List<double> Y2s
        {
            get => _y2s;
            set
            {
                if (value == _y2s) { return; }

                // Null is stored as an empty list, so Y2s is never null; data changes use the
                // rate-limited notification like Points.
                _y2s = value ?? new List<double>();
                OnPropertyChangedFrequencyLimited(nameof(Y2s));
            }
        }

        /// <summary>
        /// The theme key properties are plain auto-properties, so changing them after binding
        /// raises no notification.
        /// </summary>
        public string? PositiveFillColorThemeEntryKey { get; set; }

        public string? NegativeFillColorThemeEntryKey { get; set; }

        public string? StrokeColorThemeEntryKey { get; set; }

        public string? StrokeColor2ThemeEntryKey { get; set; }

        public string? StrokeThicknessThemeEntryKey { get; set; }

        public double Opacity
        {
            get => _opacity;
            set
            {
                if (value == _opacity) { return; }

                _opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        #endregion
    }
}
