/*
 * Code-behind for a window that moves when the left mouse button is pressed on it and closes from
 * a button click handler.
 */
using System.Windows;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.ThemeEditor.View
{
    public partial class ThemeEditorWindow
    {
        public ThemeEditorWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void _closeButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
