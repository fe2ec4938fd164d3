/*
 * A help button that turns a message or a message key into a ModelCheckResultViewModel and sets it
 * as its DataContext. It shows it with its own default style on top of
 * ModelCheckResultDetailsButton behaviour. Both change callbacks overwrite DataContext, so
 * whichever property changed last decides what is shown.
 */
using System.Windows;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Controls
{
    public class HelpButton : ModelCheckResultDetailsButton
    {
        /// <summary>
        /// The "???" default fires no change callback, so DataContext stays untouched until
        /// HelpMessage is actually assigned.
        /// </summary>
        public static readonly DependencyProperty HelpMessageProperty =
            DependencyProperty.Register("HelpMessage", typeof(string), typeof(HelpButton),
                new PropertyMetadata("???", HelpMessageChanged));

        public string HelpMessage
        {
            get => (string)GetValue(HelpMessageProperty);
            set => SetValue(HelpMessageProperty, value);
        }

        private static void HelpMessageChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is HelpButton hb)
            {
                // Null or empty text clears DataContext instead of building an empty result.
                hb.DataContext = (e.NewValue is string helpMessage) && (!string.IsNullOrEmpty(helpMessage))
                    ? new ModelCheckResultViewModel(ModelCheckResult.Create(helpMessage))
                    : null;
            }
        }


        public static readonly DependencyProperty HelpMessageKeyProperty =
            DependencyProperty.Register("HelpMessageKey", typeof(string), typeof(HelpButton),
                new PropertyMetadata(null, HelpMessageKeyChanged));

        public string HelpMessageKey
        {
            get => (string)GetValue(HelpMessageKeyProperty);
            set => SetValue(HelpMessageKeyProperty, value);
        }

        private static void HelpMessageKeyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is HelpButton hb)
            {
                // Unlike HelpMessage, any non-null key builds a view model, even an empty one;
                // only null clears DataContext.
                hb.DataContext = (e.NewValue is string) ? new ModelCheckResultViewModel(ModelCheckResult.Create((string)e.NewValue, null, false)) : null;
            }
        }


        public static readonly DependencyProperty HighlightedProperty =
            DependencyProperty.Register("Highlighted", typeof(bool), typeof(HelpButton),
                new PropertyMetadata(false));

        public bool Highlighted
        {
            get => (bool)GetValue(HighlightedProperty);
            set => SetValue(HighlightedProperty, value);
        }
        public HelpButton()
        {
            // Makes WPF look up the default style keyed on HelpButton rather than the base class
            // style.
            DefaultStyleKey = typeof(HelpButton);
        }
    }
}
