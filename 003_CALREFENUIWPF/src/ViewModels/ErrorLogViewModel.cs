/*
 * Process-wide singleton that collects errors for display. Its constructor subscribes to the
 * AppDomain and dispatcher unhandled-exception events. Those events, MayAddError and direct calls
 * all go through AddError, which logs the exception, inserts a new item at the front and refreshes
 * the last unread item, short text and commands before showing the log. Items is null rather than
 * empty when there are no errors: Clear and removing the last item both reset it and hide the log.
 * A set AddErrorRedirect takes over the whole handling, and DisconnectFromGlobalExceptionHandlers
 * undoes the two subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Controls;
using CALREFEN.UI.WPF.Views;

namespace CALREFEN.UI.WPF.ViewModels;

public sealed class ErrorLogViewModel : PopupViewModelBase // Singleton!!!
{
    #region LastUnreadError

    private ErrorLogItemViewModel _lastUnreadError;

    public ErrorLogItemViewModel LastUnreadError
    {
        get { return _lastUnreadError; }
        internal set
        {
            if (Equals(value, _lastUnreadError))
            {
                return;
            }
            _lastUnreadError = value;
            OnPropertyChanged(nameof(LastUnreadError));
        }
    }

    internal void UpdateLastUnreadError()
    {
        // Items are inserted at index 0, so this picks the newest unread entry; the result is null
        // when there are no items or all of them are read.
        LastUnreadError = Items?.FirstOrDefault(item => !item.Read);
    }

    #endregion

    /// <summary>
    /// Items has a plain auto-property setter, so the change notification is raised by hand after
    /// resetting it.
    /// </summary>
    private void Clear(object? parameter)
    {
        IsVisible = false;
        Items = null;
        OnPropertyChanged(nameof(Items));
        UpdateLastUnreadError();
        UpdateShortText();
    }

    private bool ClearCanExecute(object? parameter)
    {
        return Items != null && Items.Any();
    }

    public ICommand ClearCommand { get; private set; }

    #region Items

    public IEnumerable<ErrorLogItemViewModel>? Items { get; private set; }

    #endregion

    #region ShortText

    private LocalizableText _shortText = "Error".ToLocalizableText();

    public LocalizableText ShortText
    {
        get => _shortText;
        set
        {
            if (value == _shortText) return;
            _shortText = value;
            OnPropertyChanged(nameof(ShortText));
        }
    }

    /// <summary>
    /// A null Items list gives a null text, one item gives "Error", more give the count, e.g. 3
    /// items give "3 Errors".
    /// </summary>
    private void UpdateShortText()
    {
        ShortText = Items != null
            ? Items.Count() == 1
                ? "Error".ToLocalizableText()
                : new LocalizableText("{0} Errors", Items.Count())
            : null;
    }

    #endregion

    #region Add Errors

    public Action<string, Exception>? AddErrorRedirect { get; set; }

    public Action? SetReadyToShow { get; set; }

    public void AddError(string message, Exception exception)
    {
        // Check invalid call
        if (exception == null)
        {
            return;
        }

        // Invoked before the redirect check, so it also runs for redirected errors.
        SetReadyToShow?.Invoke();

        // Add specialized error handling to your application like check for known errors and show helpful error message and solution or helper redirect.
        if (AddErrorRedirect != null)
        {
            // The redirect replaces logging and insertion entirely; nothing is added to Items.
            AddErrorRedirect(message, exception);
            return;
        }

        // The collection is created on the first error; the cast on insertion relies on Items
        // being this list type.
        if (Items == null)
        {
            Items = new UIObservableCollection<ErrorLogItemViewModel>();
            OnPropertyChanged(nameof(Items));
        }

        // Each error is written to the logger, then placed first, so the newest entry comes first.
        Logger.Error(exception);
        ((IList<ErrorLogItemViewModel>)Items).Insert(0, new ErrorLogItemViewModel(this, message, exception));

        UpdateLastUnreadError();
        UpdateShortText();
        UpdateCommands();

        // Show the error log button.
        IsVisible = true;
    }

    public void MayAddError(RunWorkerCompletedEventArgs e)
    {
        // Check error
        if (e.Error != null)
        {
            // The null message makes the item fall back to the exception's own message.
            AddError(null, e.Error);
        }
    }

    #endregion

    #region Instance

    /// <summary>
    /// Double-checked locking on SyncRoot, with a volatile field, creates one instance; the first
    /// access needs Application.Current to be set, because the constructor subscribes to its
    /// dispatcher.
    /// </summary>
    public static ErrorLogViewModel Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new ErrorLogViewModel();
                    }
                }
            }

            return _instance;
        }
    }

    private static readonly object SyncRoot = new object();

    private static volatile ErrorLogViewModel _instance;

    private ErrorLogViewModel()
    {
        ClearCommand = new RelayCommand(Clear, ClearCanExecute);

        AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        Application.Current.Dispatcher.UnhandledException += DispatcherUnhandledException;
    }

    #endregion

    #region Help

    /// <summary>
    /// Does nothing unless Items is the collection created by AddError; removing the last item
    /// resets Items to null and hides the log, as Clear does.
    /// </summary>
    public void Remove(ErrorLogItemViewModel item)
    {
        if (!(Items is UIObservableCollection<ErrorLogItemViewModel> items))
        {
            return;
        }

        items.Remove(item);

        if (items.Count == 0)
        {
            this.Items = null;
            OnPropertyChanged(nameof(Items));
            this.IsVisible = false;
        }

        UpdateLastUnreadError();
        UpdateShortText();
        UpdateCommands();
    }

    #endregion

    #region Singleton Termination

    /// <summary>
    /// Removes the two handlers added by the private constructor; the instance itself and its items
    /// stay.
    /// </summary>
    public void DisconnectFromGlobalExceptionHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
        Application.Current.Dispatcher.UnhandledException -= DispatcherUnhandledException;
    }

    #endregion

    #region Error Handling

    private void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        if (!ErrorFiltered(e.Exception))
        {
            AddError(null, e.Exception);
        }

        // Marked handled in every case, so the dispatcher does not treat the exception as
        // unhandled, even when it is filtered.
        e.Handled = true;
    }

    /// <summary>
    /// Returns false, so every dispatcher exception reaches AddError.
    /// </summary>
    private static bool ErrorFiltered(Exception exception)
    {
        return false;
    }

    private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Exceptions that end the process are not added to the log.
        if (!e.IsTerminating)
        {
            AddError(null, (Exception)e.ExceptionObject);
        }
    }

    #endregion

}

/// <summary>
/// Pairs a message with its exception as event arguments; both properties stay settable after
/// construction.
/// </summary>
public class ErrorAddedEventHandlerArgs : EventArgs
{
    public string Message { get; set; }
    public Exception Exception { get; set; }

    public ErrorAddedEventHandlerArgs(string message, Exception exception)
    {
        Message = message;
        Exception = exception;
    }
}
