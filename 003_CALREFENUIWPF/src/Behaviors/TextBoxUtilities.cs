using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class TextBoxUtilities
    {
        #region SelectedText

        /// <summary>
        /// Two-way by default, so the bound source receives the user's selection.
        /// </summary>
        public static readonly DependencyProperty SelectedTextProperty =
            DependencyProperty.RegisterAttached(
                "SelectedText",
                typeof(string),
                typeof(TextBoxUtilities),
                new FrameworkPropertyMetadata(
                    default(string),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    SelectedTextChanged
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

        /// <summary>
        /// Ignored on anything other than a TextBox. The selection handler is hooked when the value
        /// goes from null to non-null and unhooked on the reverse, so it is attached at most once.
        /// </summary>
        private static void SelectedTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is not TextBox tb)
                return;

            if (e.OldValue == null && e.NewValue != null)
                tb.SelectionChanged += TbSelectionChanged;
            else if (e.OldValue != null && e.NewValue == null)
                tb.SelectionChanged -= TbSelectionChanged;

            // Assigning TextBox.SelectedText replaces the selected content with the value. It is
            // skipped when equal, which ends the round trip through TbSelectionChanged.
            if (e.NewValue is string newValue && newValue != tb.SelectedText)
                tb.SelectedText = newValue;
        }

        private static void TbSelectionChanged(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            if (tb != null)
                SetSelectedText(tb, tb.SelectedText);
        }

        #endregion
    }
}
