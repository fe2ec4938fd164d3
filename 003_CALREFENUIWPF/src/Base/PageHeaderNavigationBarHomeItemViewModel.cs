/*
 * A navigation bar item whose command replaces the inherited one and asks the owning page's frame
 * to go back to the home page; a missing list, page or frame makes it do nothing.
 */
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.Home;

namespace CALREFEN.UI.WPF.Base;

public class PageHeaderNavigationBarHomeItemViewModel : PageHeaderNavigationBarItemViewModel
{
    public PageHeaderNavigationBarHomeItemViewModel()
    {
        Command = new RelayCommand(() => List?.Page?.Frame?.RequestGoBack(typeof(HomePageViewModel)));
    }
}
