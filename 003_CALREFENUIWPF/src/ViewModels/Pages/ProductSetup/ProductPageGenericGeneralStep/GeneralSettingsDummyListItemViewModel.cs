/*
 * Presents a single "General" entry in a product setup step list, with a localized header, a fixed
 * icon key and a GeneralDetailsViewModel built from the product description. The header and icon
 * key raise change notifications only when their value actually differs.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.CurveSetup;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGenericGeneralStep
{
    public class GeneralSettingsDummyListItemViewModel : ListItemViewModelBase<GeneralSettingsDummyListViewModel, GeneralSettingsDummyListItemViewModel>, ILocalizableViewModel
    {
        private string _header;
        private string _iconKey;

        public string Header
        {
            get
            {
                return _header;
            }

            set
            {
                // Returning early on an equal value keeps bindings from receiving change
                // notifications that change nothing.
                if (value == _header)
                    return;

                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string IconKey
        {
            get
            {
                return _iconKey;
            }

            set
            {
                if (value == _iconKey)
                    return;

                _iconKey = value;
                OnPropertyChanged(nameof(IconKey));
            }
        }

        public GeneralDetailsViewModel Details { get; private set; }

        public GeneralSettingsDummyListItemViewModel(ProductDescription productDescription)
        {
            IconKey = "GeneralStepIcon";
            ShowSeparator = true;
            // Localize runs before Details is built, so Header already holds its text when the
            // item is first used; calling Localize again later refreshes Header the same way.
            Localize();
            Details = new GeneralDetailsViewModel(productDescription);
        }

        public void Localize()
        {
            Header = "General".Localize();
        }
    }
}
