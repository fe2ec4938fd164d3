/*
 * Holds a text input whose raw value goes through an optional coercion callback, which may rewrite
 * it and supply a suffix. The displayed Text is the coerced input followed by that suffix. Text
 * changes are reported both as property change notifications and through the OnTextChanged
 * callback. Clearing the input drops the suffix. A later dispatch to the app thread then sets
 * SelectedText to EmptyText if the input is still empty at that point.
 */
using System;
using System.Windows.Threading;
using JetBrains.Annotations;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base
{
    public class AutoCorrectionTextInputFieldViewModel : ViewModelBase
    {
        private string _input;
        private string _emptyText;
        private string _text;
        private string _selectedText;
        private string _additionalText;

	    /// <summary>
	    /// Optional: when null, non-empty input is kept as typed and no additional text is added.
	    /// </summary>
	    public Func<string, CoercedInput> CoercedInputFunc { get; set; }

	    public Action<string> OnTextChanged { get; set; }

	    public string Input
        {
            get { return _input; }
            [UsedImplicitly]
            set
            {
                if (value == _input)
                    return;

                if (!string.IsNullOrEmpty(value))
                {
	                // Example: if the callback turns "ab" into Input "ab" with AdditionalText
	                // "cde", then Input stays "ab" and Text becomes "abcde". The stored value is
	                // the coerced one, so the equality check above compares against it rather than
	                // against the typed text.
	                var coercedInput = CoercedInputFunc == null
                        ? new CoercedInput
                        {
                            Input = value
                        }
                        : CoercedInputFunc(value);

                    _input = coercedInput.Input;
                    OnPropertyChanged(nameof(Input));

                    // AdditionalText must be assigned before Text, because the next line reads the
                    // AdditionalText property to build Text.
                    AdditionalText = coercedInput.AdditionalText;
                    Text = _input + (!string.IsNullOrEmpty(AdditionalText) ? AdditionalText : string.Empty);
                }
                else
                {
                    _input = value;
                    OnPropertyChanged(nameof(Input));

                    AdditionalText = null;
                    Text = value;

                    // The deferred check reads Input again when it runs, so SelectedText becomes
                    // EmptyText only if nothing was entered in the meantime.
                    ThreadingOperations.BeginInvokeInAppThread(() =>
                    {
                        if (string.IsNullOrEmpty(Input))
                            SelectedText = EmptyText;
                    });
                }
            }
        }
        
	    public string EmptyText
        {
            get { return _emptyText; }
            [UsedImplicitly]
            set
            {
                if (value == _emptyText)
                    return;

                _emptyText = value;
                OnPropertyChanged(nameof(EmptyText));
            }
        }

	    public string Text
        {
            get { return _text; }
            private set
            {
                if (value == _text)
                    return;

                _text = value;
                OnPropertyChanged(nameof(Text));
                // Runs after the property change notification, and only when the text differs from
                // its previous value.
                OnTextChanged?.Invoke(_text);
            }
        }
		
        public string SelectedText
        {
            get { return _selectedText; }
            private set
            {
                if (value == _selectedText)
                    return;

                _selectedText = value;
                OnPropertyChanged(nameof(SelectedText));
            }
        }

        public string AdditionalText
        {
            get { return _additionalText; }
            private set
            {
                if (value == _additionalText)
                    return;

                _additionalText = value;
                OnPropertyChanged(nameof(AdditionalText));
            }
        }

        /// <summary>
        /// Result returned by CoercedInputFunc: the possibly rewritten input, plus an optional
        /// suffix that is appended to it in Text.
        /// </summary>
        public class CoercedInput
        {
            public string Input { get; set; }
            public string AdditionalText { get; set; }
        }
    }
}
