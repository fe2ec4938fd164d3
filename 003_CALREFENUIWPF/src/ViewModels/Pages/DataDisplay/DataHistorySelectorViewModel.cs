/*
 * Offers a provider's data histories in a naturally sorted popup list, each headed by its model's
 * name, and closes the popup as soon as a selection is made.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit;
using CALREFEN.UI.WPF.Base;
using System.Collections.Generic;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay
{
    /// <summary>
    /// A ViewModel for choosing an IDataHistory.
    /// </summary>
    public class DataHistorySelectorViewModel : PopupListPopupViewModelBase<IDataHistory>
    {
        public DataHistorySelectorViewModel(IDataHistoryProvider provider)
        {
            // A null provider, or a null result from it, gives an empty list.
            List = new PopupListViewModel<IDataHistory>(provider?.GetAvailableDataHistories() ?? new List<IDataHistory>(),
                x => x.Header = new LazyLocalizationString(x.Model.Name), PopupListSortOrder.Natural);
            List.SelectedItemChanged += OnListSelectedItemChanged;
        }

        private void OnListSelectedItemChanged(object? sender, System.EventArgs e)
        {
            Close();
        }
    }
}
