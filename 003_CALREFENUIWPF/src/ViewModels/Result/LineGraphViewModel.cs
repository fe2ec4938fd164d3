/*
 * Line graph settings for a chart: stroke and fill colors, thickness, style, fill mode, markers,
 * tooltips and whether the line extends to infinity on either side. Stroke and fill are set as
 * base colors and exposed as Effective colors whose alpha is scaled by Opacity, so bindings on the
 * Effective values reflect opacity without a separate setting. The base color and Opacity setters
 * recompute the Effective values, whose private setters notify only when the result differs.
 */
using System.Diagnostics;
using System.Windows.Media;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.ViewModels.Theming;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    [DebuggerDisplay("{ToString(),nq}")]
    public class LineGraphViewModel : GraphViewModel, ISciChartLineGraph
    {
        #region Fields

        private string? _strokeColorThemeEntryKey;
        private StrokeStyle _strokeStyle;
        /// <summary>
        /// Effective colors start equal to their base colors, matching the initial opacity of 1.
        /// </summary>
        private Color _effectiveStrokeColor = Colors.Black;
        private Color _strokeColor = Colors.Black;
        /// <summary>
        /// Thickness starts at the chart-wide default.
        /// </summary>
        private double _strokeThickness = ChartDefaults.StrokeThickness;
        private Color _effectiveFillColor = Colors.DimGray;
        private Color _fillColor = Colors.DimGray;
        private LineGraphFillMode _fillMode;
        private double _opacity = 1.0;
        private bool _showItemToolTips;
        private bool _showPointMarkers;
        private bool _extendsToNegativeInfinity;
        private bool _extendsToPositiveInfinity;

        #endregion

        #region Constructors

        public LineGraphViewModel()
        {
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Read-only to callers; only UpdateEffectiveStrokeColor writes it.
        /// </summary>
        public Color EffectiveStrokeColor
        {
            get => _effectiveStrokeColor;
            private set
            {
                if (value == _effectiveStrokeColor) { return; }

                _effectiveStrokeColor = value;
                OnPropertyChanged(nameof(EffectiveStrokeColor));
            }
        }

        /// <summary>
        /// Multiplies the scRGB alpha by Opacity and keeps the color channels: ScA 1.0 at Opacity
        /// 0.4 gives ScA 0.4, and a color with ScA 0.5 at that opacity gives 0.2.
        /// </summary>
        private void UpdateEffectiveStrokeColor()
        {
            EffectiveStrokeColor = Color.FromScRgb(
                (float)(_strokeColor.ScA * _opacity), _strokeColor.ScR, _strokeColor.ScG, _strokeColor.ScB);
        }

        public Color StrokeColor
        {
            get => _strokeColor;
            set
            {
                if (value == _strokeColor) { return; }

                _strokeColor = value;
                OnPropertyChanged(nameof(StrokeColor));

                UpdateEffectiveStrokeColor();
            }
        }

        public string? StrokeColorThemeEntryKey
        {
            get => _strokeColorThemeEntryKey;
            set
            {
                if (value == _strokeColorThemeEntryKey) { return; }

                _strokeColorThemeEntryKey = value;
                OnPropertyChanged(nameof(StrokeColorThemeEntryKey));

                // Same recompute as in StrokeColor; the result uses only StrokeColor and Opacity,
                // so the effective color and its notification stay unchanged here.
                UpdateEffectiveStrokeColor();
            }
        }

        public StrokeStyle StrokeStyle
        {
            get => _strokeStyle;
            set
            {
                if (value == _strokeStyle) { return; }

                _strokeStyle = value;
                OnPropertyChanged(nameof(StrokeStyle));

                UpdateEffectiveStrokeColor();
            }
        }

        /// <summary>
        /// Theme key auto-properties like this one raise no change notification.
        /// </summary>
        public string? StrokeStyleThemeEntryKey { get; set; }

        public double StrokeThickness
        {
            get => _strokeThickness;
            set
            {
                if (value == _strokeThickness) { return; }

                _strokeThickness = value;
                OnPropertyChanged(nameof(StrokeThickness));
            }
        }

        public string? StrokeThicknessThemeEntryKey { get; set; }

        public Color EffectiveFillColor
        {
            get => _effectiveFillColor;
            private set
            {
                if (value == _effectiveFillColor) { return; }

                _effectiveFillColor = value;
                OnPropertyChanged(nameof(EffectiveFillColor));
            }
        }

        /// <summary>
        /// Same alpha scaling as the stroke, applied to FillColor.
        /// </summary>
        private void UpdateEffectiveFillColor()
        {
            EffectiveFillColor = Color.FromScRgb(
                (float)(_fillColor.ScA * _opacity), _fillColor.ScR, _fillColor.ScG, _fillColor.ScB);
        }

        public Color FillColor
        {
            get => _fillColor;
            set
            {
                if (value == _fillColor) { return; }

                _fillColor = value;
                OnPropertyChanged(nameof(FillColor));

                UpdateEffectiveFillColor();
            }
        }

        public LineGraphFillMode FillMode
        {
            get => _fillMode;
            set
            {
                if (value == _fillMode) { return; }

                _fillMode = value;
                OnPropertyChanged(nameof(FillMode));
            }
        }

        /// <summary>
        /// Feeds both effective colors, so one change may raise EffectiveStrokeColor and
        /// EffectiveFillColor notifications after Opacity.
        /// </summary>
        public double Opacity
        {
            get => _opacity;
            set
            {
                if (value == _opacity) { return; }

                _opacity = value;
                OnPropertyChanged(nameof(Opacity));

                UpdateEffectiveStrokeColor();
                UpdateEffectiveFillColor();
            }
        }

        public string? OpacityThemeEntryKey { get; set; }

        public bool ShowItemToolTips
        {
            get => _showItemToolTips;
            set
            {
                if (value == _showItemToolTips) { return; }

                _showItemToolTips = value;
                OnPropertyChanged(nameof(ShowItemToolTips));
            }
        }

        public bool ShowPointMarkers
        {
            get => _showPointMarkers;
            set
            {
                if (value == _showPointMarkers) { return; }

                _showPointMarkers = value;
                OnPropertyChanged(nameof(ShowPointMarkers));
            }
        }

        /// <summary>
        /// Only stored and notified here; how the line is extended is left to the chart that reads
        /// it.
        /// </summary>
        public bool ExtendsToNegativeInfinity
        {
            get => _extendsToNegativeInfinity;
            set
            {
                if (value == _extendsToNegativeInfinity) { return; }

                _extendsToNegativeInfinity = value;
                OnPropertyChanged(nameof(ExtendsToNegativeInfinity));
            }
        }

        public bool ExtendsToPositiveInfinity
        {
            get => _extendsToPositiveInfinity;
            set
            {
                if (value == _extendsToPositiveInfinity) { return; }

                _extendsToPositiveInfinity = value;
                OnPropertyChanged(nameof(ExtendsToPositiveInfinity));
            }
        }

        #endregion
    }
}
