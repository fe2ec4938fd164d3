/*
 * Code-behind for the configuration pane command bar. When the bar's own visibility changes, each
 * child of _commandsPanel without a Visibility binding is shown or collapsed to match.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class SMCConfigurationPaneCommandBarView : UserControl
    {
        public SMCConfigurationPaneCommandBarView()
        {
            InitializeComponent();
            this.IsVisibleChanged += SMCConfigurationPaneCommandBarViewIsVisibleChanged;
        }

        private void SMCConfigurationPaneCommandBarViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            foreach (FrameworkElement c in _commandsPanel.Children)
            {
                // Assigning a local value would replace an existing binding, so bound children
                // keep their own visibility logic.
                if (System.Windows.Data.BindingOperations.GetBindingExpression(c, UIElement.VisibilityProperty) == null)
                {
                    c.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
