/*
 * Models one message dialog shown through a MessageDialogHostViewModel, with style, symbol,
 * localized caption and message, optional content and buttons that point back at the dialog.
 * ShowAsync hands the dialog to the host and then returns the task from WaitForCloseAsync. Once
 * CompletionSource receives a result, the continuation clears the source and calls Close. Close
 * asks the host to close the dialog and drops the Host reference, and the result then reaches the
 * awaiting caller.
 */
using System.Threading.Tasks;
using CALREFEN.Common.UI;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class MessageDialogViewModel : ViewModelBase
    {
        private MessageDialogHostViewModel _host;
        private MessageDialogStyle _style;
        private object _symbol;
        private LazyLocalizationString _caption;
        private LazyLocalizationString _message;
        private ViewModelBase _content;
        private bool _isMoveable;
        private ViewModelBase[] _highlightedContextPath;

        //This is what the consumer code is waiting for. We return TaskCompletionSource's Task as soon as this Dialog is opened 
        //then when the code calls MessageDialogButtonViewModel.Close() Task is finished with the button closing call as result.
        protected internal TaskCompletionSource<MessageDialogResult> CompletionSource;

        public MessageDialogHostViewModel Host
        {
            get
            {
                return _host;
            }
            set
            {
                if (value == _host)
                {
                    return;
                }

                // OnHostChanged runs before PropertyChanged, so a derived class can update its
                // state before bindings see the new host.
                _host = value;
                OnHostChanged();
                OnPropertyChanged(nameof(Host));
            }
        }

        protected virtual void OnHostChanged()
        { }

        public MessageDialogStyle Style
        {
            get
            {
                return _style;
            }
            set
            {
                if (value == _style)
                {
                    return;
                }
                _style = value;
                OnPropertyChanged(nameof(Style));
            }
        }

        public object Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                if (value == _symbol)
                {
                    return;
                }

                _symbol = value;
                OnPropertyChanged(nameof(Symbol));
            }
        }

        public LazyLocalizationString Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                if (value == _caption)
                {
                    return;
                }

                _caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        public LazyLocalizationString Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (value == _message)
                {
                    return;
                }

                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public ViewModelBase Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (value == _content)
                {
                    return;
                }

                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public bool IsMoveable
        {
            get
            {
                return _isMoveable;
            }
            set
            {
                if (value == _isMoveable)
                {
                    return;
                }

                _isMoveable = value;
                OnPropertyChanged(nameof(IsMoveable));
            }
        }

        public UIObservableCollection<MessageDialogButtonViewModel> Buttons { get; }

        public ViewModelBase[] HighlightedContextPath
        {
            get
            {
                return _highlightedContextPath;
            }
            set
            {
                if (value == _highlightedContextPath)
                {
                    return;
                }

                _highlightedContextPath = value;
                OnPropertyChanged(nameof(HighlightedContextPath));
            }
        }

        public int ShowDelayMs { get; set; }
        
        /// <summary>
        /// Host is read before it is cleared, so the host that showed the dialog is told to close
        /// it. Without a host, nothing happens, because assigning null to an already null Host
        /// returns early.
        /// </summary>
        public void Close()
        {
            Host?.CloseDialog(this);
            Host = null;
        }

        /// <summary>
        /// Buttons starts empty, and buttons added later do not get this dialog as their Dialog
        /// here.
        /// </summary>
        public MessageDialogViewModel()
        {
            Buttons = new UIObservableCollection<MessageDialogButtonViewModel>();
        }

        /// <summary>
        /// Each button's Dialog is set before the buttons enter the collection, and the plain
        /// caption and message strings are wrapped in new LazyLocalizationString objects.
        /// </summary>
        public MessageDialogViewModel(MessageDialogStyle style, object symbol, string caption, string message, ViewModelBase content,
            params MessageDialogButtonViewModel[] buttons)
        {
            Style = style;
            Symbol = symbol;
            Caption = new LazyLocalizationString(caption);
            Message = new LazyLocalizationString(message);
            Content = content;
            foreach (var button in buttons)
            {
                button.Dialog = this;
            }

            Buttons = new UIObservableCollection<MessageDialogButtonViewModel>(buttons);
        }

        /// <summary>
        /// The dialog reaches the host before the completion source is created. The returned task
        /// finishes only after a result arrives and Close has run.
        /// </summary>
        internal Task<MessageDialogResult> ShowAsync(MessageDialogHostViewModel host, DialogPriority priority = DialogPriority.Default, DialogBehavior behavior = DialogBehavior.Default)
        {
            host.ShowDialog(this, priority, behavior);
            return WaitForCloseAsync();
        }

        public Task<MessageDialogResult> WaitForCloseAsync()
        {
            // Each call replaces CompletionSource, so only the task from the latest call is tied
            // to the source that later gets a result.
            CompletionSource = new TaskCompletionSource<MessageDialogResult>();
            return CompletionSource.Task.ContinueWith(t =>
            {
                // t.Result rethrows if the source was faulted or canceled, and in that case the
                // clearing and Close below are skipped.
                var result = t.Result;
                CompletionSource = null;
                Close();
                return result;
            });
        }
    }
}
