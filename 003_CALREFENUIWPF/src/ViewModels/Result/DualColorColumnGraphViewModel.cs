/*
 * Column graph variant with theme keys for positive and negative fills and a notified opacity.
 */
using System.Diagnostics;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    [DebuggerDisplay("{ToString(),nq}")]
    public class DualColorColumnGraphViewModel : GraphViewModel
    {
        private double _opacity = 1.0;

        public DualColorColumnGraphViewModel()
        {
        }

        /// <summary>
        /// Unlike Opacity, the theme keys raise no change notification.
        /// </summary>
        public string? PositiveFillColorThemeEntryKey { get; set; }

        public string? NegativeFillColorThemeEntryKey { get; set; }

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
