using System.Windows;
using System.Windows.Controls;
using Tool.CenServiceTool.ViewModels;

namespace Tool.CenServiceTool.Views
{
    /// <summary>
    /// Interaction logic for SpectrometerView.xaml
    /// </summary>
    public partial class SpectrometerView : UserControl
    {
        /// <summary>
        /// Set once the view has had focus, so a Loaded event that arrives before any focus does
        /// not reach the view model.
        /// </summary>
        private bool _alreadyGotFocus;

        public SpectrometerView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            GotFocus += OnGetFocus;
        }

        private void OnGetFocus(object sender, RoutedEventArgs e)
        {
            _alreadyGotFocus = true;
        }

        /// <summary>
        /// Loaded also fires when the tab loses focus; the view model's Loaded is forwarded only
        /// after the view has received focus at least once.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // since main tab control always determines first time tab contents have been selected - on losing focus
            // the loaded event will be triggered too - hence this hack.
            if (_alreadyGotFocus)
                (DataContext as ViewModelBase)?.Loaded();
        }
    }
}
