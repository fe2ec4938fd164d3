using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tool.TestCenter.View.Controls
{
    /// <summary>
    /// Textbox used by TestCenter.
    /// </summary>
    public class TcTextBox : TextBox
    {
        /// <summary>
        /// Input starting with "h" or "H" is only accepted while it matches this prefix, ignoring
        /// case.
        /// </summary>
        private const string HttpStartStr = "https://";

        /// <summary>
        /// Register to property changed for numeric enabled
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.Register("IsNumeric", typeof(bool), typeof(TcTextBox),
                new PropertyMetadata(true, IsNumericPropertyChanged));

        /// <summary>
        /// The property is registered as bool and the value is cast to bool.
        /// </summary>
        private static void IsNumericPropertyChanged(DependencyObject aD, DependencyPropertyChangedEventArgs eD)
        {
            if (aD is TcTextBox c)
            {
                c.IsNumeric = (bool)eD.NewValue;
            }
        }

        /// <summary>
        /// Register to property changed for regexp validation
        /// </summary>
        public static readonly DependencyProperty ValidationRegExProperty =
            DependencyProperty.Register("ValidationRegEx", typeof(string), typeof(TcTextBox),
            new PropertyMetadata(ValidationRegExPropertyChanged));

        /// <summary>
        /// A null pattern throws at Contains.
        /// </summary>
        private static void ValidationRegExPropertyChanged(DependencyObject aD, DependencyPropertyChangedEventArgs eD)
        {
            if (aD is TcTextBox c)
            {
                string regEx = (string)eD.NewValue;

                // If the pattern doesn't contain '^' and '$' as in https://regex101.com/
                // matching will find partial matches. Ensure that regEx is matched onto whole string.
                if (!regEx.Contains(@"\A"))
                {
                    // \A anchors the match at the start of the string, so a pattern that matches
                    // only part of the input fails.
                    regEx = @"\A" + regEx;
                }
                if (!regEx.Contains(@"\Z"))
                {
                    // In .NET, \Z also matches before a final newline, so "12\n" passes a pattern
                    // meant for "12".
                    regEx += @"\Z";
                }

                // An invalid pattern throws here, while the property is being set.
                c.ValidationRegEx = new Regex(regEx);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TcTextBox()
        {
            // Numeric checking is on by default; a regex is tried as an alternative, and the text
            // passes if either one matches.
            this.IsNumeric = true;
        }

        /// <summary>
        /// This event happens before a change takes effect.
        /// Use this to prevent certain input to take effect.
        /// </summary>
        /// <param name="e">Difference between current and altered.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only validate if there's a rule
            if (!IsNumeric && ValidationRegEx == null)
                return;

            // The whole text after change to use for validation
            var fullText = this.Text.Remove(this.SelectionStart, this.SelectionLength).Insert(this.SelectionStart, e.Text);

            // If matches rule then validation OK, else handled
            e.Handled = !((ValidationRegEx != null && ValidationRegEx.IsMatch(fullText)) || (IsNumeric && ValidateIsNumeric(fullText)));
        }

        /// <summary>
        /// Digits only. Can be used from other controls to validate text input.
        /// </summary>
        public bool IsNumeric { get; set; }
        /// <summary>
        /// External validation control
        /// </summary>
        public Regex ValidationRegEx { get; set; }

        /// <summary>
        /// Validate a string.
        /// </summary>
        /// <param name="textFull">Text input that has been completed.</param>
        /// <returns></returns>
        public static bool ValidateIsNumeric(string textFull)
        {
            // This makes textfields less upgradeproof, but easyer to support.
            if (textFull.Length > 0)
            {
                if ((textFull[0] == 'h') || (textFull[0] == 'H'))
                {
                    // Compares only the typed length, so a partial prefix passes and text longer
                    // than the prefix is checked on its first 8 characters only.
                    int minLenght = Math.Min(textFull.Length, HttpStartStr.Length);
                    return string.Compare(textFull, 0, HttpStartStr, 0, minLenght, StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }

            // Text longer than 13 characters is accepted whatever it contains. Empty text counts
            // as valid, because All is true on an empty sequence.
            return textFull.Length > 13 || textFull.All(char.IsDigit);
        }
    }

}
