/*
 * Base for editable selector lists. It adds an ItemClicked event raised by items, a list-wide
 * switch for right-click selection and an optional command bar. Whenever the selected items
 * change, the command bar, if one is set, re-evaluates its commands and visibility.
 */
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base;

public abstract class SelectorListViewModelBase<TList, TItem> : EditableListViewModelBase<TList, TItem>
    where TList : SelectorListViewModelBase<TList, TItem>
    where TItem : SelectorListItemViewModelBase<TList, TItem>
{
    private SelectorListCommandBarViewModel _commandBar;
    private bool _isRightClickEnabled;

    protected SelectorListViewModelBase()
    {
        // Right-click toggling is on by default; each item also checks its own RightClickEnabled
        // flag.
        IsRightClickEnabled = true;
    }

    public class ItemClickedEventArgs
    {
        public TItem Item { get; private set; }

        public ItemClickedEventArgs(TItem item)
        {
            Item = item;
        }
    }

    public delegate void ItemClickedEventHandler(object sender, ItemClickedEventArgs e);

    public event ItemClickedEventHandler ItemClicked;

    /// <summary>
    /// Internal, so code outside this assembly cannot raise the event; items call it from their
    /// click command.
    /// </summary>
    internal void InvokeItemClicked(TItem item)
    {
        ItemClicked?.Invoke(this, new ItemClickedEventArgs(item));
    }

    public SelectorListCommandBarViewModel CommandBar
    {
        get => _commandBar;
        // Only derived lists can attach a command bar.
        protected set
        {
            if (ReferenceEquals(value, _commandBar))
            {
                return;
            }

            _commandBar = value;
            OnPropertyChanged(nameof(CommandBar));
        }
    }

    public bool IsRightClickEnabled
    {
        get => _isRightClickEnabled;
        set
        {
            if (value == _isRightClickEnabled)
            {
                return;
            }

            _isRightClickEnabled = value;
            OnPropertyChanged(nameof(IsRightClickEnabled));
        }
    }

    /// <summary>
    /// Does not call the base implementation; without a command bar, a selection change does
    /// nothing here.
    /// </summary>
    protected override void OnSelectedItemsChanged()
    {
        if (CommandBar is not null)
        {
            CommandBar.Update();
        }
    }
}
