/*
 * View model for one button of a message dialog: its label, command, default and cancel flags,
 * visibility and owning dialog. The action constructor wraps the action in a command that calls
 * Execute. Execute may close the dialog first, then runs the action and then completes the
 * dialog's completion source with this button's cancel flag and its index in the dialog's Buttons.
 * The Dialog property accepts one assignment only.
 */
using System;
using System.Windows.Input;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels;

public class MessageDialogButtonViewModel : ViewModelBase
{
    /// <summary>
    /// Chains with a null command only to set the label and flags, then replaces Command with the
    /// wrapped action.
    /// </summary>
    public MessageDialogButtonViewModel(string label, Action? action, bool isDefault = false, bool isCancel = false, bool closeDialogBeforeActionIsExecuted = true, bool isAffirmative = false, bool isDangerous = false)
        : this(label, (ICommand)null!, isDefault, isCancel)
    {
        this.Command = new RelayCommand(() => this.Execute(action, closeDialogBeforeActionIsExecuted));
        IsAffirmative = isAffirmative;
        IsDangerous = isDangerous;
    }

    /// <summary>
    /// Whether the button starts an action that cannot be undone, such as a delete.
    /// </summary>
    public bool IsDangerous { get; }

    /// <summary>
    /// Whether the button confirms the question of the dialog.
    /// </summary>
    public bool IsAffirmative { get; }

    /// <summary>
    /// With no action and both flags true by default, the button only closes the dialog and reports
    /// its result.
    /// </summary>
    public MessageDialogButtonViewModel(string label, bool isDefault = true, bool isCancel = true)
        : this(label, (Action?)null, isDefault, isCancel)
    {
    }

    /// <summary>
    /// A new "OK" button that is both default and cancel and only closes the dialog.
    /// </summary>
    public static MessageDialogButtonViewModel Ok => new MessageDialogButtonViewModel(CALREFEN.Babel.StringExtensions.Localize("OK"));

    #region IsVisible

    private bool _isVisible = true;

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible) return;
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    #endregion

    /// <summary>
    /// Stores the given command as is, without the close-and-complete wrapping of the action
    /// constructor.
    /// </summary>
    public MessageDialogButtonViewModel(string label, ICommand command, bool isDefault = false, bool isCancel = false)
    {
        Label = label;
        Command = command;
        IsDefault = isDefault;
        IsCancel = isCancel;
    }

    protected virtual void Execute(Action action, bool closeDialogBeforeActionIsExecuted)
    {
        //INFO: Save reference to dialog, because command is being executed in dialog's IsOpenChanged event handler.
        MessageDialogViewModel dialog = this.Dialog;

        // When closeDialogBeforeActionIsExecuted is false, the action runs while the dialog is
        // still open, and this method does not close it.
        if (closeDialogBeforeActionIsExecuted && dialog != null)
            dialog.Close();

        action?.Invoke();

        // The result carries this button's position, e.g. 1 for the second entry in
        // dialog.Buttons, together with its IsCancel flag.
        if(dialog?.CompletionSource != null)
            dialog.CompletionSource.SetResult(new MessageDialogResult(this.Dialog, this.IsCancel, dialog.Buttons.IndexOf(this)));
    }

    #region Dialog

    private MessageDialogViewModel _dialog;

    public MessageDialogViewModel Dialog
    {
        get => _dialog;
        set
        {
            // Setting the same dialog again does nothing; once a dialog is set, any other value,
            // null included, throws.
            if (Equals(value, _dialog)) return;

            if (_dialog != null)
                throw new InvalidOperationException("Dialog property of Button is not supposed to be changed once a Dialog has been set.");

            _dialog = value;
            OnPropertyChanged(nameof(Dialog));
        }
    }

    #endregion

    #region Label

    private string _label;

    public string Label
    {
        get => _label;
        set
        {
            if (value == _label) return;
            _label = value;
            OnPropertyChanged(nameof(Label));
        }
    }

    #endregion

    #region Command

    private ICommand _command;

    public ICommand Command
    {
        get => _command;
        set
        {
            if (Equals(value, _command)) return;
            _command = value;
            OnPropertyChanged(nameof(Command));
        }
    }

    #endregion

    #region IsDefault

    private bool _isDefault;

    public bool IsDefault
    {
        get => _isDefault;
        set
        {
            if (value == _isDefault) return;
            _isDefault = value;
            OnPropertyChanged(nameof(IsDefault));
        }
    }

    #endregion

    #region IsCancel

    private bool _isCancel;

    public bool IsCancel
    {
        get => _isCancel;
        set
        {
            if (value == _isCancel) return;
            _isCancel = value;
            OnPropertyChanged(nameof(IsCancel));
        }
    }

    #endregion
}
