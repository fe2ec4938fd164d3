/*
 * Concrete list type holding the home page's navigation tiles.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.Home
{
	public class NavigationTargetListViewModel : ListViewModelBase<NavigationTargetListViewModel, NavigationTargetListItemViewModel>
	{ }
}
