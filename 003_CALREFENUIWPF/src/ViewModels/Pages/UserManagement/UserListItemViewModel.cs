/*
 * Presents one user account as a row in the user list. Update copies the name and flags from the
 * account and reconciles the per-action availability rows against the actions the list model
 * offers. Each command pairs an action with a CanExecute that reads a permission on the account.
 * Remove, password change and rename go through dialogs and, on success, refresh the whole list
 * from its model. The enabled, visible and remember-password toggles flip the account flag, save
 * it through UpdateUser and read the value back. Failures appear as error dialogs on the list's
 * dialog host.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit.Authentication;
using CALREFEN.Toolkit.Authentication.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.UAC;

namespace CALREFEN.UI.WPF.ViewModels.Pages.UserManagement;

public class UserListItemViewModel : ListItemViewModelBase<UserListViewModel, UserListItemViewModel>
{
    private LazyLocalizationString _header;
    private bool _isEnabled;
    private bool _isVisible;
    private bool _canEnableRememberPassword;
    private bool _showChangesWontApplyInstantlyHint;

    /// <summary>
    /// Assigned by Update. Every CanExecute here except RemoveCanExecute dereferences it, as do the
    /// action rows, so Update has to run before command states are queried.
    /// </summary>
    public UserAccount Model { get; private set; }

    public UIObservableCollection<ActionAvailabilityViewModel> ActionAvailabilities { get; } = new();

    public LazyLocalizationString Header
    {
        get => _header;
        set
        {
            if (value == _header)
                return;

            _header = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        private set
        {
            if (value == _isEnabled)
                return;

            _isEnabled = value;
            OnPropertyChanged();
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        private set
        {
            if (value == _isVisible)
                return;

            _isVisible = value;
            OnPropertyChanged();
        }
    }

    public bool CanEnableRememberPassword
    {
        get => _canEnableRememberPassword;
        private set
        {
            if (value == _canEnableRememberPassword)
                return;

            _canEnableRememberPassword = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set to true by ActionAvailabilityViewModel after an action change is saved; nothing in this
    /// class clears it.
    /// </summary>
    public bool ShowChangesWontApplyInstantlyHint
    {
        get => _showChangesWontApplyInstantlyHint;
        internal set
        {
            if (value == _showChangesWontApplyInstantlyHint)
                return;

            _showChangesWontApplyInstantlyHint = value;
            OnPropertyChanged();
        }
    }

    public ICommand RemoveCommand { get; }

    public void Remove()
    {
        List.DialogHost.ShowDialog(
            MessageDialogStyle.Warning,
            "Remove user".Localize(),
            string.Format("Are you sure you want to remove user '{0}'?".Localize(), Model.Name),
            new MessageDialogButtonViewModel("Remove".Localize(), () =>
                {
                    // The list is captured once and used for both the error dialog and the
                    // refresh.
                    UserListViewModel view = List;

                    try
                    {
                        view.Model.DeleteUser(Model.Name);
                    }
                    catch (Exception ex)
                    {
                        view.DialogHost.ShowDialog(
                            MessageDialogStyle.Error,
                            "Remove user failed".Localize(),
                            ex.GetLocalizableMessage().ToString(),
                            new MessageDialogButtonViewModel("OK".Localize(), true, true));
                        return;
                    }

                    // Reached only when DeleteUser did not throw; the whole list is then refreshed
                    // from its model.
                    view.Update(view.Model);
                },
                false,
                false,
                true),
            new MessageDialogButtonViewModel("Cancel".Localize(), true, true));
    }

    private bool RemoveCanExecute()
    {
        // Deletion needs the account's permission and an owning list, and the row must not be the
        // signed-in user. With no signed-in user, the name is compared against null.
        return Model is {
            DeleteAllowed: true
        } && List is not null && Model.Name != UACRelayCommand.AuthenticatedUser?.Name;
    }

    public ICommand ChangePasswordCommand { get; }

    public void ChangePassword()
    {
        ChangePasswordDialogViewModel.Show(
            List.DialogHost,
            newPassword =>
            {
                try
                {
                    // An empty or null entry is stored as a null hash; any other text is hashed
                    // first.
                    var hash = string.IsNullOrEmpty(newPassword) ?
                        null :
                        AuthenticationHelper.ConvertToHash(newPassword);

                    // The account's current stored hash is sent as the old value, because this
                    // overload of the dialog does not ask for the old password.
                    List.Model.ChangeUserPassword(Model.Name, Model.PasswordHash, hash);
                }
                catch (Exception ex)
                {
                    List.DialogHost.ShowDialog(
                        MessageDialogStyle.Error,
                        "Change password failed".Localize(),
                        ex.GetLocalizableMessage().ToString(),
                        new MessageDialogButtonViewModel("OK".Localize(), true, true));
                    return;
                }

                List.Update(List.Model);
            });
    }

    private bool CanChangePassword()
    {
        return Model.PasswordChangeAllowed;
    }

    public ICommand RenameCommand { get; }

    public void Rename()
    {
        List.DialogHost.ShowRenameNameInputDialog(
            MessageDialogCommonSymbol.Edit,
            "Rename user".Localize(),
            "Please enter a new name for the user".Localize(),
            newName =>
            {
                try
                {
                    // Renaming to the same name skips the model call, but the list is still
                    // refreshed below.
                    if (Model.Name != newName)
                        List.Model.RenameUser(Model, newName);
                }
                catch (Exception ex)
                {
                    List.DialogHost.ShowDialog(
                        MessageDialogStyle.Error,
                        "Rename user failed".Localize(),
                        ex.GetLocalizableMessage().ToString(),
                        new MessageDialogButtonViewModel("OK".Localize(), true, true));
                    return;
                }

                List.Update(List.Model);
            },
            Model.Name,
            List.Model.GetUsers()
                .Where(x => x.Name != Model.Name)
                .Select(x => x.Name));
    }

    public bool CanRename()
    {
        return Model.RenameAllowed;
    }

    public ICommand ToggleIsEnabledCommand { get; }

    public void ToggleIsEnabled()
    {
        try
        {
            // The account flag is flipped and saved first; the row's property is then read back
            // from the account rather than being toggled separately.
            Model.IsEnabled = !IsEnabled;
            List.Model.UpdateUser(Model);
            IsEnabled = Model.IsEnabled;
            // The queued notification makes bound controls read the value again, even when the
            // setter saw no change and stayed silent.
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(IsEnabled)));
        }
        catch (Exception ex)
        {
            // On failure the row is synced to the account value again and an error dialog is
            // shown.
            IsEnabled = Model.IsEnabled;
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(IsEnabled)));

            List.DialogHost.ShowDialog(
                MessageDialogStyle.Error,
                "Changing user's enabled state failed".Localize(),
                ex.GetLocalizableMessage().ToString(),
                new MessageDialogButtonViewModel("OK".Localize(), true, true));
        }
    }

    public bool CanToggleIsEnabled()
    {
        // A user cannot disable the account they are signed in with.
        return Model.DisableAllowed &&
               Model.Name != UACRelayCommand.AuthenticatedUser?.Name;
    }

    public ICommand ToggleIsVisibleCommand { get; }

    public void ToggleIsVisible()
    {
        try
        {
            Model.IsVisible = !IsVisible;
            List.Model.UpdateUser(Model);
            IsVisible = Model.IsVisible;
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(IsVisible)));
        }
        catch (Exception ex)
        {
            IsVisible = Model.IsVisible;
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(IsVisible)));

            List.DialogHost.ShowDialog(
                MessageDialogStyle.Error,
                "Changing user's visible state failed".Localize(),
                ex.GetLocalizableMessage().ToString(),
                new MessageDialogButtonViewModel("OK".Localize(), true, true));
        }
    }

    public bool CanToggleIsVisible()
    {
        return Model.ChangeVisibleAllowed;
    }

    public ICommand ToggleCanEnableRememberPasswordCommand { get; }

    public void ToggleCanEnableRememberPassword()
    {
        try
        {
            // Follows the same flip, save and read-back pattern as ToggleIsEnabled.
            Model.CanEnableRememberPassword = !CanEnableRememberPassword;
            List.Model.UpdateUser(Model);
            CanEnableRememberPassword = Model.CanEnableRememberPassword;
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(CanEnableRememberPassword)));
        }
        catch (Exception ex)
        {
            CanEnableRememberPassword = Model.CanEnableRememberPassword;
            ThreadingOperations.BeginInvokeInAppThread(() => OnPropertyChanged(nameof(CanEnableRememberPassword)));

            List.DialogHost.ShowDialog(
                MessageDialogStyle.Error,
                "Changing user's can enable remember password state failed".Localize(),
                ex.GetLocalizableMessage().ToString(),
                new MessageDialogButtonViewModel("OK".Localize(), true, true));
        }
    }

    public bool CanToggleCanEnableRememberPassword()
    {
        return Model.EnableCanRememberPasswordAllowed;
    }

    public void Update(UserAccount model)
    {
        Model = model;

        Header = new(model.Name);

        IsEnabled = model.IsEnabled;

        IsVisible = model.IsVisible;

        CanEnableRememberPassword = model.CanEnableRememberPassword;

        // Starts with every existing row. Rows matched to a current action are taken out of this
        // list, and the rows left over are removed after the loop.
        var toRemove = ActionAvailabilities.ToList();

        foreach (var action in List.Model.GetActions())
        {
            // Rows are matched by action Name, while each row decides its availability by
            // UniqueID.
            var actionAvailabilityViewModel =
                ActionAvailabilities.FirstOrDefault(x => x.Model.Name == action.Name);

            if (actionAvailabilityViewModel is null)
            {
                ActionAvailabilities.Add(
                    actionAvailabilityViewModel = new ActionAvailabilityViewModel(this));
            }
            else
            {
                toRemove.Remove(actionAvailabilityViewModel);
            }

            // Runs right after a new row is added, which sets its Model before the next
            // iteration's lookup reads x.Model.Name.
            actionAvailabilityViewModel.Update(action);
        }

        foreach (var i in toRemove)
        {
            ActionAvailabilities.Remove(i);
        }

        // Rows are ordered by the display text of the action name.
        ActionAvailabilities.SortWithoutReset(x => x.ActionName.ToString());

        // Refreshes the state of every command, since the permission flags on the new account may
        // differ.
        UpdateCommands();
    }

    public UserListItemViewModel()
    {
        RemoveCommand = new RelayCommand(Remove, RemoveCanExecute);
        ChangePasswordCommand = new RelayCommand(ChangePassword, CanChangePassword);
        RenameCommand = new RelayCommand(Rename, CanRename);
        ToggleIsEnabledCommand = new RelayCommand(ToggleIsEnabled, CanToggleIsEnabled);
        ToggleIsVisibleCommand = new RelayCommand(ToggleIsVisible, CanToggleIsVisible);
        ToggleCanEnableRememberPasswordCommand =
            new RelayCommand(ToggleCanEnableRememberPassword, CanToggleCanEnableRememberPassword);
    }
}
