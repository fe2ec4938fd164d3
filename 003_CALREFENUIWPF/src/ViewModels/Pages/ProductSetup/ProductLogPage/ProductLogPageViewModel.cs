/*
 * Page for the product log entries of a product page. Its header shows the parent page's icon and
 * a disabled title item. Its command bar offers Delete, bound to the entry list's command for
 * deleting the selection.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Setup;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductLogPage
{
    public class ProductLogPageViewModel : HeaderedPageViewModelBase
    {
        public ProductLogPageViewModel(ProductPageViewModel parentPage)
        {
            // ParentPage and Entries are assigned first, because the header items below read
            // ParentPage.IconKey and Entries.DeleteSelectionCommand.
            ParentPage = parentPage;
            Entries = new ProductLogEntryListViewModel(this);

            Header.NavigationBar.Items = new UIObservableCollection<PageHeaderNavigationBarItemViewModel>()
            {
                new PageHeaderNavigationBarIconItemViewModel {IconKey = ParentPage.IconKey},
                new PageHeaderNavigationBarItemViewModel
                {
                    IsEnabled = false, 
                    Label = "ProductLogPage_Header".ToLocalizableText()
                }
            };

            Header.CommandBar.Items = new UIObservableCollection<PageHeaderCommandBarItemViewModel>
            {
                new PageHeaderCommandBarItemViewModel
                {
                    LabelKey = "Delete",
                    IconKey = "DeleteIcon",
                    Command = Entries.DeleteSelectionCommand
                }
            };
        }

        public ProductPageViewModel ParentPage { get; }
        public ProductLogEntryListViewModel Entries { get; }

        public override string NavigateToNameKey => "ProductLog";
    }
}
