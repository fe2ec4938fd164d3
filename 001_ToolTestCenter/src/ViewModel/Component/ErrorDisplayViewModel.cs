/*
 * Holds the message and severity shown in a page's error area. AssignMessage sets the flag, the
 * message and a border colour of red for errors or yellow for warnings. Reset returns to no
 * message and a white border. StatusChangedEvent fires only when the flag actually flips, so
 * repeated messages while already in error do not fire it.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace Tool.TestCenter.ViewModel.Component
{
    public class ErrorDisplayViewModel : ViewModelBase, IErrorDisplay
    {
        private LazyLocalizationString _message;
        private bool _isErrorOrWarning;
        /// <summary>
        /// Starts with the same value Reset restores.
        /// </summary>
        private string _borderBrush = "White";

        public LazyLocalizationString Message
        {
            get => _message;
            private set
            {
                if (_message != null && _message.Equals(value)) { return; }
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public event EventHandler StatusChangedEvent;

        public bool IsErrorOrWarning
        {
            get => _isErrorOrWarning;
            private set
            {
                if (_isErrorOrWarning == value) { return; }
                _isErrorOrWarning = value;
                OnPropertyChanged(nameof(IsErrorOrWarning));
                // Raised after the property notification so handlers read the new flag.
                StatusChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public string BorderBrush
        {
            get => _borderBrush;
            private set
            {
                if (_borderBrush == value) { return; }
                _borderBrush = value;
                OnPropertyChanged(nameof(BorderBrush));
            }
        }

        public void AssignMessage(LazyLocalizationString message, ErrorDisplayType errorDisplayType)
        {
            IsErrorOrWarning = true;
            Message = message;

            // Any other display type leaves the border colour unchanged.
            switch (errorDisplayType)
            {
                case ErrorDisplayType.Error:
                    BorderBrush = "Red";
                    break;
                case ErrorDisplayType.Warning:
                    BorderBrush = "Yellow";
                    break;
            }
        }

        public void Reset()
        {
            IsErrorOrWarning = false;
            Message = null;
            BorderBrush = "White";
        }
    }
}
