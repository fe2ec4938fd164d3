/*
 * A popup list that builds its items from a list of model objects and raises events when items are
 * left-clicked or double-clicked. Update hands the models, an item factory and the update callback
 * to ListUpdateHelper. For LocalizedHeader order it also passes a key that sorts by header text.
 * The chosen order is stored, so Localize can re-sort by the current header text. Items raise the
 * events through the internal Invoke methods.
 */
using CALREFEN.UI.Base;
using System;
using System.Collections.Generic;

namespace CALREFEN.UI.WPF.Base;

public class PopupListViewModel<TItemModel> : ListViewModelBase<PopupListViewModel<TItemModel>, PopupListItemViewModel<TItemModel>>, ILocalizableViewModel
    where TItemModel : class
{
    /// <summary>
    /// Passed unchanged to ListUpdateHelper on every Update.
    /// </summary>
    private readonly Action<PopupListItemViewModel<TItemModel>> _onUpdateItem;

    private PopupListSortOrder _sortOrder;

    public event EventHandler<PopupListItemEventArgs<TItemModel>> ItemLeftClicked;

    internal void InvokeItemLeftClicked(PopupListItemViewModel<TItemModel> item)
    {
        ItemLeftClicked?.Invoke(this, new PopupListItemEventArgs<TItemModel>(item));
    }

    public event EventHandler<PopupListItemEventArgs<TItemModel>> ItemLeftDoubleClicked;

    internal void InvokeItemLeftDoubleClicked(PopupListItemViewModel<TItemModel> item)
    {
        ItemLeftDoubleClicked?.Invoke(this, new PopupListItemEventArgs<TItemModel>(item));
    }

    public PopupListViewModel(Action<PopupListItemViewModel<TItemModel>> onUpdateItem)
    {
        _onUpdateItem = onUpdateItem;

        // Items starts as an empty collection, so Update and Localize have a collection to work
        // on.
        Items = new UIObservableCollection<PopupListItemViewModel<TItemModel>>();
    }

    public PopupListViewModel(List<TItemModel> itemModels, Action<PopupListItemViewModel<TItemModel>> onUpdateItem, PopupListSortOrder sortOrder = PopupListSortOrder.Natural)
        : this(onUpdateItem)
    {
        Update(itemModels, sortOrder);
    }

    public void Update(List<TItemModel> itemModels, PopupListSortOrder sortOrder = PopupListSortOrder.Natural)
    {
        _sortOrder = sortOrder;

        // Natural order passes a null sort key; only LocalizedHeader sorts, by each item's Header
        // text.
        Func<PopupListItemViewModel<TItemModel>, string> sortMethod = _sortOrder == PopupListSortOrder.LocalizedHeader ? GetLocalizedHeaderFromItem : null;

        // The setter lambda turns a null collection into an empty one, so this call never leaves
        // Items null.
        ListUpdateHelper.UpdateItems(Items,
            x => Items = x ?? new UIObservableCollection<PopupListItemViewModel<TItemModel>>(),
            itemModels,
            x => x.Model,
            x => new PopupListItemViewModel<TItemModel>(x),
            _onUpdateItem,
            sortMethod);
    }

    public void Localize()
    {
        // Only header-sorted lists depend on the localized text, so only they re-sort their
        // existing items by the current Header text.
        if (_sortOrder == PopupListSortOrder.LocalizedHeader)
        {
            Items.SortWithoutReset(GetLocalizedHeaderFromItem);
        }
    }

    private static string GetLocalizedHeaderFromItem(PopupListItemViewModel<TItemModel> item) => item.Header.ToString();
}
