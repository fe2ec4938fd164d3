/*
 * Base for pages that carry a header, a name key, an icon key and three optional sidebars. The
 * constructor builds a PageHeaderViewModel for the page itself. Each sidebar setter raises a
 * property change only when a different instance is assigned.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

public abstract class HeaderedPageViewModelBase : PageViewModelBase
{
    protected HeaderedPageViewModelBase()
    {
        this.Header = new PageHeaderViewModel(this);
    }

    public abstract string NavigateToNameKey { get; }

    /// <summary>
    /// Replaces every "PageViewModel" in the runtime type name with "Icon", so a type named
    /// OrdersPageViewModel gives OrdersIcon. Override this for other names.
    /// </summary>
    public virtual string IconKey => this.GetType().Name.Replace("PageViewModel", "Icon");

    public string? NavigateToUserActionId { get; set; }

    public virtual bool CanNavigateTo() => true;

    public PageHeaderViewModel Header { get; private set; }

    private SidebarViewModelBase? _leftSidebar;
    public SidebarViewModelBase? LeftSidebar
    {
        get => _leftSidebar;
        set
        {
            if (value == _leftSidebar)
                return;

            _leftSidebar = value;
            OnPropertyChanged(nameof(LeftSidebar));
        }
    }

    private SidebarViewModelBase? _rightSidebar;
    public SidebarViewModelBase? RightSidebar
    {
        get => _rightSidebar;
        set
        {
            if (value == _rightSidebar)
                return;

            _rightSidebar = value;
            OnPropertyChanged(nameof(RightSidebar));
        }
    }

    private SidebarViewModelBase? _bottomSidebar;
    public SidebarViewModelBase? BottomSidebar
    {
        get => _bottomSidebar;
        set
        {
            if (value == _bottomSidebar)
                return;

            _bottomSidebar = value;
            OnPropertyChanged(nameof(BottomSidebar));
        }
    }
}
