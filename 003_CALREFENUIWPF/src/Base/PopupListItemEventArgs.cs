/*
 * Event arguments that carry the popup list item that was clicked or double-clicked; the item is
 * set only in the constructor.
 */
using System;

namespace CALREFEN.UI.WPF.Base;

public class PopupListItemEventArgs<TItemModel> : EventArgs
    where TItemModel : class
{
    public PopupListItemViewModel<TItemModel> Item { get; private set; }

    public PopupListItemEventArgs(PopupListItemViewModel<TItemModel> item)
    {
        Item = item;
    }
}
