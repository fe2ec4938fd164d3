/*
 * Holds one numerical reading for display: a source name, the value and a measurement-type text.
 * Each setter ignores an equal value and otherwise raises a rate-limited change notification.
 * Writing the same values again on every scan therefore triggers no UI update.
 */
using CALREFEN.Babel;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemDetailsNumericalChannelViewModelFieldState : ControlledUpdateFrequencyViewModelBase
    {
        private LazyLocalizationString _sourceName;
        private double _number;
        private string _type;

        public LazyLocalizationString SourceName
        {
            get => _sourceName;
            set
            {
                if (value == _sourceName) return;
                _sourceName = value;
                OnPropertyChangedFrequencyLimited(nameof(SourceName));
            }
        }

        public double Number
        {
            get => _number;
            set
            {
                // This is exact double equality, so even a tiny change notifies, and NaN never
                // equals itself, so a NaN value notifies on every write.
                if (value == _number) return;
                _number = value;
                OnPropertyChangedFrequencyLimited(nameof(Number));
            }
        }

        public string NumericalMeasurementType
        {
            get => _type;
            set
            {
                if (value == _type) return;
                _type = value;
                OnPropertyChangedFrequencyLimited(nameof(NumericalMeasurementType));
            }
        }
    }
}
