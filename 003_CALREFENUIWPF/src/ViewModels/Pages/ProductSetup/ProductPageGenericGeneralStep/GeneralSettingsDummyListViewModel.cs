/*
 * Builds the list for the general step, holding exactly one GeneralSettingsDummyListItemViewModel
 * created from the given product description.
 */
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.CurveSetup;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGenericGeneralStep
{
    public class GeneralSettingsDummyListViewModel : ListViewModelBase<GeneralSettingsDummyListViewModel, GeneralSettingsDummyListItemViewModel>
    {
        public GeneralSettingsDummyListViewModel(ProductDescription productDescription)
        {
            // The list never holds more or fewer than this one item; its content comes entirely
            // from productDescription.
            Items = new UIObservableCollection<GeneralSettingsDummyListItemViewModel>
            {
                new GeneralSettingsDummyListItemViewModel(productDescription)
            };
        }
    }
}
