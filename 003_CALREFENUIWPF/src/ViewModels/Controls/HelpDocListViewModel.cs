/*
 * List of help document entries owned by a help menu. Localizing reorders them by header text, so
 * no entry may have a null header.
 */
using CALREFEN.UI;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class HelpDocListViewModel : ListViewModelBase<HelpDocListViewModel, HelpDocListItemViewModel>, ILocalizableViewModel
{
	public HelpMenuViewModel Parent { get; private set; }

	public HelpDocListViewModel(HelpMenuViewModel parent)
	{
		Parent = parent;
	}

	#region Interface implementations

	public void Localize()
	{
		if (Items != null)
			Items.SortWithoutReset(x => x.Header!.ToString());
	}

	#endregion
}
