/*
 * Attached properties that keep an IsVisible flag on a TextBox or PasswordBox. The flag is true
 * while the box is empty, or at all times when IsAlwaysVisible is set. Setting Text or
 * IsAlwaysVisible recomputes the flag at once and hooks the control's change event, so later edits
 * recompute it too. Text boxes are recorded in a static list of weak references so that each one
 * is hooked a single time; dead entries are pruned while the list is scanned. Password boxes
 * remove their change handler when they are unloaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class Watermark
    {
        #region Vars

        /// <summary>
        /// Shared by every control. Entries hold only weak references, so a listed text box can
        /// still be garbage collected.
        /// </summary>
        static readonly List<WeakReference> __registeredControls = new List<WeakReference>();

        #endregion

        #region Attached Properties

        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text",
            typeof(string), typeof(Watermark), new UIPropertyMetadata(null, OnTextChanged));

        public static string GetText(DependencyObject obj)
        {
            return (string) obj.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        /// <summary>
        /// A change here also runs OnTextChanged, so the visibility flag updates immediately.
        /// </summary>
        public static readonly DependencyProperty IsAlwaysVisibleProperty =
            DependencyProperty.RegisterAttached("IsAlwaysVisible", typeof(bool), typeof(Watermark),
                new UIPropertyMetadata(false, OnTextChanged));

        public static bool GetIsAlwaysVisible(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsAlwaysVisibleProperty);
        }

        public static void SetIsAlwaysVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAlwaysVisibleProperty, value);
        }

        /// <summary>
        /// Computed output written by CheckShowWatermark; it has no change callback of its own.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(Watermark),
                new UIPropertyMetadata(false));

        public static bool GetIsVisible(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVisibleProperty, value);
        }

        #endregion

        #region Control Logic

        /// <summary>
        /// Dispatches on the control type; elements that are neither a TextBox nor a PasswordBox
        /// are ignored.
        /// </summary>
        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var textbox = obj as TextBox;

            if (textbox != null)
                OnTextChanged(textbox);

            var passwordBox = obj as PasswordBox;

            if (passwordBox != null)
                OnTextChanged(passwordBox);
        }

        private static void OnTextChanged(PasswordBox passwordBox)
        {
            CheckShowWatermark(passwordBox);

            // Dead entries are removed during the scan, and the index steps back after each
            // removal. For example, removing index 2 of 5 re-checks the item that moved into index
            // 2.
            for (int i = 0; i < __registeredControls.Count; i++)
            {
                var weakReference = __registeredControls[i];

                if (!weakReference.IsAlive)
                {
                    __registeredControls.RemoveAt(i);
                    --i;
                }
                else if (Equals(passwordBox, weakReference.Target))
                    return;
            }

            // Unloaded is hooked as well, and its handler removes this password subscription.
            passwordBox.PasswordChanged += OnPasswordBoxOnPasswordChanged;
            passwordBox.Unloaded += OnControlOnUnloaded;
        }

        private static void OnTextChanged(TextBox textBox)
        {
            CheckShowWatermark(textBox);

            // A text box already in the list returns early here, so its TextChanged handler is
            // attached only once.
            for (int i = 0; i < __registeredControls.Count; i++)
            {
                var weakReference = __registeredControls[i];

                if (!weakReference.IsAlive)
                {
                    __registeredControls.RemoveAt(i);
                    --i;
                }
                else if (Equals(textBox, weakReference.Target))
                    return;
            }

            textBox.TextChanged += OnTextBoxOnTextChanged;
            // Recorded after subscribing, so a later Text or IsAlwaysVisible change finds this box
            // and does not subscribe again.
            __registeredControls.Add(new WeakReference(textBox));
        }

        private static void CheckShowWatermark(PasswordBox passwordBox)
        {
            // Examples: an empty password gives true; "x" with IsAlwaysVisible false gives false;
            // "x" with IsAlwaysVisible true gives true.
            SetIsVisible(passwordBox, GetIsAlwaysVisible(passwordBox) || string.IsNullOrEmpty(passwordBox.Password));
        }

        private static void CheckShowWatermark(TextBox textBox)
        {
            SetIsVisible(textBox, GetIsAlwaysVisible(textBox) || string.IsNullOrEmpty(textBox.Text));
        }

        private static void OnPasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            if (passwordBox != null)
                CheckShowWatermark(passwordBox);
        }

        /// <summary>
        /// Detaches the change handler for whichever control type raised Unloaded.
        /// </summary>
        static void OnControlOnUnloaded(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            if (passwordBox != null)
                passwordBox.PasswordChanged -= OnPasswordBoxOnPasswordChanged;

            var textBox = sender as TextBox;

            if (textBox != null)
                textBox.TextChanged -= OnTextBoxOnTextChanged;
        }

        /// <summary>
        /// Recomputes the flag on every text edit.
        /// </summary>
        static void OnTextBoxOnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (textBox != null)
                CheckShowWatermark(textBox);
        }

        #endregion
    }
}
