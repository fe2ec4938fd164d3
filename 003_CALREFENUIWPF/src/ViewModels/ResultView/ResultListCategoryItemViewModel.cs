/*
 * List entry for a category heading whose header is the category name. Update replaces the header
 * only when the name differs, which avoids a needless change notification.
 */
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ResultListCategoryItemViewModel : ResultListItemViewModelBase
{
    public void Update(string category)
    {
        if (category != Header.LocalizationString)
            Header = new LazyLocalizationString(category);
    }

    public ResultListCategoryItemViewModel(string category)
    {
        Header = new LazyLocalizationString(category);
    }
}
