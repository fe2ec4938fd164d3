using CALREFEN.UI.Base;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Implements a view model holding the colors used for tolerance levels.
    /// </summary>
    public class ToleranceLevelColorsViewModel : ViewModelBase
    {
        #region [private fields]

        /// <summary>
        /// Each level starts from the matching ChartDefaults colour; Ok uses DefaultColor, the same
        /// default the trend chart uses for its line and normal points.
        /// </summary>
        private Color _okColor = ChartDefaults.DefaultColor;
        private Color _warningColor = ChartDefaults.WarningColor;
        private Color _errorColor = ChartDefaults.ErrorColor;
        private Color _invalidColor = ChartDefaults.InvalidColor;
        private Color _undeterminedColor = ChartDefaults.UndeterminedColor;

        #endregion

        /// <summary>
        /// The color of points representing an characteristic that violates no limits.
        /// </summary>
        public Color OkColor
        {
            get
            {
                return _okColor;
            }
            set
            {
                // Setting the same colour again raises no PropertyChanged, so bindings are not
                // refreshed needlessly.
                if (value == _okColor)
                {
                    return;
                }

                _okColor = value;
                OnPropertyChanged(nameof(OkColor));
            }
        }

        /// <summary>
        /// The color of points representing a characteristic that violates a warning level limit.
        /// </summary>
        public Color WarningColor
        {
            get
            {
                return _warningColor;
            }
            set
            {
                // Equal colours are ignored so that no change notification is raised.
                if (value == _warningColor)
                {
                    return;
                }

                _warningColor = value;
                OnPropertyChanged(nameof(WarningColor));
            }
        }

        /// <summary>
        /// The color of points representing a characteristic that violates an error level limit.
        /// </summary>
        public Color ErrorColor
        {
            get
            {
                return _errorColor;
            }
            set
            {
                if (value == _errorColor)
                {
                    return;
                }

                _errorColor = value;
                OnPropertyChanged(nameof(ErrorColor));
            }
        }

        /// <summary>
        /// The color of points representing a characteristic that is considered invalid.
        /// </summary>
        public Color InvalidColor
        {
            get
            {
                return _invalidColor;
            }
            set
            {
                // Invalid points can still be coloured here, even though a consumer may drop
                // invalid values before drawing.
                if (value == _invalidColor)
                {
                    return;
                }

                _invalidColor = value;
                OnPropertyChanged(nameof(InvalidColor));
            }
        }

        /// <summary>
        /// The color of points representing a characteristic that was not yet evaluated.
        /// </summary>
        public Color UndeterminedColor
        {
            get
            {
                return _undeterminedColor;
            }
            set
            {
                // Undetermined is the fallback colour for any level that is not ok, warning, error
                // or invalid.
                if (value == _undeterminedColor)
                {
                    return;
                }

                _undeterminedColor = value;
                OnPropertyChanged(nameof(UndeterminedColor));
            }
        }

    }

}
