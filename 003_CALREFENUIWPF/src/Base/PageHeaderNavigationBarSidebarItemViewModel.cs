/*
 * A sidebar-specific navigation bar item with no members of its own.
 */
using CALREFEN.UI.WPF.ViewModels.Sidebars;

namespace CALREFEN.UI.WPF.Base;

public class PageHeaderNavigationBarSidebarItemViewModel : PageHeaderNavigationBarItemViewModel
{
}
