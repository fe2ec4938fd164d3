/*
 * Tree entry that stands for adding a view of one mode. Its header and icon follow the selector's
 * live or historical setting, and it is flagged as a template with its own details model.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep
{
	public class ViewTreeAddViewItemViewModel : ViewTreeItemViewModelBase
	{
		// Properties
		public ViewTemplateSelectorViewModel TemplateSelector { get; private set; }

		// Constructors
		public ViewTreeAddViewItemViewModel(ViewTemplateSelectorViewModel templateSelector)
		{
			TemplateSelector = templateSelector;
			Header = templateSelector.IsHistorical ? "AddHistoricalViewItemHeader".ToLocalizableText() : "AddLiveViewItemHeader".ToLocalizableText();
			Icon = templateSelector.IsHistorical ? "HistoricalViewIcon" : "LiveViewIcon";
			Details = new ViewTreeAddViewItemDetailsViewModel(this);

			IsTemplate = true;
		}
	}
}
