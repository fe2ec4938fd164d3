/*
 * Wraps one SelectEntry as a selectable row in the selection dialog, showing its name and
 * description and keeping its selected state in step with the other rows in the parent's Devices
 * array. In a single-selection parent, selecting a row clears every other row. Every change asks
 * the parent to re-query its OK and alternative commands. Double-clicking the only selected row
 * runs the parent's OK command.
 */
using System.Linq;
using System.Windows.Input;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels;

public class SelectEntryDialogContentDeviceViewModel : ViewModelBase
{
    #region Properties

    public SelectEntry Model { get; internal set; }

    public SelectEntryDialogContentViewModel Parent { get; private set; }

    public string Name => Model.Name;

    public string DeviceInfo => Model.Description;

    #region IsSelected

    private bool _isSelected;

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            // Returning on an unchanged value also ends the cascade: clearing the other rows sets
            // them to false, and rows that are already false stop here without notifying again.
            if(value == _isSelected)
            {
                return;
            }

            _isSelected = value;

            OnPropertyChanged(nameof(IsSelected));

            // deselect all other devices if this dialog is not multi selectable
            if(!Parent.AllowMultiSelection && IsSelected)
            {
                // Runs only when this row became selected, so deselecting a row in single mode
                // leaves the others alone. Each cleared row calls UpdateCommands from its own
                // setter.
                foreach(var device in Parent.Devices.Where(x => x != this))
                {
                    device.IsSelected = false;
                }
            }

            // update dialog buttons
            Parent.UpdateCommands(Parent.OkCommand, Parent.AlternativeOkCommand);
        }
    }

    #endregion

    #region SelectCommand

    public ICommand SelectCommand { get; private set; }

    private void Select()
    {
        // In multi selection a click toggles the row. In single selection it only selects, so
        // clicking the selected row again keeps it selected.
        if(Parent.AllowMultiSelection)
        {
            IsSelected = !IsSelected;
        }
        else
        {
            IsSelected = true;
        }
    }

    #endregion

    #region DoubleClickCommand

    public ICommand DoubleClickCommand { get; private set; }

    private void DoubleClick()
    {
        // OK fires only when this row is the sole selected one. A double click on an unselected
        // row, or while other rows are also selected, does nothing.
        if(IsSelected && !Parent.Devices.Any(x => x.IsSelected && x != this))
        {
            Parent.OkCommand.Execute(null);
        }
    }

    #endregion

    #endregion

    #region Constructors

    public SelectEntryDialogContentDeviceViewModel(SelectEntry model, SelectEntryDialogContentViewModel parent)
    {
        Model = model;
        Parent = parent;
        SelectCommand = new RelayCommand(Select);
        DoubleClickCommand = new RelayCommand(DoubleClick);
    }

    #endregion
}
