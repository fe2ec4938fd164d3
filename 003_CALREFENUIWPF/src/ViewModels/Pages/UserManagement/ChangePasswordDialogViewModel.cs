/*
 * Provides two change-password dialogs with one layout. The overload with a one-argument callback
 * asks only for a new password and its repeat. The two-argument overload also asks for the old
 * password. Each Show builds its content view model and wraps it in an input dialog whose OK
 * button runs the content's OkCommand. It then assigns the dialog back to the content so OK can
 * close it before invoking the callback. Each password setter refreshes the OK command, so its
 * enabled state follows the current inputs.
 */
using System;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.UserManagement;

public static class ChangePasswordDialogViewModel
{
    public static void Show(MessageDialogHostViewModel host, Action<string> okAction)
    {
        var contentVM = new SetPasswordDialogContentViewModel(okAction);

        MessageDialogViewModel dialogVM = new(
            MessageDialogStyle.Input,
            MessageDialogCommonSymbol.Edit,
            "Change password".Localize(),
            "Please enter new password".Localize(),
            contentVM,
            new MessageDialogButtonViewModel("OK".Localize(), contentVM.OkCommand, true),
            new MessageDialogButtonViewModel("Cancel".Localize(), false, true));

        // Must be set before the dialog can be confirmed, since Ok closes the dialog through this
        // reference.
        contentVM.Dialog = dialogVM;

        host.ShowDialog(dialogVM, DialogPriority.Default, DialogBehavior.Default);
    }

    public static void Show(MessageDialogHostViewModel host, Action<string, string> okAction)
    {
        var contentVM = new ChangePasswordDialogContentViewModel(okAction);

        MessageDialogViewModel dialogVM = new(
            MessageDialogStyle.Input,
            MessageDialogCommonSymbol.Edit,
            "Change password".Localize(),
            "Please enter old and new password".Localize(),
            contentVM,
            new MessageDialogButtonViewModel("OK".Localize(), contentVM.OkCommand, true),
            new MessageDialogButtonViewModel("Cancel".Localize(), false, true));

        contentVM.Dialog = dialogVM;

        host.ShowDialog(dialogVM, DialogPriority.Default, DialogBehavior.Default);
    }
}

/// <summary>
/// Content for setting a password without the old one; the callback receives only the new password.
/// </summary>
public class SetPasswordDialogContentViewModel : ViewModelBase
{
    private readonly Action<string> _okAction;
    private string _newPassword = string.Empty;
    private string _newPasswordRepeat = string.Empty;

    public SetPasswordDialogContentViewModel(Action<string> okAction)
    {
        _okAction = okAction;
        OkCommand = new RelayCommand(Ok, OkCanExecute);
    }

    public MessageDialogViewModel Dialog { get; internal set; }

    public string NewPassword
    {
        get => _newPassword;
        set
        {
            if (value == _newPassword)
                return;

            _newPassword = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public string NewPasswordRepeat
    {
        get => _newPasswordRepeat;
        set
        {
            if (value == _newPasswordRepeat)
                return;

            _newPasswordRepeat = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public ICommand OkCommand { get; }

    private void Ok()
    {
        // Closes the dialog first, then hands the new password to the callback; an empty password
        // is passed on as it is.
        Dialog.Close();
        _okAction(NewPassword);
    }

    private bool OkCanExecute()
    {
        // Only equality is checked, so empty new and repeat values enable OK. For example, 'a' and
        // 'a' pass, while 'a' and 'b' do not.
        return NewPassword == NewPasswordRepeat;
    }
}

/// <summary>
/// Content for changing a password when the old one is entered; the old and new values both go to
/// the callback.
/// </summary>
public class ChangePasswordDialogContentViewModel : ViewModelBase
{
    private readonly Action<string, string> _okAction;
    private string _oldPassword = string.Empty;
    private string _newPassword = string.Empty;
    private string _newPasswordRepeat = string.Empty;

    public ChangePasswordDialogContentViewModel(Action<string, string> okAction)
    {
        _okAction = okAction;
        OkCommand = new RelayCommand(Ok, OkCanExecute);
    }

    public MessageDialogViewModel Dialog { get; internal set; }

    public string OldPassword
    {
        get => _oldPassword;
        set
        {
            if (value == _oldPassword)
                return;

            _oldPassword = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public string NewPassword
    {
        get => _newPassword;
        set
        {
            if (value == _newPassword)
                return;

            _newPassword = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public string NewPasswordRepeat
    {
        get => _newPasswordRepeat;
        set
        {
            if (value == _newPasswordRepeat)
                return;

            _newPasswordRepeat = value;
            OnPropertyChanged();
            UpdateCommands(OkCommand);
        }
    }

    public ICommand OkCommand { get; }

    private void Ok()
    {
        Dialog.Close();
        // The callback receives the old password first and the new one second.
        _okAction(OldPassword, NewPassword);
    }

    private bool OkCanExecute()
    {
        // The new password must differ from the old one and equal the repeat. With old 'x', new
        // 'y' and repeat 'y', OK is enabled; a new value of 'x', equal to the old one, keeps it
        // disabled.
        return NewPassword != OldPassword && NewPassword == NewPasswordRepeat;
    }
}
