/*
 * One user's availability switch for one action. Update binds an action and derives IsAvailable
 * from the parent user's action list by UniqueID. Toggling adds or removes the action in that
 * list, saves the user through the list model and derives IsAvailable again. Editing is gated by
 * the parent user's ChangeActionsAllowed.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.UserManagement;

public class ActionAvailabilityViewModel : ViewModelBase
{
    private LazyLocalizationString _actionName;
    private bool _isAvailable;

    public ActionAvailabilityViewModel(UserListItemViewModel parent)
    {
        Parent = parent;
        ToggleIsAvailableCommand = new RelayCommand(ToggleIsAvailable, ToggleIsAvailableCanExecute);
    }

    public UserListItemViewModel Parent { get; }

    public UserAction Model { get; private set; }

    public LazyLocalizationString ActionName
    {
        get => _actionName;
        private set
        {
            if (value == _actionName)
                return;

            _actionName = value;
            OnPropertyChanged();
        }
    }

    public bool IsAvailable
    {
        get => _isAvailable;
        private set
        {
            if (value == _isAvailable)
                return;

            _isAvailable = value;
            OnPropertyChanged();
        }
    }

    public ICommand ToggleIsAvailableCommand { get; }

    public void ToggleIsAvailable()
    {
        try
        {
            if (IsAvailable)
            {
                // The action is removed by UniqueID rather than by reference, so a different
                // instance with the same ID is found. First throws when nothing matches, which
                // leads to the catch below.
                Parent.Model.Actions.Remove(Parent.Model.Actions.First(x => x.UniqueID == Model.UniqueID));
            }
            else
            {
                Parent.Model.Actions.Add(Model);
            }

            Parent.List.Model.UpdateUser(Parent.Model);
            // Availability is read back from the list instead of being negated, so the flag
            // matches what the list actually holds after the save.
            IsAvailable = Parent.Model.Actions.Any(x => x.UniqueID == Model.UniqueID);
            Parent.ShowChangesWontApplyInstantlyHint = true;
            // The setter stays silent when the value is unchanged, so an extra PropertyChanged is
            // queued on the app thread to make bound controls read the value again.
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(IsAvailable)));
        }
        catch (Exception ex)
        {
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(IsAvailable)));
            IsAvailable = Parent.Model.Actions.Any(x => x.UniqueID == Model.UniqueID);

            Parent.List.DialogHost.ShowDialog(
                MessageDialogStyle.Error,
                "Changing group's action availability failed".Localize(),
                ex.GetLocalizableMessage().ToString(),
                new MessageDialogButtonViewModel("OK".Localize(), true, true));
        }
    }

    public bool ToggleIsAvailableCanExecute()
    {
        return Parent.Model.ChangeActionsAllowed;
    }

    public void Update(UserAction model)
    {
        Model = model;
        ActionName = new(Model.Name.ToLocalizableText());
        IsAvailable = Parent.Model.Actions.Any(x => x.UniqueID == Model.UniqueID);
        UpdateCommands();
    }
}
