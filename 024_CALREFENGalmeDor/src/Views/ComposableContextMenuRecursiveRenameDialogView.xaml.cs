/*
 * Rename dialog that focuses its text box on load and closes with a true DialogResult when OK is
 * clicked.
 */
using System.Windows;
using CALREFEN.UI.WPF.Behaviors;

namespace CALREFEN.GalmeDor.Views
{
    public partial class ComposableContextMenuRecursiveRenameDialogView
    {

        public ComposableContextMenuRecursiveRenameDialogView()
        {
            CustomWindowBehavior.SetIsEnabled(this, true);

            InitializeComponent();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns true to its caller.
            DialogResult = true;
            Close();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            _textBox.Focus();
        }
    }
}
