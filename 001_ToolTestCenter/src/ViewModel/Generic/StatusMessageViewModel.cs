/*
 * Holds a status message, a spinner flag and the parameters used to localize the message; all are
 * fixed at construction apart from Message.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Resources.Icons;
using Tool.TestCenter.ViewModel.Component;

namespace Tool.TestCenter.ViewModel.Generic
{
    public class StatusMessageViewModel : ViewModelBase, IGenericContent
    {
        private string _message;

        public string Message
        {
            // Reads Parameters, which the constructor assigns after Message, so the notification
            // raised by setting Message comes before the parameters are in place.
            get => new LocalizableText(_message, Parameters).Localize() is { } text && !string.IsNullOrEmpty(text) &&
                   !text.Contains(_message)
                ? text
                : _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool ShowSpinner { get; }

        public string[] Parameters { get; }

        /// <summary>
        /// Never assigned in this class, so it stays null.
        /// </summary>
        public WizardNavigationViewModel WizardNavigation { get; private set; }

        public StatusMessageViewModel(string message, bool showSpinner, params string[] parameters)
        {
            Message = message;
            ShowSpinner = showSpinner;
            Parameters = parameters;
        }
    }
}
