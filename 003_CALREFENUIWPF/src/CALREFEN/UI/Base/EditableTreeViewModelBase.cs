/*
 * Adds an add-item command whose availability follows IsEditable; derived trees supply AddItem.
 */
using System.Windows.Input;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Tree that can add items through AddItemCommand while IsEditable is set.
    /// </summary>
    public abstract class EditableTreeViewModelBase<TTree, TItem> : TreeViewModelBase<TTree, TItem>
        where TTree : EditableTreeViewModelBase<TTree, TItem>
        where TItem : TreeItemViewModelBase<TTree, TItem>
    {
        private bool _isEditable = true;

        protected EditableTreeViewModelBase()
        {
            // IsEditable starts true, so the command can run until IsEditable is cleared.
            AddItemCommand = new RelayCommand(AddItem, () => IsEditable);
        }

        public ICommand AddItemCommand { get; }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (value == _isEditable)
                    return;
                _isEditable = value;
                OnPropertyChanged();
                // The command's CanExecute reads IsEditable, so the command is handed to
                // UpdateCommands after each change.
                UpdateCommands(AddItemCommand);
            }
        }

        protected abstract void AddItem();
    }
}
