using System;
using System.Windows;
using CALREFEN.UI.Base;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CALREFEN.UI.WPF.Controls;

namespace CALREFEN.UI.WPF.ViewModels
{
    /// <summary>
    /// ViewModel for a popup that is accessed from a button that opens it.
    /// This popup automatically closes when the user clicks outside it (anywhere on the screen) or when it was opened by clicking the button.
    /// </summary>
    public abstract class PopupViewModelBase : ViewModelBase
    {
        private bool _isAutoCloseEnabled = true;
        private bool _isEnabled = true;
        private bool _isVisible;
        private bool _okCancelled;
        private bool _cancelCancelled;

        /// <summary>
        /// Shared by every popup: at most one is marked visible, and the window class handlers act
        /// on it.
        /// </summary>
        private static PopupViewModelBase _visiblePopup;
        private static bool _attachedHandler;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));

                // OnShow and OnHide run before any other popup is hidden and before
                // IsVisibleChanged fires.
                if (value)
                {
                    OnShow();
                }
                else
                {
                    OnHide();
                }

                // Hides the popup visible before this one; when hiding this popup itself, the
                // recursive call finds the value already false and returns.
                if (_visiblePopup != null)
                {
                    _visiblePopup.IsVisible = false;
                }

                // Class handlers apply to every Window for the life of the process, so they are
                // registered once, on the first visibility change; the true argument makes them
                // run for already handled events too.
                if (!_attachedHandler)
                {
                    EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(WindowPreviewMouseDown), true);
                    EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(WindowPreviewKeyDown), true);
                    _attachedHandler = true;
                }

                // Set after the older popup is hidden; that popup's own setter clears this field
                // on the way, so it is assigned again here.
                _visiblePopup = _isVisible ? this : null;
                InvokeIsVisibleChanged();
            }
        }
        
        protected virtual void OnHide()
        {}

        protected virtual void OnShow()
        {}

        public event EventHandler IsVisibleChanged;
        private void InvokeIsVisibleChanged()
        {
            IsVisibleChanged?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Indicates whether a pop-up is closed after clicking outside it or after clicking its button. If it is false, the user can only close the pop-up by clicking the
        /// Cancel button (unsupported) or by executing its CancelCommand.
        /// </summary>
        public bool IsAutoCloseEnabled
        {
            get
            {
                return _isAutoCloseEnabled;
            }
            set
            {
                if (value == _isAutoCloseEnabled)
                {
                    return;
                }

                _isAutoCloseEnabled = value;
                OnPropertyChanged(nameof(IsAutoCloseEnabled));
            }
        }

        public bool AutoCloseOnAnyKey { get; set; }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                if (!_isEnabled && IsVisible)
                {
                    Close();
                }

                // Refreshes OpenCommand so its CanExecute reflects the new IsEnabled.
                UpdateCommands(OpenCommand);
            }
        }

        public event EventHandler OpenEvent;

        private void InvokeOpenEvent()
        {
            OpenEvent?.Invoke(this, null);
        }

        public event EventHandler OkEvent;
        private void InvokeOkEvent()
        {
            OkEvent?.Invoke(this, null);
        }
        
        public event EventHandler CancelEvent;
        private void InvokeCancelEvent()
        {
            CancelEvent?.Invoke(this, null);
        }

        public ICommand OpenCommand { get; }

        /// <summary>
        /// Toggles the IsVisible property and invokes the Open event
        /// </summary>
        public void Open(object parameter)
        {
            // Open toggles: a visible popup goes through Close, which raises the Cancel path.
            if (IsVisible)
            {
                Close();
            }
            else
            {
                if (!OnOpen())
                {
                    return;
                }

                // OpenEvent fires before the popup becomes visible, so handlers can prepare
                // content first.
                InvokeOpenEvent();
                IsVisible = true;
            }
        }

        /// <summary>
        /// <para>Called when the <see cref="OpenCommand"/> is executed.</para>
        /// <para>Should return false when it could not be opened (e.g. it was canceled by the implementing ViewModel).</para>
        /// </summary>
        /// <returns>false if the opening should be aborted (e.g. by the implementing ViewModel), otherwise true</returns>
        protected virtual bool OnOpen()
        {
            return true;
        }

        protected virtual bool OpenCanExecute(object parameter)
        {
            return IsEnabled;
        }

        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// When the Ok button is pressed then IsVisible becomes false and then Ok event is raised.
        /// </summary>
        private void Ok(object parameter)
        {
            // Hidden before OnOk runs, so an override can call CancelOk to keep the popup visible
            // and suppress OkEvent.
            IsVisible = false;
            OnOk();
            if (!_okCancelled)
            {
                InvokeOkEvent();
            }
            // Reset after each use so one CancelOk only affects the current OK.
            _okCancelled = false;
        }

        protected virtual void OnOk()
        {}

        protected virtual bool OkCanExecute(object parameter)
        {
            return true;
        }

        protected void CancelOk()
        {
            _okCancelled = true;
            IsVisible = true;
        }

        public ICommand CancelCommand { get; private set; }
        
        /// <summary>
        /// When the Cancel button is pressed then IsVisible becomes false and then Cancel event is raised.
        /// </summary>
        private void Cancel(object parameter)
        {
            // Same order as Ok: an override calling CancelCancel keeps the popup open and
            // suppresses CancelEvent.
            IsVisible = false;
            OnCancel();
            if (!_cancelCancelled)
            {
                InvokeCancelEvent();
            }
            _cancelCancelled = false;
        }
        
        protected virtual void OnCancel()
        {}

        protected void CancelCancel()
        {
            _cancelCancelled = true;
            IsVisible = true;
        }

        /// <summary>
        /// Closing always raises the cancel path; CancelCancel here would show the popup again, yet
        /// the last line hides it anyway.
        /// </summary>
        protected virtual void Close()
        {
            IsVisible = false;
            OnCancel();
            InvokeCancelEvent();
            IsVisible = false;
        }

        protected PopupViewModelBase()
        {
            OpenCommand = new RelayCommand(Open, OpenCanExecute);
            OkCommand = new RelayCommand(Ok, OkCanExecute);
            CancelCommand = new RelayCommand(Cancel);
        }

        private static DependencyObject GetParent(DependencyObject cur)
        {
            // Visual parent first, then logical parent, so the walk can leave a popup's visual
            // tree; helper exceptions end the walk.
            try
            {
                return VisualTreeHelper.GetParent(cur) ?? LogicalTreeHelper.GetParent(cur);
            }
            catch
            {
                return null;
            }
        }

        private static void WindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing to do unless a popup is visible and allows auto close.
            if (_visiblePopup is not {IsAutoCloseEnabled: true})
            {
                return;
            }

            var keep = false;
            // Walks up from the clicked element; the popup stays open if the click is inside
            // popup-related content, an element bound to the popup, or its opening button.
            for (var cur = e.OriginalSource as DependencyObject; cur != null; cur = GetParent(cur))
            {
                if (PopupControl.GetIsPopupRelated(cur))
                {
                    keep = true;
                    break;
                }

                if (cur is FrameworkElement fe)
                {
                    if (fe.DataContext == _visiblePopup)
                    {
                        keep = true;
                        break;
                    }

                    // The opening button is kept so its own command toggles the popup, rather than
                    // this handler closing it and the command reopening it.
                    if (fe is Button button && button.Command == _visiblePopup.OpenCommand)
                    {
                        keep = true;
                        break;
                    }
                }
            }

            if (!keep)
            {
                _visiblePopup.Close();
            }
        }

        private static void WindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key closes the visible popup only when AutoCloseOnAnyKey is set, and
            // IsAutoCloseEnabled is not checked here.
            if (_visiblePopup?.AutoCloseOnAnyKey ?? false)
            {
                _visiblePopup.Close();
            }
        }
    }
}
