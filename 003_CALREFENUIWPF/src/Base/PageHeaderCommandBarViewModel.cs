/*
 * Binds the generic list base to command bar item view models and adds nothing else.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

public class PageHeaderCommandBarViewModel : ListViewModelBase<PageHeaderCommandBarViewModel, PageHeaderCommandBarItemViewModel>
{
}
