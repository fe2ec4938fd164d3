/*
 * List of culture entries owned by a culture selector. Localizing reorders the items by their
 * current header text, since translated headers change the alphabetical order.
 */
using CALREFEN.UI;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class CultureListViewModel : ListViewModelBase<CultureListViewModel, CultureListItemViewModel>, ILocalizableViewModel
{
	public CultureSelectorViewModel Parent { get; private set; }

	public CultureListViewModel(CultureSelectorViewModel parent)
	{
		Parent = parent;
	}

	#region Interface implementations

	public void Localize()
	{
		if (Items != null)
			Items.SortWithoutReset(x => x.Header.ToString());
	}

	#endregion
}
