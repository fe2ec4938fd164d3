/*
 * Lets XAML name a theme resource key for a control's Background or Foreground through two
 * attached string properties. Setting a key binds that control property through a
 * ThemeLookupExtension built from the key. Setting it to null or an empty string removes the local
 * value, so styles and inherited values apply again. The getters and setters only store the
 * string, and all the work happens in the two change callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class ButtonUtilities
    {

        #region BackgroundResourceKey

        /// <summary>
        /// The default is null, so no binding exists until a key is set. The callback runs only
        /// when the value actually changes, so setting the same key twice binds once.
        /// </summary>
        public static readonly DependencyProperty BackgroundResourceKeyProperty = DependencyProperty.RegisterAttached("BackgroundResourceKey", typeof(string), typeof(ButtonUtilities),
            new FrameworkPropertyMetadata(null, BackgroundResourceKeyChanged));

        public static string BackgroundResourceKey(DependencyObject obj)
        {
            return (string)obj.GetValue(BackgroundResourceKeyProperty);
        }

        public static void SetBackgroundResourceKey(DependencyObject obj, string value)
        {
            obj.SetValue(BackgroundResourceKeyProperty, value);
        }

        private static void BackgroundResourceKeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // A target that is not a Control keeps the stored key but gets no binding.
            if (!(obj is Control control)) return;
            if (e.NewValue == null ||
                string.IsNullOrEmpty(e.NewValue.ToString()))
                control.ClearValue(Control.BackgroundProperty);
            else
                control.SetBinding(Control.BackgroundProperty,
                    new ThemeLookupExtension(e.NewValue.ToString()!));
        }

        #endregion

        #region ForegroundResourceKey

        public static readonly DependencyProperty ForegroundResourceKeyProperty = DependencyProperty.RegisterAttached("ForegroundResourceKey", typeof(string), typeof(ButtonUtilities),
            new FrameworkPropertyMetadata(null, ForegroundResourceKeyChanged));

        public static string ForegroundResourceKey(DependencyObject obj)
        {
            return (string)obj.GetValue(ForegroundResourceKeyProperty);
        }

        public static void SetForegroundResourceKey(DependencyObject obj, string value)
        {
            obj.SetValue(ForegroundResourceKeyProperty, value);
        }

        private static void ForegroundResourceKeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is Control control)) return;
            // The rules match the Background callback: an empty string counts as no key, so
            // setting "" after "Accent" clears the Foreground binding.
            if (e.NewValue == null ||
                string.IsNullOrEmpty(e.NewValue.ToString()))
                control.ClearValue(Control.ForegroundProperty);
            else
                control.SetBinding(Control.ForegroundProperty,
                    new ThemeLookupExtension(e.NewValue.ToString()!));

        }

        #endregion

    }
}
