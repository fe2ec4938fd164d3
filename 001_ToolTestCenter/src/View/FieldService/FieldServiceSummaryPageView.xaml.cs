/*
 * Code-behind for the field service summary page, which loads its XAML and gives keyboard focus to
 * the comment box whenever that box becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaktionslogik für FieldServiceSummaryPageView.xaml
    /// </summary>
    public partial class FieldServiceSummaryPageView : UserControl
    {
        public FieldServiceSummaryPageView()
        {
            InitializeComponent();
        }       

        private void commentTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus moves only when the box turns visible, not when it hides, and the cast assumes
            // the handler sits on a TextBox.
            if (((TextBox)sender).IsVisible)
            {
                Keyboard.Focus(commentTextBox);
            }
        }
    }
}
