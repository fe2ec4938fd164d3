/*
 * Shows a product's change log newest-first, with a text search and a delete action for selected
 * entries. Edits to the search text and language changes only flag the list as stale. A single
 * background task then rebuilds Items from the full entry list. Deletion removes entries from the
 * full list and rewrites the product's log from it. It also moves the selection to a neighbouring
 * row and marks the first setup step as modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.UAC;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductLogPage;

public class ProductLogEntryListViewModel :
    ListViewModelBase<ProductLogEntryListViewModel, ProductLogEntryListItemViewModel>, ILocalizableViewModel
{
    /// <summary>
    /// Full, unfiltered rows in newest-first order; Items is always built from this list.
    /// </summary>
    private List<ProductLogEntryListItemViewModel> _entries;
    private string                                 _searchText;
    /// <summary>
    /// Set on each invalidation and cleared by UpdateItems before it rebuilds, so a change during a
    /// rebuild forces another pass.
    /// </summary>
    private bool                                   _itemsInvalid;
    /// <summary>
    /// Non-null only while a rebuild loop runs, so at most one runs at a time.
    /// </summary>
    private Task                                   _updateItemsTask;
    /// <summary>
    /// Guards _itemsInvalid and _updateItemsTask together.
    /// </summary>
    private readonly object                        _updateItemsTaskLock = new();


    public ProductLogEntryListViewModel(ProductLogPageViewModel parentPage)
    {
        ParentPage    = parentPage;
        SelectionMode = ListSelectionMode.Toggle;

        // A missing change log yields an empty list.
        var entries = ParentPage.ParentPage.Product.Current.ChangeLog?.Entries ?? [];
        // Stored entries are oldest-first, so Reverse puts the newest at the top.
        _entries = entries.Select(entry => new ProductLogEntryListItemViewModel(entry)).Reverse().ToList();

        Items = new UIObservableCollection<ProductLogEntryListItemViewModel>(_entries);

        DeleteSelectionCommand = new RelayCommand(DeleteSelection, CanDeleteSelection);
    }


    public ProductLogPageViewModel                   ParentPage { get; }


    public string SearchText
    {
        get => _searchText;
        set
        {
            if(value == _searchText)
                return;

            _searchText = value;
            OnPropertyChanged(nameof(SearchText));

            InvalidateItems();
        }
    }

    /// <summary>
    /// A new language changes every Message, so the filter has to be rerun on the new text.
    /// </summary>
    public void Localize()
    {
        InvalidateItems();
    }


    public RelayCommand DeleteSelectionCommand { get; }

    private void DeleteSelection()
    {
        var entries    = Items.ToList();
        // Counts the visible rows before the first selected one; deletion uses it to choose which
        // row to select next.
        var firstIndex = entries.TakeWhile(entry => !entry.IsSelected).Count();

        // Only rows that are both selected and visible are removed. Selected rows hidden by the
        // filter stay in the log.
        _entries = _entries.Where(entry => !entry.IsSelected || !entries.Contains(entry)).ToList();
        entries  = entries.Where(entry => !entry.IsSelected).ToList();

        // The product's log is rewritten from the remaining entries, back in stored (oldest-first) order.
        ParentPage.ParentPage.Product.Current.ChangeLog.Entries = _entries.Select(entry => entry.Model).Reverse().ToList();

        // For example, with visible rows [A, B*, C*, D], firstIndex is 1 and [A, D] remains, so D
        // is selected. With [A, B*], only [A] remains, and Count 1 is not above 1, so A at index 0
        // is selected.
        if(entries.Count > firstIndex)
            entries[firstIndex].IsSelected = true;
        else if(entries.Count > 0)
            entries[firstIndex - 1].IsSelected = true;

        InvalidateItems();
        ParentPage.ParentPage.Steps.Items[0].SetIsModified();
    }

    private bool CanDeleteSelection()
    {
        // Enabled only with a selection and an authenticated user named "Support".
        return SelectedItems.Any() && (UACRelayCommand.AuthenticatedUser?.Name == "Support");
    }


    private void InvalidateItems()
    {
        lock(_updateItemsTaskLock)
        {
            _itemsInvalid = true;

            // If a loop is already running, it sees the flag and runs again; otherwise a new one
            // is started.
            _updateItemsTask ??= Task.Run(UpdateItems);
        }
    }

    private void UpdateItems()
    {
        while(true)
        {
            lock(_updateItemsTaskLock)
                _itemsInvalid = false;

            // The search text is copied once so that every comparison in this pass uses the same
            // value.
            var searchText = _searchText;

            var filteredItems = string.IsNullOrWhiteSpace(_searchText)
                                    ? (IEnumerable<ProductLogEntryListItemViewModel>)_entries
                                    : _entries.Where(e => e.Message.ToString().Contains(searchText, StringComparison.CurrentCultureIgnoreCase));


            // Items is replaced with a new collection rather than edited in place.
            Items = new UIObservableCollection<ProductLogEntryListItemViewModel>(filteredItems);

            lock(_updateItemsTaskLock)
            {
                // Clearing the task under the lock means a concurrent InvalidateItems either
                // leaves a flag for this loop or starts a new task.
                if(!_itemsInvalid)
                {
                    _updateItemsTask = null;
                    break;
                }
            }
        }
    }
}
