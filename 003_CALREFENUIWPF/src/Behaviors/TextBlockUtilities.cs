/*
 * Attached properties for TextBlock. Two of them take a theme entry key and bind the block's
 * background or foreground to that theme color through a color-to-brush converter. A third parses
 * a string of XAML inline markup into the block's inlines. Setting a theme key to null or empty
 * removes the local value, so the block's own style or inherited value applies again. The theme
 * key properties ignore targets that are not a TextBlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.Theming;
using System.Windows.Documents;
using System.Windows.Markup;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class TextBlockUtilities
    {
        #region BackgroundThemeEntryKey

        public static readonly DependencyProperty BackgroundThemeEntryKeyProperty =
            DependencyProperty.RegisterAttached(
                "BackgroundThemeEntryKey",
                typeof(string),
                typeof(TextBlockUtilities),
                new FrameworkPropertyMetadata(null, BackgroundThemeEntryKeyChanged)
            );

        public static string BackgroundThemeEntryKey(DependencyObject obj)
        {
            return (string)obj.GetValue(BackgroundThemeEntryKeyProperty);
        }

        public static void SetBackgroundThemeEntryKey(DependencyObject obj, string value)
        {
            obj.SetValue(BackgroundThemeEntryKeyProperty, value);
        }

        /// <summary>
        /// Runs each time the key changes on an element; elements other than TextBlock are left
        /// untouched.
        /// </summary>
        private static void BackgroundThemeEntryKeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = obj as TextBlock;
            if (null == textBlock)
                return;

            if (e.NewValue == null || string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                textBlock.ClearValue(TextBlock.BackgroundProperty);
                return;
            }

            // SetBinding takes a binding, so ThemeLookupExtension serves as one here; the
            // converter turns the looked-up color into the brush that Background needs.
            textBlock.SetBinding(
                TextBlock.BackgroundProperty,
                new ThemeLookupExtension(e.NewValue.ToString()) { Converter = new ColorToBrushConverter() }
            );
        }

        #endregion

        #region ForegroundThemeEntryKey

        public static readonly DependencyProperty ForegroundThemeEntryKeyProperty =
            DependencyProperty.RegisterAttached(
                "ForegroundThemeEntryKey",
                typeof(string),
                typeof(TextBlockUtilities),
                new FrameworkPropertyMetadata(null, ForegroundThemeEntryKeyChanged)
            );

        public static string ForegroundThemeEntryKey(DependencyObject obj)
        {
            return (string)obj.GetValue(ForegroundThemeEntryKeyProperty);
        }

        public static void SetForegroundThemeEntryKey(DependencyObject obj, string value)
        {
            obj.SetValue(ForegroundThemeEntryKeyProperty, value);
        }

        /// <summary>
        /// Same logic as the background handler, applied to Foreground.
        /// </summary>
        private static void ForegroundThemeEntryKeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = obj as TextBlock;
            if (null == textBlock)
                return;

            if (e.NewValue == null || string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                textBlock.ClearValue(TextBlock.ForegroundProperty);
                return;
            }

            textBlock.SetBinding(
                TextBlock.ForegroundProperty,
                new ThemeLookupExtension(e.NewValue.ToString()) { Converter = new ColorToBrushConverter() }
            );
        }

        #endregion

        #region FormattedText

        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached(
                "FormattedText",
                typeof(string),
                typeof(TextBlockUtilities),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback(FormattedTextChanged)
                ));

        public static string GetFormattedText(DependencyObject element)
        {
            return (string)element.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }

        private static void FormattedTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = (TextBlock)obj;
            // Existing inlines are cleared first, so each change replaces the content rather than
            // adding to it; a null or empty value leaves the block empty.
            textBlock.Inlines.Clear();

            var newValue = e.NewValue?.ToString();

            if (string.IsNullOrEmpty(newValue))
                return;

            // The value is wrapped in a Span in the WPF presentation namespace, so inline elements
            // such as Bold parse without their own namespace declaration. For example, "a
            // <Bold>b</Bold>" becomes one Span holding plain text "a" and a bold "b".
            string xaml = "<Span xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
                          newValue + "</Span>";

            // Markup that fails to parse is swallowed and leaves the block empty; a parsed root
            // that is not an Inline is also dropped.
            try
            {
                if (XamlReader.Parse(xaml) is Inline inline)
                    textBlock.Inlines.Add(inline);
            }
            catch
            {
            }
        }

        #endregion
    }
}
