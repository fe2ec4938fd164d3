/*
 * Bindable description of a recognized error: a main message, a detail message, an optional help
 * link and up to three suggested actions. Each suggested action is made of a command, a parameter
 * and a text. These are set independently, and nothing here checks that a command has a text.
 * Every setter ignores a value equal by == to the current one and otherwise raises a change
 * notification. The constructor builds only the help-link command; the action commands come from
 * whoever fills in the view model. Failures to open the help link go to the ErrorLogViewModel
 * singleton instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels;

using Process = System.Diagnostics.Process;

public class KnownErrorViewModel : ViewModelBase
{
    #region MainMessage

    private LocalizableText? _mainMessage;

    public LocalizableText? MainMessage
    {
        get => _mainMessage;
        set
        {
            if (value == _mainMessage) return;
            _mainMessage = value;
            OnPropertyChanged(nameof(MainMessage));
        }
    }

    #endregion

    #region DetailMessage

    private LazyLocalizationString? _detailMessage;

    public LazyLocalizationString? DetailMessage
    {
        get => _detailMessage;
        set
        {
            if (value == _detailMessage) return;
            _detailMessage = value;
            OnPropertyChanged(nameof(DetailMessage));
        }
    }

    #endregion

    #region HelpLink

    private string? _helpLink;

    public string? HelpLink
    {
        get => _helpLink;
        set
        {
            if (value == _helpLink) return;
            _helpLink = value;
            OnPropertyChanged(nameof(HelpLink));
        }
    }

    public ICommand OpenHelpLinkCommand { get; }

    /// <summary>
    /// Does nothing while HelpLink is null.
    /// </summary>
    private void OpenHelpLink(object? parameter)
    {
        if (HelpLink != null)
        {
            try
            {
                // UseShellExecute lets the shell open the link with its default handler, e.g. a
                // web address in the default browser; without it the string would be started as an
                // executable.
                Process.Start(new ProcessStartInfo(HelpLink) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                // The failure is logged in the shared error log with a fixed message instead of
                // reaching the caller.
                ErrorLogViewModel.Instance.AddError("Could not open help link.", e);
            }
        }
    }

    #endregion

    #region SuggestedAction 1

    /// <summary>
    /// The command, its parameter and its text together describe the first suggested action.
    /// </summary>
    private ICommand? _suggestedActionCommand;
    private object? _suggestedActionCommandParameter;
    private LocalizableText? _suggestedActionText;

    public ICommand? SuggestedActionCommand
    {
        get => _suggestedActionCommand;
        set
        {
            if (value == _suggestedActionCommand) return;
            _suggestedActionCommand = value;
            OnPropertyChanged(nameof(SuggestedActionCommand));
        }
    }

    public object SuggestedActionCommandParameter
    {
        get => _suggestedActionCommandParameter;
        set
        {
            // The parameter is typed object, so == compares references: setting an equal but newly
            // boxed value such as 5 again still raises the notification.
            if (value == _suggestedActionCommandParameter) return;
            _suggestedActionCommandParameter = value;
            OnPropertyChanged(nameof(SuggestedActionCommandParameter));
        }
    }

    public LocalizableText? SuggestedActionText
    {
        get => _suggestedActionText;
        set
        {
            if (value == _suggestedActionText) return;
            _suggestedActionText = value;
            OnPropertyChanged(nameof(SuggestedActionText));
        }
    }

    #endregion

    #region SuggestedAction 2

    /// <summary>
    /// Same three-part layout as the first action.
    /// </summary>
    private ICommand? _suggestedAction2Command;
    private object? _suggestedAction2CommandParameter;
    private LocalizableText? _suggestedAction2Text;

    public ICommand? SuggestedAction2Command
    {
        get => _suggestedAction2Command;
        set
        {
            if (value == _suggestedAction2Command) return;
            _suggestedAction2Command = value;
            OnPropertyChanged(nameof(SuggestedAction2Command));
        }
    }

    public object SuggestedAction2CommandParameter
    {
        get => _suggestedAction2CommandParameter;
        set
        {
            if (value == _suggestedAction2CommandParameter) return;
            _suggestedAction2CommandParameter = value;
            OnPropertyChanged(nameof(SuggestedAction2CommandParameter));
        }
    }

    public LocalizableText? SuggestedAction2Text
    {
        get => _suggestedAction2Text;
        set
        {
            if (value == _suggestedAction2Text) return;
            _suggestedAction2Text = value;
            OnPropertyChanged(nameof(SuggestedAction2Text));
        }
    }

    #endregion

    #region SuggestedAction 3

    /// <summary>
    /// Same three-part layout as the first action.
    /// </summary>
    private ICommand? _suggestedAction3Command;
    private object? _suggestedAction3CommandParameter;
    private LocalizableText? _suggestedAction3Text;

    public ICommand? SuggestedAction3Command
    {
        get => _suggestedAction3Command;
        set
        {
            if (value == _suggestedAction3Command) return;
            _suggestedAction3Command = value;
            OnPropertyChanged(nameof(SuggestedAction3Command));
        }
    }

    public object SuggestedAction3CommandParameter
    {
        get => _suggestedAction3CommandParameter;
        set
        {
            if (value == _suggestedAction3CommandParameter) return;
            _suggestedAction3CommandParameter = value;
            OnPropertyChanged(nameof(SuggestedAction3CommandParameter));
        }
    }

    public LocalizableText? SuggestedAction3Text
    {
        get => _suggestedAction3Text;
        set
        {
            if (value == _suggestedAction3Text) return;
            _suggestedAction3Text = value;
            OnPropertyChanged(nameof(SuggestedAction3Text));
        }
    }

    #endregion

    #region Logging

    public KnownErrorViewModel()
    {
        OpenHelpLinkCommand = new RelayCommand(OpenHelpLink);
    }

    #endregion

}
