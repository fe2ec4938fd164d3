/*
 * Represents one entry of the error log. At creation it fixes the message, the exception, an
 * hour:minute time stamp and the exception's type name. A blank message falls back to the
 * exception's own localizable message. Opening the details hides the owning log, marks the entry
 * read, lets the log pick its next unread entry and then shows a modal details dialog. Removal is
 * handed to the owning log.
 */
using System;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Views;


namespace CALREFEN.UI.WPF.ViewModels;

public class ErrorLogItemViewModel : ViewModelBase
{
    #region Logging

    public ErrorLogItemViewModel(ErrorLogViewModel log, string message, Exception error)
    {
        Log = log;
        // A null, empty or whitespace-only message uses the exception's message instead.
        Message = string.IsNullOrWhiteSpace(message) ? error.GetLazyLocalizableMessage() : new LazyLocalizationString(message);
        Error = error;
        // TimeSpan custom format with an escaped colon and unpadded hours, e.g. 09:05:30 gives
        // "9:05".
        TimeStamp = $"{CalrefenDateTime.Now.TimeOfDay:h\\:mm}";
        // "null" is shown when no exception object was given.
        ErrorType = error?.GetType().Name ?? "null";

        OpenDetailsDialogCommand = new RelayCommand(OpenDetailsDialog);
        RemoveCommand = new RelayCommand(Remove);
    }

    #endregion

    #region Log

    public ErrorLogViewModel Log { get; }

    #endregion

    #region Message

    public LazyLocalizationString Message { get; }

    #endregion

    #region Error

    public Exception Error { get; }

    #endregion

    #region TimeStamp

    public string TimeStamp { get; }

    #endregion

    #region ErrorType

    public string ErrorType { get; }

    #endregion

    #region Read

    private bool _read;

    public bool Read
    {
        get => _read;
        set
        {
            if (value == _read) return;
            _read = value;
            OnPropertyChanged(nameof(Read));
        }
    }

    #endregion

    #region OpenDetailsDialogCommand

    public ICommand OpenDetailsDialogCommand { get; }

    private void OpenDetailsDialog(object? parameter)
    {
        if (Log != null)
            Log.IsVisible = false;

        Read = true;

        // Runs after Read is set, so this entry is no longer a candidate and the log moves on to
        // the next unread one.
        Log?.UpdateLastUnreadError();

        // Show Details Dialog
        ErrorLogViewDetailsDialog dialog = new ErrorLogViewDetailsDialog
        {
            Owner = System.Windows.Application.Current is { MainWindow.IsLoaded: true }
                ? System.Windows.Application.Current.MainWindow
                : null,
            DataContext = this
        };
        // Blocks until the dialog is closed.
        dialog.ShowDialog();
    }

    #endregion

    #region RemoveCommand

    public ICommand RemoveCommand { get; }

    private void Remove(object? parameter)
    {
        Log.Remove(this);
    }

    #endregion
}
