/*
 * Holds the input result rows. Outside code can observe, through ItemHasErrorChanged, when the
 * error state of any row changes; rows raise it by calling OnItemHasErrorChanged.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using System;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common
{
    public class InputResultListViewModel : ListViewModelBase<InputResultListViewModel, InputResultListItemViewModel>
    {
        private readonly ICommand _itemLeftDoubleClickCommand;

        public InputResultListViewModel(ICommand itemLeftDoubleClickCommand = null)
        {
            Items = new UIObservableCollection<InputResultListItemViewModel>();
            _itemLeftDoubleClickCommand = itemLeftDoubleClickCommand;
        }

        public event EventHandler ItemHasErrorChanged;

        internal void OnItemHasErrorChanged()
        {
            ItemHasErrorChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Update(InputResultDescriptionCollection model)
        {
            // The lambdas give ListUpdateHelper the key each row is matched by (its Model), a
            // factory that passes the stored double-click command to new rows, and an updater that
            // calls Update on a row.
            ListUpdateHelper.UpdateItems(
                  Items,
                  items => Items = items,
                  model,
                  x => x.Model,
                  x => new InputResultListItemViewModel(x, _itemLeftDoubleClickCommand),
                  x => x.Update());
        }
    }
}
