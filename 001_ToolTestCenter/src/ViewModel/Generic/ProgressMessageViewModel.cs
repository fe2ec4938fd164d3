/*
 * Backs a progress step that shows a message, a percentage and an optional title, with a single
 * cancel button. Pressing cancel sets CancelRequested. The button's enabled and visible functions
 * both read that flag, so once UpdateButton runs on it, the button is disabled and hidden. Message
 * and Title are localized the same way, each with its own parameter array.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Resources.Icons;
using Tool.TestCenter.ViewModel.Component;
using System.Windows;

namespace Tool.TestCenter.ViewModel.Generic
{
    public class ProgressMessageViewModel : ViewModelBase, IGenericContent
    {
        private string _message;

        private double _percent;

        private string _title;
        private int _titleFontSize;
        private FontWeight _titleFontWeight;

        public ProgressMessageViewModel(string message, double percent)
        {
            Message = message;
            Percent = percent;
            // Title starts empty. Because every string contains the empty string, the Title getter
            // then returns that raw empty value instead of a lookup result.
            Title = string.Empty;
            TitleFontSize = 0;
            TitleFontWeight = FontWeights.Normal;
            InitializeWizardNavigation();
        }

        private void InitializeWizardNavigation()
        {
            WizardNavigation = new WizardNavigationViewModel();

            // Has a tooltip but no Text; its enabled and visible state is computed from
            // CancelRequested whenever UpdateButton runs.
            GenericButtonViewModel cancelButton = new()
            {
                Command = new RelayCommand(CancelPressed),
                IsEnabledFunc = () => !CancelRequested,
                IsVisibleFunc = () => !CancelRequested,
                Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Cancel")),
                Icon = KnownGlyphIcon.Cancel
            };

            WizardNavigation.AddCustomButton(cancelButton);
        }

        private void CancelPressed()
        {
            // Only sets the flag: it neither stops any work nor refreshes the button.
            // CancelRequested raises no change notification, so other code must read it directly.
            CancelRequested = true;
        }

        public WizardNavigationViewModel WizardNavigation { get; private set; }

        /// <summary>
        /// The public setter also allows resetting it to false, which enables and shows the button
        /// again on the next update.
        /// </summary>
        public bool CancelRequested { get; set; }

        public string Message
        {
            get => new LocalizableText(_message, MessageParameters).Localize() is { } text && !string.IsNullOrEmpty(text) &&
                   !text.Contains(_message)
                ? text
                : _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }


        public double Percent
        {
            get => _percent;
            set
            {
                // No range is enforced; any double, such as 150 or a negative value, is stored as
                // given.
                if (Equals(_percent, value))
                    return;
                _percent = value;
                OnPropertyChanged(nameof(Percent));
            }
        }

        public string[] MessageParameters { get; set; }

        public string[] TitleParameters { get; set; }
        public string Title
        {
            // Localized with TitleParameters, independently of MessageParameters.
            get => new LocalizableText(_title, TitleParameters).Localize() is { } text && !string.IsNullOrEmpty(text) &&
                   !text.Contains(_title)
                ? text
                : _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public int TitleFontSize
        {
            get => _titleFontSize;
            set
            {
                if (Equals(_titleFontSize, value))
                    return;
                _titleFontSize = value;
                OnPropertyChanged(nameof(TitleFontSize));
            }
        }

        public FontWeight TitleFontWeight
        {
            get => _titleFontWeight;
            set
            {
                if (Equals(_titleFontWeight, value))
                    return;
                _titleFontWeight = value;
                OnPropertyChanged(nameof(TitleFontWeight));
            }
        }
    }
}
