using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Navigation bar bound to one page; items reach the frame through Page.
/// </summary>
public class PageHeaderNavigationBarViewModel : ListViewModelBase<PageHeaderNavigationBarViewModel, PageHeaderNavigationBarItemViewModel>
{
    /// <summary>
    /// Gets the Page this List is used on.
    /// </summary>
    public PageViewModelBase Page { get; private set; }

    public PageHeaderNavigationBarViewModel(PageViewModelBase page)
    {
        Page = page;
    }
}
