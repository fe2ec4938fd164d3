/*
 * Backs a from/to time selection in a dialog. Each nullable bound raises its own PropertyChanged
 * and then the shared FromOrToTimeChanged event, so one listener can recheck the pair after either
 * side changes.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class MessageDialogTimeRangeViewModel : ViewModelBase
    {
        private DateTime? _fromTime;
        private DateTime? _toTime;

        public DateTime? FromTime
        {
            get
            {
                return _fromTime;
            }
            set
            {
                // This is a nullable comparison in which null equals null, so clearing a bound
                // that is already empty raises nothing.
                if (value == _fromTime)
                {
                    return;
                }

                _fromTime = value;
                OnPropertyChanged(nameof(FromTime));
                // This runs after PropertyChanged, so handlers already read the new value.
                OnFromOrToTimeChanged();
            }
        }

        public DateTime? ToTime
        {
            get
            {
                return _toTime;
            }
            set
            {
                if (value == _toTime)
                {
                    return;
                }

                _toTime = value;
                OnPropertyChanged(nameof(ToTime));
                OnFromOrToTimeChanged();
            }
        }

        public event EventHandler FromOrToTimeChanged;
        
        private void OnFromOrToTimeChanged()
        {
            var handler = FromOrToTimeChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
