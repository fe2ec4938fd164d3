/*
 * Shows context commands in a popup list, with one list item per model carrying the model's
 * header. Picking an entry that has a command clears the selection, closes the popup and runs the
 * command on the app thread. An optional OnBeforeOpen callback can rebuild the items just before
 * showing. The add, insert and remove methods all edit the same List.Items collection.
 */
using System;
using System.Linq;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ContextCommandsPopupViewModel : PopupListPopupViewModelBase<ContextCommandModel>
{
    public Action OnBeforeOpen { get; set; }
    public int Count => List.Items.Count;


    public ContextCommandsPopupViewModel(params ContextCommandModel[] commands)
    {
        List = new PopupListViewModel<ContextCommandModel>(commands.ToList(), x =>
        {
            x.Header = x.Model.Header;
        }, PopupListSortOrder.Natural);
        List.SelectedItemChanged += OnSelectedItemChanged;
    }

    public ContextCommandsPopupViewModel(Action onBeforeOpen, params ContextCommandModel[] commands) : this(commands)
    {
        OnBeforeOpen = onBeforeOpen;
    }

    protected override bool OnOpen()
    {
        if (OnBeforeOpen != null)
        {
            // The handler is detached while the callback runs, so selection changes it causes run
            // no command.
            List.SelectedItemChanged -= OnSelectedItemChanged;
            OnBeforeOpen();
            List.SelectedItemChanged += OnSelectedItemChanged;
        }
        // The result reports whether there is anything to show.
        return Items.Any();
    }

    public void AddItem(ContextCommandModel itemModel)
    {
        InsertItem(List.Items.Count, itemModel);
    }

    public void InsertItem(int index, ContextCommandModel itemModel)
    {
        var item = new PopupListItemViewModel<ContextCommandModel>(itemModel)
        {
            Header = itemModel.Header
        };
        List.Items.Insert(index, item);
    }

    public void RemoveItem(int index)
    {
        List.Items.RemoveAt(index);
    }

    public void RemoveItems(Predicate<ContextCommandModel> predicate)
    {
        foreach (var item in List.Items.Where(x => predicate(x.Model)).ToList())
        {
            List.Items.Remove(item);
        }
    }

    public void Clear()
    {
        List.Items = new UIObservableCollection<PopupListItemViewModel<ContextCommandModel>>();
    }

    private void OnSelectedItemChanged(object sender, EventArgs e)
    {
        var command = List.SelectedItem?.Model.Command;
        if (command != null)
        {
            // Deferred. Clearing the selection first lets the same entry be picked again; the
            // change event this raises finds no command and does nothing.
            ThreadingOperations.BeginInvokeInAppThread(() =>
            {
                List.ClearSelection();
                Close();
                command.Execute(null);
            });
        }
    }
}
