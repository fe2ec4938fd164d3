/*
 * Editor window that takes its view model as DataContext before loading its markup and starts a
 * window drag on any left press it receives.
 */
using System.Windows;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Theming
{
    public partial class ThemeEditor2Window
    {
        public ThemeEditor2Window(ThemeEditor2ViewModel model)
        {
            DataContext = model;
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
