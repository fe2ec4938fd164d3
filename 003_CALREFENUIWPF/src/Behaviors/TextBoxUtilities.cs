/*
 * Keeps an attached SelectedText string in two-way sync with a TextBox's selection. Setting the
 * property replaces the selected text. Coercion hooks SelectionChanged, and its handler writes the
 * current selection back into the property, which flows on to any binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class TextBoxUtilities
    {
        #region SelectedText

        /// <summary>
        /// Registered two-way by default so selection changes reach the bound source without the
        /// binding naming a mode.
        /// </summary>
        public static readonly DependencyProperty SelectedTextProperty =
            DependencyProperty.RegisterAttached(
                "SelectedText",
                typeof(string),
                typeof(TextBoxUtilities),
                new FrameworkPropertyMetadata(
                    default(string),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    SelectedTextChanged,
                    CoerceSelectedText
                )
            );

        public static string GetSelectedText(DependencyObject obj)
        {
            return (string)obj.GetValue(SelectedTextProperty);
        }

        public static void SetSelectedText(DependencyObject obj, string value)
        {
            obj.SetValue(SelectedTextProperty, value);
        }

        private static void SelectedTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // On any other element the value is just stored.
            if (obj is not TextBox tb)
                return;

            // The equality check stops a value echoed back from TbSelectionChanged from rewriting
            // the same selection.
            if (e.NewValue is string newValue && newValue != tb.SelectedText)
                tb.SelectedText = newValue;
        }

        // Coercion runs for every value the binding brings, a null one included, which raises no
        // change; so the selection handler is attached, once, however the source starts.
        private static object CoerceSelectedText(DependencyObject obj, object value)
        {
            if (obj is TextBox tb)
            {
                tb.SelectionChanged -= TbSelectionChanged;
                tb.SelectionChanged += TbSelectionChanged;
            }
            return value;
        }

        private static void TbSelectionChanged(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            // This write runs coercion and SelectedTextChanged again, which finds the texts equal
            // and stops.
            if (tb != null)
                SetSelectedText(tb, tb.SelectedText);
        }

        #endregion
    }
}
