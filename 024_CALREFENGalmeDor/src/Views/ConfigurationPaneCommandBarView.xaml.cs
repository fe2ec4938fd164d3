/*
 * Keeps the command bar's unbound children in step with the bar's own visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class ConfigurationPaneCommandBarView : UserControl
    {
        public ConfigurationPaneCommandBarView()
        {
            InitializeComponent();

            IsVisibleChanged += ConfigurationPaneCommandBarViewIsVisibleChanged;
        }

        private void ConfigurationPaneCommandBarViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            foreach (FrameworkElement uiElement in _commandsPanel.Children)
            {
                // Children with a Visibility binding are left to that binding; the rest become
                // Visible or Collapsed along with the bar.
                if (uiElement.GetBindingExpression(VisibilityProperty) == null)
                {
                    uiElement.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
