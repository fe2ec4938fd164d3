/*
 * Backs a dialog text box whose Text and NumberOfLines raise PropertyChanged on change. Text also
 * raises the plain TextChanged event, so owners can react without filtering PropertyChanged.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class MessageDialogTextBoxViewModel : ViewModelBase
    {
        private string _text;
        /// <summary>
        /// Defaults to one line.
        /// </summary>
        private int _numberOfLines = 1;

        public event EventHandler TextChanged;
        
        public int NumberOfLines
        {
            get
            {
                return _numberOfLines;
            }
            set
            {
                if (value == _numberOfLines)
                {
                    return;
                }

                _numberOfLines = value;
                OnPropertyChanged(nameof(NumberOfLines));
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Both notifications fire only on a real change, PropertyChanged first; setting
                // the same string again raises neither.
                if (value == _text)
                {
                    return;
                }

                _text = value;
                OnPropertyChanged(nameof(Text));
                OnTextChanged();
            }
        }

        private void OnTextChanged()
        {
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // leaving a null to invoke.
            var handler = TextChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
