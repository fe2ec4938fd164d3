/*
 * Base for selector list items, with a click command that asks the owning list to raise
 * ItemClicked and a right-click command that toggles selection. Right-click is allowed only while
 * the item is in a list and both the item's RightClickEnabled and the list's IsRightClickEnabled
 * are true. Derived items can override CanClick to disable clicking.
 */
using CALREFEN.UI.Base;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Base;

public abstract class SelectorListItemViewModelBase<TList, TItem> : ListItemViewModelBase<TList, TItem>
    where TList : SelectorListViewModelBase<TList, TItem>
    where TItem : SelectorListItemViewModelBase<TList, TItem>
{
    #region Click

    public ICommand ClickCommand { get; private set; }

    private void Click()
    {
        List.InvokeItemClicked((TItem)this);
    }

    protected virtual bool CanClick() => true;

    #endregion

    #region RightClick

    public ICommand RightClickCommand { get; private set; }

    private void RightClick()
    {
        IsSelected = !IsSelected;
    }

    private bool _rightClickEnabled = true;

    public bool RightClickEnabled
    {
        get => _rightClickEnabled;
        // Setting this raises no change notification.
        set => _rightClickEnabled = value;
    }

    protected bool CanRightClick()
    {
        return _rightClickEnabled
               && List is not null
               && List.IsRightClickEnabled;
    }

    #endregion

    protected SelectorListItemViewModelBase()
    {
        ClickCommand = new RelayCommand(Click, CanClick);
        RightClickCommand = new RelayCommand(RightClick, CanRightClick);
    }
}
