/*
 * Backs a wizard step where the user types a value and confirms it with Enter or cancels with
 * Escape. Each assignment to InputData is filtered character by character against
 * PatternRegexCharacters, and if IsValidFunc accepts the new value, the Enter command runs at
 * once. Enter checks the whole input against PatternRegexOnEnter, sets HasInputError on failure,
 * and otherwise invokes the registered callback. Escape clears the input to null and invokes the
 * same callback, so the receiver can tell the two apart by whether InputData is null.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Resources.Icons;
using Tool.TestCenter.ViewModel.Component;
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;

namespace Tool.TestCenter.ViewModel.Generic
{
    public class InputFieldViewModel : ViewModelBase, IGenericContent
    {
        private string _message;
        private string _inputData;
        private string _patternRegexCharacters;
        private string _patternRegexOnEnter;
        private bool _enableEvaluation;
        private bool _hasInputError;
        /// <summary>
        /// Shared by Enter and Escape; while it is null, both only update state.
        /// </summary>
        private Action _callBack;

        /// <summary>
        /// Called with each accepted new InputData value; returning true submits the value without
        /// the user pressing Enter.
        /// </summary>
        public Func<string, bool> IsValidFunc { get; set; }

        public InputFieldViewModel()
        {
            EscapeCommand = new RelayCommand(KeyEscapePressed);
            InitializeWizardNavigation();
        }

        public WizardNavigationViewModel WizardNavigation { get; private set; }

        public GenericButtonViewModel EnterButton { get; private set; }

        private void InitializeWizardNavigation()
        {
            EnterButton = new GenericButtonViewModel()
            {
                Icon = KnownGlyphIcon.ArrowRight,
                ForegroundColor = Brushes.White,
                Command = new RelayCommand(KeyEnterPressed)
            };

            WizardNavigation = new WizardNavigationViewModel();

            WizardNavigation.AddCustomButton(EnterButton);
        }

        private void KeyEnterPressed()
        {
            // With no on-enter pattern, any input, including null, is accepted.
            if (!string.IsNullOrEmpty(PatternRegexOnEnter))
            {
                if (InputData == null)
                {
                    HasInputError = true;
                    return;
                }

                // Regex.Match is not anchored, so the pattern may match only part of the input:
                // \d+ accepts ab12 unless the pattern includes ^ and $.
                if (!Regex.Match(InputData, PatternRegexOnEnter, RegexOptions.IgnoreCase).Success)
                {
                    HasInputError = true;
                    return;
                }
            }

            HasInputError = false;
            _callBack?.Invoke();
        }

        private void KeyEscapePressed()
        {
            HasInputError = false;
            // Goes through the InputData setter, so IsValidFunc is also called with null.
            InputData = null;
            _callBack?.Invoke();
        }

        public void SetCallBack(Action cB) => _callBack = cB;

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

        public string PatternRegexCharacters
        {
            get => _patternRegexCharacters;
            set
            {
                if (Equals(_patternRegexCharacters, value))
                    return;
                _patternRegexCharacters = value;
                OnPropertyChanged(nameof(PatternRegexCharacters));
            }
        }

        public string PatternRegexOnEnter
        {
            get => _patternRegexOnEnter;
            set
            {
                if (Equals(_patternRegexOnEnter, value))
                    return;
                _patternRegexOnEnter = value;
                OnPropertyChanged(nameof(PatternRegexOnEnter));
            }
        }

        public string InputData
        {
            get => _inputData;
            set
            {
                // Every assignment clears a shown error, even one that is then rejected.
                HasInputError = false;

                // Each character is tested alone as a one-character string. With pattern [0-9],
                // the value 12a fails on a, and the whole assignment is dropped: the old value is
                // kept and no notification is raised. Null and empty values skip this filter.
                if (!string.IsNullOrEmpty(PatternRegexCharacters) && !string.IsNullOrEmpty(value))
                    foreach (char character in value)
                        if (!Regex.Match(character.ToString(), PatternRegexCharacters, RegexOptions.IgnoreCase).Success)
                            return;

                if (Equals(_inputData, value))
                    return;
                _inputData = value;
                OnPropertyChanged(nameof(InputData));

                // Runs after the new value is stored and announced; a null IsValidFunc never
                // submits.
                if (IsValidFunc?.Invoke(value) ?? false) 
                    EnterButton.Command.Execute(null);
            }
        }

        public bool HasInputError
        {
            get => _hasInputError;
            set
            {
                if (Equals(_hasInputError, value))
                    return;
                _hasInputError = value;
                OnPropertyChanged(nameof(HasInputError));
            }
        }

        public bool EnableEvaluation
        {
            get => _enableEvaluation;
            set
            {
                if (Equals(_enableEvaluation, value))
                    return;
                // Only stored and announced; no logic in this class reads it.
                _enableEvaluation = value;
                OnPropertyChanged(nameof(EnableEvaluation));
            }
        }

        public ICommand EscapeCommand { get; }

        public string[] MessageParameters { get; set; }
    }
}
