/*
 * Detail pane model for an add-view tree entry; it only holds that entry for binding.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	public class ViewTreeAddViewItemDetailsViewModel : ViewModelBase
	{
		// Properties
		public ViewTreeAddViewItemViewModel Item { get; private set; }

		// Constructors
		public ViewTreeAddViewItemDetailsViewModel(ViewTreeAddViewItemViewModel item)
		{
			Item = item;
		}
	}
}
