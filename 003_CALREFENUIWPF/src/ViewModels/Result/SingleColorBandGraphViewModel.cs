/*
 * Band graph bounded by two point lists, the inherited Points and Points2, filled with one color
 * at a notified opacity.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    [DebuggerDisplay("{ToString(),nq}")]
    public class SingleColorBandGraphViewModel : GraphViewModel
    {
        private ObservableCollection<PointViewModel> _points2 = new ObservableCollection<PointViewModel>();
        private Color _fillColor = Colors.DeepPink;
        /// <summary>
        /// Opacity is stored beside FillColor and not folded into it, unlike the effective colors
        /// of LineGraphViewModel.
        /// </summary>
        private double _opacity = 1.0;

        public SingleColorBandGraphViewModel()
        {
        }

        public ObservableCollection<PointViewModel> Points2
        {
            get => _points2;
            set
            {
                if (value == _points2) { return; }

                // Null becomes an empty collection; data changes use the rate-limited notification
                // like Points.
                _points2 = value ?? new ObservableCollection<PointViewModel>();
                OnPropertyChangedFrequencyLimited(nameof(Points2));
            }
        }

        public Color FillColor
        {
            get => _fillColor;
            set
            {
                if (value == _fillColor) { return; }

                _fillColor = value;
                OnPropertyChanged(nameof(FillColor));
            }
        }

        /// <summary>
        /// Plain auto-property, so changes raise no notification.
        /// </summary>
        public string? FillColorThemeEntryKey { get; set; }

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
    }
}
