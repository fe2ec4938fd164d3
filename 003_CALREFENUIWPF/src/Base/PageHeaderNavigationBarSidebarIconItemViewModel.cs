/*
 * A sidebar-specific icon navigation item with no members of its own.
 */
using CALREFEN.UI.WPF.ViewModels.Sidebars;

namespace CALREFEN.UI.WPF.Base;

public class PageHeaderNavigationBarSidebarIconItemViewModel : PageHeaderNavigationBarIconItemViewModel
{
}
