/*
 * Calls the view model's Loaded on each Loaded event after the view's first GotFocus; a Loaded
 * event that comes before any focus does nothing.
 */
using Tool.CenServiceTool.ViewModels;

namespace Tool.CenServiceTool.Views;
public partial class PeltierView
{
    private bool _alreadyGotFocus;
    public PeltierView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        GotFocus += OnGetFocus;
    }

    private void OnGetFocus(object sender, System.Windows.RoutedEventArgs e)
    {
        _alreadyGotFocus = true;
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_alreadyGotFocus)
            (DataContext as ViewModelBase)?.Loaded();
    }
}
