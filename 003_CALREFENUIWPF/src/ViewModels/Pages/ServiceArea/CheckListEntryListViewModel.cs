/*
 * Builds one item view model per checklist entry, in the collection's order, once at construction.
 */
using System.Linq;
using CALREFEN.Interface;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

public class CheckListEntryListViewModel : ListViewModelBase<CheckListEntryListViewModel, CheckListEntryListItemViewModel>
{
    public CheckListEntryListViewModel(CheckListEntryCollection entries)
    {
        Items = new UIObservableCollection<CheckListEntryListItemViewModel>(entries.Select(x => new CheckListEntryListItemViewModel(x)));
    }
}
