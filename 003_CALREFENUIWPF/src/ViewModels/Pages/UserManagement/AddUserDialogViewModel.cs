/*
 * Shows a dialog for creating a user. Show gathers the existing user names, builds the content
 * view model and the dialog, then links them so the OK command can close the dialog. The content
 * keeps the name and password fields and checks the OK command again on each edit. On OK it closes
 * the dialog before passing the name and password to the caller's callback.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Toolkit.Authentication;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.UserManagement;

public static class AddUserDialogViewModel
{
    public static void Show(IAuthenticationService service, MessageDialogHostViewModel host, Action<string, string> okAction)
    {
        // Names are copied once when the dialog opens, so users added while it is open are not
        // seen by the duplicate check.
        var contentVM = new AddUserDialogContentViewModel(service.GetUsers().Select(x => x.Name).ToArray(), okAction);

        MessageDialogViewModel dialogVM = new(
            MessageDialogStyle.Input,
            "AddUserDialogIcon",
            "Add user".Localize(),
            "Please enter credentials for the new user".Localize(),
            contentVM,
            new MessageDialogButtonViewModel("OK".Localize(), contentVM.OkCommand, true),
            new MessageDialogButtonViewModel("Cancel".Localize(), false, true));

        // Ok calls Dialog.Close, so this back-reference must be set before the dialog can be
        // confirmed.
        contentVM.Dialog = dialogVM;

        host.ShowDialog(dialogVM, DialogPriority.Default, DialogBehavior.Default);
    }
}

public class AddUserDialogContentViewModel : ViewModelBase
{
    private readonly Action<string, string> _okAction;
    private readonly string[] _namesInUse;
    private string _name = string.Empty;
    private string _password = string.Empty;
    private string _passwordRepeat = string.Empty;

    public AddUserDialogContentViewModel(string[] namesInUse, Action<string, string> okAction)
    {
        _namesInUse = namesInUse;
        _okAction = okAction;
        OkCommand = new RelayCommand(Ok, OkCanExecute);
    }

    public MessageDialogViewModel Dialog { get; internal set; }

    public string Name
    {
        get => _name;
        set
        {
            if (value == _name)
                return;

            _name = value;
            OnPropertyChanged();
            // Each field setter refreshes OK's CanExecute, so the button is enabled as soon as the
            // inputs become valid.
            UpdateCommands(OkCommand);
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            if (value == _password)
                return;

            _password = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public string PasswordRepeat
    {
        get => _passwordRepeat;
        set
        {
            if (value == _passwordRepeat)
                return;

            _passwordRepeat = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public ICommand OkCommand { get; }

    private void Ok()
    {
        Dialog.Close();
        _okAction(Name, Password);
    }

    private bool OkCanExecute()
    {
        // The name check is an exact, case-sensitive match against the copy: with 'admin'
        // existing, 'Admin' is accepted. Passwords must be identical, and two empty passwords also
        // count as matching.
        return !_namesInUse.Contains(Name) && Password == PasswordRepeat;
    }
}
