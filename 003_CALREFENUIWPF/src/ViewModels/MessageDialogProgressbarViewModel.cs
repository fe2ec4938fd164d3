/*
 * Holds a progress value and a localized progress message for a dialog's progress bar, and raises
 * PropertyChanged only when a newly set value differs from the stored one.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class MessageDialogProgressbarViewModel : ViewModelBase
    {
        private double _progress;
        private LazyLocalizationString _progressMessage;

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                // The comparison is exact on doubles, so setting 0.5 twice raises only one
                // notification.
                if (value == _progress)
                {
                    return;
                }

                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public LazyLocalizationString ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                // object.Equals accepts null on either side and otherwise defers to the message
                // type's own Equals.
                if (Equals(value, _progressMessage))
                {
                    return;
                }

                _progressMessage = value;
                OnPropertyChanged(nameof(ProgressMessage));
            }
        }
    }
}
