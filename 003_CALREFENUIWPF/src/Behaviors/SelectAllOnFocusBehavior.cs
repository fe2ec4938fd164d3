/*
 * An attached IsEnabled switch makes a TextBox select all its text whenever it gains keyboard
 * focus, whether by keyboard or by mouse.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class SelectAllOnFocusBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SelectAllOnFocusBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(TextBox tb)
        {
            return (bool)tb.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(TextBox tb, bool value)
        {
            tb.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = (TextBox)d;
            if ((bool)e.NewValue)
            {
                textBox.GotKeyboardFocus += OnGotKeyboardFocus;
                textBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                // A box that already has focus when the switch turns on gets no GotKeyboardFocus,
                // so it is selected here.
                if (textBox.IsFocused)
                {
                    textBox.SelectAll();
                }
            }
            else
            {
                textBox.GotKeyboardFocus -= OnGotKeyboardFocus;
                textBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            }
        }

        private static void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The first click on an unfocused box is handled and turned into a plain Focus call.
            // This keeps the click from placing the caret and undoing the selection made on focus;
            // later clicks behave normally.
            if (!textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }
    }
}
