/*
 * Code-behind for a command bar that shows or collapses each child of its templated CommandsPanel
 * to match its own IsVisible. The handler ignores its arguments and reads IsVisible directly, so
 * the constructor calls it once with empty arguments to set the starting state. After that, every
 * visibility change runs it again.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementPaneCommandBarView.xaml
    /// </summary>
    public partial class MeasurementPaneCommandBarView : UserControl
    {
        public MeasurementPaneCommandBarView()
        {
            this.InitializeComponent();

            this.IsVisibleChanged += this.MeasurementPaneCommandBarViewIsVisibleChanged;
            this.MeasurementPaneCommandBarViewIsVisibleChanged(null, new DependencyPropertyChangedEventArgs());
        }

        private void MeasurementPaneCommandBarViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the template holds no element named CommandsPanel, the children are left as
            // they are.
            var panel = (StackPanel)this.Template.FindName("CommandsPanel", this);
            if (panel != null)
            {
                foreach (FrameworkElement item in panel.Children)
                {
                    item.Visibility = this.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
