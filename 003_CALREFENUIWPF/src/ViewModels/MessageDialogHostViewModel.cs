/*
 * Keeps a prioritised list of message dialogs, exposes the one to display as ActiveDialog, and
 * offers helpers that build message, input, busy, progress and file dialogs. Every in-app dialog
 * ends up in ShowDialog, which under _dialogsLock prunes older entries, adds the new one and
 * raises the ActiveDialog change only when the displayed dialog actually changes; CloseDialog
 * mirrors this on removal. Input helpers wire a RelayCommand whose can-execute check is refreshed
 * on each text or time change, and whose execute closes the active dialog before calling back.
 * Busy and progress helpers show the dialog first, run the work on a task and close the dialog in
 * a continuation. File and folder dialogs block until closed and report through okAction or
 * cancelAction.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Timers;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Win32Interop;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class MessageDialogHostViewModel : ViewModelBase
    {
        /// <summary>
        /// Every queued dialog with its priority and behavior. It is only read or changed while
        /// holding _dialogsLock, because task continuations call CloseDialog from threads other
        /// than the UI thread.
        /// </summary>
        private readonly IList<DialogInformation> _dialogs = new List<DialogInformation>();
        private readonly object _dialogsLock = new object();

        public MessageDialogViewModel ActiveDialog
        {
            get
            {
                lock (_dialogsLock)
                {
                    // The displayed dialog is the first entry after ordering by the Sort
                    // extension, or null when nothing is queued. C# locks are re-entrant, so
                    // ShowDialog and CloseDialog can read this while already holding _dialogsLock.
                    return _dialogs.Sort().FirstOrDefault()?.ViewModel;
                }
            }
        }
        
        /// <summary>
        /// When true, file and folder dialogs are owned by Application.Current.MainWindow;
        /// otherwise they are shown without an owner.
        /// </summary>
        public bool UseAppWindowAsParent { get; set; }

        #region Modal dialogs

        public void ShowDialog(MessageDialogStyle messageDialogStyle, string title, string message, 
            params MessageDialogButtonViewModel[] buttons)
        {
            ShowDialog(messageDialogStyle, null, title, message, buttons);
        }

        public void ShowDialog(MessageDialogStyle style, MessageDialogCommonSymbol? symbol,
            string caption, string message, params MessageDialogButtonViewModel[] buttons)
        {
            // Null content means the dialog carries only caption, message and buttons, with
            // default priority and behavior.
            ShowDialog(new MessageDialogViewModel(style, symbol, caption, message, null, buttons));
        }

        public void ShowDialog(MessageDialogStyle style, string caption, string message, DialogPriority priority,
            DialogBehavior behavior, params MessageDialogButtonViewModel[] buttons)
        {
            ShowDialog(style, null, caption, message, priority, behavior, buttons);
        }

        public void ShowDialog(MessageDialogStyle style, MessageDialogCommonSymbol? symbol,
            string caption, string message, DialogPriority priority, DialogBehavior behavior,
            params MessageDialogButtonViewModel[] buttons)
        {
            ShowDialog(new MessageDialogViewModel(style, symbol, caption, message, null, buttons), priority, behavior);
        }

        /// <summary>
        /// Example: with default behavior, showing a priority P dialog drops every queued dialog of
        /// priority P or lower that lacks StayOpenedInBackground. Higher-priority dialogs stay, so
        /// if one of them still sorts first, the new dialog waits in the list until that one is
        /// closed.
        /// </summary>
        public void ShowDialog(MessageDialogViewModel messageDialog, DialogPriority priority = DialogPriority.Default,
            DialogBehavior behavior = DialogBehavior.Default)
        {
            lock (_dialogsLock)
            {
                // Captured so the notification below fires only when the add changes what is
                // displayed.
                var prevDialog = ActiveDialog;
                // The matches are copied with ToList before removal, because removing from the
                // list while enumerating the Where query would invalidate it.
                // DoNotCloseOtherDialogs skips this pruning entirely.
                if ((behavior & DialogBehavior.DoNotCloseOtherDialogs) == 0)
                    foreach (var older in _dialogs.Where(x => (x.Behavior & DialogBehavior.StayOpenedInBackground) == 0
                                                              && x.Priority <= priority).ToList())
                        _dialogs.Remove(older);

                _dialogs.Add(new DialogInformation(messageDialog, priority, behavior));
                
                var currentDialog = ActiveDialog;
                // If the new dialog is queued behind another, the displayed dialog is unchanged:
                // no Host assignment and no property change.
                if (currentDialog == prevDialog)
                    return;

                // Host is assigned only to the dialog that becomes displayed.
                if (currentDialog != null)
                    currentDialog.Host = this;
            }
            
            // Raised outside the lock; handlers that read ActiveDialog take the lock again
            // themselves.
            OnPropertyChanged(nameof(ActiveDialog));
        }
        
        #endregion

        #region Modal dialogs (await result)

        public Task<MessageDialogResult> ShowDialogAsync(MessageDialogStyle style, MessageDialogCommonSymbol? symbol,
            string caption, string message, params MessageDialogButtonViewModel[] buttons)
        {
            return ShowDialogAsync(new MessageDialogViewModel(style, symbol, caption, message, null,
                buttons), DialogPriority.Default, DialogBehavior.Default);
        }

        public Task<MessageDialogResult> ShowDialogAsync(MessageDialogStyle style, MessageDialogCommonSymbol? symbol,
            string caption, string message, DialogPriority priority, DialogBehavior behavior,
            params MessageDialogButtonViewModel[] buttons)
        {
            return ShowDialogAsync(new MessageDialogViewModel(style, symbol, caption, message,
                null, buttons), priority, behavior);
        }

        public Task<MessageDialogResult> ShowDialogAsync(MessageDialogViewModel dialog,
            DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // The dialog's own ShowAsync receives this host together with priority and behavior
            // and produces the awaited result.
            return dialog.ShowAsync(this, priority, behavior);
        }

        #endregion

        #region Input dialogs

        public void ShowInputDialog(string caption, string message, ViewModelBase content, 
            params MessageDialogButtonViewModel[] buttons)
        {
            ShowInputDialog(null, caption, message, content, buttons);
        }

        public void ShowInputDialog(MessageDialogCommonSymbol? symbol, string caption, string message, 
            ViewModelBase content, params MessageDialogButtonViewModel[] buttons)
        {
            // An input dialog is a plain dialog with Input style that carries the content view
            // model alongside its buttons.
            ShowDialog(new MessageDialogViewModel(MessageDialogStyle.Input, symbol, caption, message, content, buttons));
        }

        public void ShowInputDialog(string caption, string message, ViewModelBase content, DialogPriority priority,
            DialogBehavior behavior, params MessageDialogButtonViewModel[] buttons)
        {
            ShowInputDialog(null, caption, message, content, priority, behavior, buttons);
        }

        public void ShowInputDialog(MessageDialogCommonSymbol? symbol, string caption, string message, ViewModelBase content, 
            DialogPriority priority, DialogBehavior behavior, params MessageDialogButtonViewModel[] buttons)
        {
            ShowDialog(new MessageDialogViewModel(MessageDialogStyle.Input, symbol, caption, message, content, buttons), 
                priority, behavior);
        }

        public void ShowTextInputDialog(string caption, string message, Action<string> okAction,
            int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, Predicate<string> validator = null, 
            Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            ShowTextInputDialog(null, caption, message, okAction, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction, priority, behavior);
        }

        public void ShowTextInputDialog(string caption, string message, Action<string> okAction, string initialText,
            int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, Predicate<string> validator = null, 
            Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            ShowTextInputDialog(null, caption, message, okAction, initialText, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction, priority, behavior);
        }

        public void ShowTextInputDialog(object symbol, string caption, string message,
            Action<string> okAction, int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null,
            Predicate<string> validator = null, 
            Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            ShowTextInputDialog(symbol, caption, message, okAction, null, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction, priority, behavior);
        }

        public void ShowTextInputDialog(object symbol, string caption, string message, Action<string> okAction,
            string initialText, int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, Predicate<string> validator = null, 
            Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            ShowDialog(CreateTextInputDialog(symbol, caption, message, okAction, initialText, numberOfLines, allowEmptyText, requiredMatch,
                        validator, cancelAction), priority, behavior);
        }
        
        public Task<MessageDialogResult<string>> ShowTextInputDialogAsync(string caption, string message,
            int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, Predicate<string> validator = null, 
            Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // The (object) cast is required: with a bare null, the overload taking caption,
            // message and initialText first also accepts these ten arguments and is more specific,
            // so caption would shift into message and message into initialText.
            return ShowTextInputDialogAsync((object)null, caption, message, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction, priority, behavior);
        }

        public Task<MessageDialogResult<string>> ShowTextInputDialogAsync(string caption, 
            string message, string initialText, int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, 
            Predicate<string> validator = null, Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            return ShowTextInputDialogAsync(null, caption, message, initialText, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction, priority, behavior);
        }

        public Task<MessageDialogResult<string>> ShowTextInputDialogAsync(object symbol, string caption, 
            string message, int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, 
            Predicate<string> validator = null, Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            return ShowTextInputDialogAsync(symbol, caption, message, null, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction, priority, behavior);
        }

        public async Task<MessageDialogResult<string>> ShowTextInputDialogAsync(object symbol, string caption, string message, 
            string initialText, int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, Predicate<string> validator = null, 
            Action cancelAction = null, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // okAction is null because the result is delivered through the awaited task; the OK
            // command still completes the dialog's completion source.
            var dialog = CreateTextInputDialog(symbol, caption, message, null, initialText, numberOfLines, 
                allowEmptyText, requiredMatch, validator, cancelAction);
            // The text is read from the content after the await, whichever button ended the
            // dialog, so a cancelled dialog still reports the last typed text alongside its
            // result.
            return new MessageDialogResult<string>(await ShowDialogAsync(dialog, priority, behavior), 
                ((MessageDialogTextBoxViewModel)dialog.Content).Text);
        }
        
        public MessageDialogViewModel CreateTextInputDialog(object symbol, string caption, string message, Action<string> okAction, string initialText,
            int numberOfLines = 1, bool allowEmptyText = true, Regex requiredMatch = null, Predicate<string> validator = null, Action cancelAction = null)
        {
            // initialText may be null; the can-execute check below treats null like empty.
            var input = new MessageDialogTextBoxViewModel {Text = initialText, NumberOfLines = numberOfLines};
            // Execute takes whatever dialog is active when OK runs, closes it, passes the text to
            // okAction and then completes any awaiting task with a result built from that dialog.
            var okCommand = new RelayCommand(() =>
            {
                var dialog = ActiveDialog;
                CloseDialog(dialog);
                okAction?.Invoke(input.Text);
                dialog?.CompletionSource?.SetResult(new MessageDialogResult(dialog));
            }, () =>
            {
                // Non-empty text must pass both the optional regex and the optional validator;
                // empty or null text is accepted only when allowEmptyText is true. Example: with
                // requiredMatch ^\d+$, text "12a" disables OK, "12" enables it, and "" enables it
                // only if allowEmptyText is set.
                if (!string.IsNullOrEmpty(input.Text))
                {
                    return (requiredMatch != null ? requiredMatch.IsMatch(input.Text!) : true)
                        && (validator != null ? validator(input.Text!) : true);
                }
                return allowEmptyText;
            });
            // Without this, the OK button's enabled state would not be re-evaluated as the user
            // types.
            input.TextChanged += (s, e) => okCommand.Update();
            return new MessageDialogViewModel(MessageDialogStyle.Input, symbol, caption, message, input,
                new MessageDialogButtonViewModel(StringExtensions.Localize("OK"), okCommand, true),
                new MessageDialogButtonViewModel(StringExtensions.Localize("Cancel"), cancelAction, false, true, true));
        }

        public void ShowTimeRangeInputDialog(string caption, string message, DateTime? fromTime, DateTime? toTime,
            Action<DateTime?, DateTime?> okAction, bool fromRequired = false, bool toRequired = false,
            bool fromOrToRequired = true, Action cancelAction = null, 
            DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            var input = new MessageDialogTimeRangeViewModel {FromTime = fromTime, ToTime = toTime};
            var okCommand = new RelayCommand(() =>
            {
                // The dialog is closed before okAction runs, so a dialog shown from okAction is
                // not pruned by this close.
                CloseDialog(ActiveDialog);
                okAction?.Invoke(input.FromTime, input.ToTime);
            }, () => (input.FromTime != null || !fromRequired) &&
                     (input.ToTime != null || !toRequired) &&
                     (!(input.FromTime == null && input.ToTime == null) || !fromOrToRequired));
            // Re-evaluates OK whenever either time changes.
            input.FromOrToTimeChanged += (s, e) => okCommand.Update();
            ShowInputDialog(caption, message, input, priority, behavior,
                new MessageDialogButtonViewModel(StringExtensions.Localize("OK"), okCommand, true),
                new MessageDialogButtonViewModel(StringExtensions.Localize("Cancel"), cancelAction, false, true, true));
        }

        public void ShowAddNewNameInputDialog(object symbol, string caption, string message, Action<string> okAction,
            string suggestedName, IEnumerable<string> existingNames, bool allowEmptyName = false, bool trimSpaces = false,
            Action cancelAction = null, 
            DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // A non-array sequence is copied once, so the suggestion and the OK callback check the
            // same snapshot of names.
            var names = existingNames as string[] ?? existingNames.ToArray();
            // The pre-filled name is already made unique against the existing names.
            var suggestedName2 = NamingUtility.EnsureUniqueName(suggestedName, names);
            ShowTextInputDialog(symbol, caption, message, name =>
            {
                // Without okAction the entered name is dropped; the OK command has already closed
                // the dialog.
                if (okAction == null)
                    return;
                
                // Only space characters are trimmed, not tabs or other whitespace.
                if (trimSpaces)
                    name = name.Trim(' ');
                
                // Uniqueness is applied again to what the user typed, so okAction receives an
                // adjusted name rather than a rejection; regex and validator are null, so OK is
                // gated only by allowEmptyName.
                var finalName = NamingUtility.EnsureUniqueName(name, names);
                okAction(finalName);
            }, suggestedName2, 1, allowEmptyName, null, null, 
                cancelAction, priority, behavior);
        }

        public void ShowRenameNameInputDialog(object symbol, string caption, string message, Action<string> okAction,
            string currentName, IEnumerable<string> existingNames, bool allowEmptyName = false, bool trimSpaces = false,
            Action cancelAction = null, 
            DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // Unlike the add dialog, existingNames is not copied and the pre-filled current name
            // is not adjusted; the sequence is enumerated only when OK runs.
            ShowTextInputDialog(symbol, caption, message, name =>
            {
                if (okAction == null)
                    return;

                if (trimSpaces)
                    name = name.Trim(' ');
                
                var finalName = NamingUtility.EnsureUniqueName(name, existingNames);
                okAction(finalName);
            }, currentName, 1, allowEmptyName, null, null, 
                cancelAction, priority, behavior);
        }

        #endregion

        #region Busy/progress dialogs

        public void ShowBusyDialog(string title, string message, Action threadAction, 
            Action finishedAction = null, int showDelayMs = 500, 
            DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // A busy dialog has no buttons and shows the busy animation; ShowDelayMs is handed to
            // the dialog view model.
            var dialog = new MessageDialogViewModel(MessageDialogStyle.None, MessageDialogCommonSymbol.BusyAnimation, 
                title, message, null)
            {
                ShowDelayMs = showDelayMs
            };
            // The dialog is queued before the work starts, so the continuation's CloseDialog
            // always finds it unless something else closed it first.
            ShowDialog(dialog, priority, behavior);

            // The method returns at once. Work and continuations run on TaskScheduler.Current,
            // normally the thread pool rather than the dispatcher. The continuations ignore the
            // antecedent's state, so finishedAction and CloseDialog run even if threadAction
            // throws, and that exception is not rethrown to the caller.
            if (finishedAction != null)
                Task.Factory.StartNew(threadAction).ContinueWith(t => finishedAction()).ContinueWith(t => CloseDialog(dialog));
            else
                Task.Factory.StartNew(threadAction).ContinueWith(t => CloseDialog(dialog));
        }

        public void ShowBusyDialog(string caption, string message, Action<MessageDialogViewModel> asyncAction,
            Action finishedAction = null, int showDelayMs = 500, 
            DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            var dialog = new MessageDialogViewModel(MessageDialogStyle.None, MessageDialogCommonSymbol.BusyAnimation, 
                caption, message, null)
            {
                ShowDelayMs = showDelayMs
            };
            ShowDialog(dialog, priority, behavior);

            // Same chain as above, except the action receives the dialog so it can update it while
            // running.
            if (finishedAction != null)
                Task.Factory.StartNew(() => asyncAction(dialog)).ContinueWith(t => finishedAction())
                    .ContinueWith(t => CloseDialog(dialog));
            else
                Task.Factory.StartNew(() => asyncAction(dialog)).ContinueWith(t => CloseDialog(dialog));
        }

        public void ShowBusyDialog(string caption, string message, Func<bool> cancellableAsyncAction, Action cancelAction,
            Action finishedAction = null, Action cancelledAction = null, 
            int showDelayMs = 500, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            // The Cancel button only calls cancelAction; the work itself reports through its bool
            // result whether it finished or was cancelled.
            var dialog = new MessageDialogViewModel(MessageDialogStyle.None, MessageDialogCommonSymbol.BusyAnimation,
                caption, message, null,
                new MessageDialogButtonViewModel(StringExtensions.Localize("Cancel"), cancelAction, false, true, true))
            {
                ShowDelayMs = showDelayMs
            };
            ShowDialog(dialog, priority, behavior);
            // true runs finishedAction, false runs cancelledAction. If the work throws, reading
            // t.Result throws inside the first continuation so neither callback runs, but the
            // second continuation still closes the dialog.
            Task.Factory.StartNew(cancellableAsyncAction)
                .ContinueWith(t => { if (t.Result) finishedAction?.Invoke(); else cancelledAction?.Invoke(); })
                .ContinueWith(t => CloseDialog(dialog));
        }

        public void ShowProgressDialog(string caption, string message, Action<ProgressDialogViewModel> asyncAction, 
            Action finishedAction = null, int showDelayMs = 500, params MessageDialogButtonViewModel[] buttons)
        {
            // Progress dialog with no symbol, shown with default priority and behavior;
            // asyncAction gets the dialog to report progress.
            var dialog = new ProgressDialogViewModel(null, caption, message, buttons){ShowDelayMs = showDelayMs};
            ShowDialog(dialog);

            if (finishedAction != null)
                Task.Factory.StartNew(() => asyncAction(dialog)).ContinueWith(t => finishedAction())
                    .ContinueWith(t => CloseDialog(dialog));
            else
                Task.Factory.StartNew(() => asyncAction(dialog)).ContinueWith(t => CloseDialog(dialog));
        }

        /// <summary>
        /// Same flow as the previous overload but with explicit priority and behavior and no
        /// optional parameters.
        /// </summary>
        public void ShowProgressDialog(string caption, string message, Action<ProgressDialogViewModel> asyncAction, 
            Action finishedAction, int showDelayMs, DialogPriority priority, DialogBehavior behavior, 
            params MessageDialogButtonViewModel[] buttons)
        {
            var dialog = new ProgressDialogViewModel(null, caption, message, buttons){ShowDelayMs = showDelayMs};
            ShowDialog(dialog, priority, behavior);

            if (finishedAction != null)
                Task.Factory.StartNew(() => asyncAction(dialog)).ContinueWith(t => finishedAction())
                    .ContinueWith(t => CloseDialog(dialog));
            else
                Task.Factory.StartNew(() => asyncAction(dialog)).ContinueWith(t => CloseDialog(dialog));
        }
        #endregion
        
        #region File dialogs

        public void ShowOpenFileDialog(string title, string filter, Action<string> okAction,
            Action cancelAction = null, string initialDirectory = null, string initialFile = null)
        {
            // Title and filter are localized only when encoded as localizable text. initialFile is
            // preselected only if it exists; File.Exists returns false for null.
            var dlg = new OpenFileDialog
            {
                Title = title.IsEncodedLocalizableText() ? title.Localize() : title,
                Filter = filter.IsEncodedLocalizableText() ? filter.Localize() : filter,
                InitialDirectory = initialDirectory ?? string.Empty,
                FileName = File.Exists(initialFile) ? initialFile : null
            };

            // ShowDialog returns bool? and blocks until closed; only true with a non-empty name
            // counts as OK, anything else calls cancelAction.
            if (dlg.ShowDialog(UseAppWindowAsParent ? Application.Current.MainWindow : null) == true &&
                !string.IsNullOrEmpty(dlg.FileName))
                okAction(dlg.FileName);
            else
                cancelAction?.Invoke();
        }

        public void ShowOpenMultiFileDialog(string title, string filter, Action<string[]> okAction,
            Action cancelAction = null, string initialDirectory = null)
        {
            var dlg = new OpenFileDialog
            {
                Title = title.IsEncodedLocalizableText() ? title.Localize() : title,
                Filter = filter.IsEncodedLocalizableText() ? filter.Localize() : filter,
                InitialDirectory = initialDirectory ?? string.Empty,
                Multiselect = true
            };

            // With Multiselect, success is judged by the first selected name, while okAction gets
            // the whole array.
            if (dlg.ShowDialog(UseAppWindowAsParent ? Application.Current.MainWindow : null) == true &&
                !string.IsNullOrEmpty(dlg.FileNames.FirstOrDefault()))
                okAction(dlg.FileNames);
            else
                cancelAction?.Invoke();
        }

        public void ShowFolderBrowserDialog(string title, Action<string> okAction,
            Action cancelAction = null, string selectedPath = null)
        {
            // The WinForms folder dialog takes an IWin32Window owner rather than a WPF Window.
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = title.IsEncodedLocalizableText() ? title.Localize() : title,
                SelectedPath = selectedPath
            };
            System.Windows.Forms.IWin32Window owner = null;
            if (UseAppWindowAsParent)
            {
                var mainWindow = Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    // The main window's HWND is wrapped in a NativeWindow so WinForms can use the
                    // WPF window as owner; without a main window the dialog has no owner.
                    var nativeWindow = new System.Windows.Forms.NativeWindow();
                    nativeWindow.AssignHandle(new WindowInteropHelper(mainWindow).Handle);
                    owner = nativeWindow;
                }
            }
            var result = dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK;
            
            // Read back after closing; on OK this is the chosen folder.
            selectedPath = dlg.SelectedPath;

            if (result && !string.IsNullOrEmpty(selectedPath))
                okAction(selectedPath);
            else
                cancelAction?.Invoke();
        }
        
        public void ShowSaveFileDialog(string title, string filter, string fileName, Action<string> okAction,
            Action cancelAction = null)
        {
            // Example: fileName C:\data\report.csv gives FileName report.csv and DefaultExt .csv.
            // Path.GetFileName(null) returns null, hence the empty-string fallback.
            var dlg = new SaveFileDialog()
            {
                Title = title.IsEncodedLocalizableText() ? title.Localize() : title,
                Filter = filter.IsEncodedLocalizableText() ? filter.Localize() : filter,
                FileName = Path.GetFileName(fileName) ?? string.Empty,
                DefaultExt = Path.GetExtension(fileName) ?? string.Empty
            };
            // Only a fileName with a directory part sets InitialDirectory; for report.csv
            // GetDirectoryName yields an empty string and the dialog keeps its own default.
            var initDir = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(initDir))
                dlg.InitialDirectory = initDir;

            if (dlg.ShowDialog(UseAppWindowAsParent ? Application.Current.MainWindow : null) == true &&
                !string.IsNullOrEmpty(dlg.FileName))
            {
                okAction(dlg.FileName);
            }
            else
                cancelAction?.Invoke();
        }
        
        #endregion

        #region Dialogs management

        public void CloseDialog(MessageDialogViewModel dialog)
        {
            lock (_dialogsLock)
            {
                // A null dialog triggers DialogCloser.Execute synchronously on the application
                // dispatcher; the lookup below then searches for an entry with a null view model.
                if (dialog == null)
                    Application.Current.Dispatcher?.Invoke(DialogCloser.Execute);

                // Closing a dialog that is not queued, because it was already closed or never
                // shown, returns without change or notification.
                var info = _dialogs.FirstOrDefault(x => x.ViewModel == dialog);
                if (info == null)
                    return;
                
                var prevDialog = ActiveDialog;
                _dialogs.Remove(info);
                var currentDialog = ActiveDialog;
                
                // Removing a dialog that was not displayed leaves ActiveDialog unchanged, so no
                // Host change and no notification.
                if (currentDialog == prevDialog)
                    return;

                // The next dialog in order becomes displayed and is given this host.
                if (currentDialog != null)
                    currentDialog.Host = this;
            }

            OnPropertyChanged(nameof(ActiveDialog));
        }
        
        public void ShowDefaultErrorDialog(LazyLocalizationString actionName, Exception error)
        {
            // Caption and message are built from localization keys with the action name; the
            // message also carries the exception's localizable message, and the dialog has a
            // single OK button.
            ShowDialog(MessageDialogStyle.Error, 
                new LocalizableText("DefaultErrorDialog_Caption {0:ActionName}", actionName.LocalizedValue).Localize(),
                (string)new LocalizableText("DefaultErrorDialog_Message {0:ActionName}{1:Error}", actionName.LocalizedValue,
                    error.GetLocalizableMessage()),
                new MessageDialogButtonViewModel(StringExtensions.Localize("OK"), true, true));
        }

        #endregion
    }
}
