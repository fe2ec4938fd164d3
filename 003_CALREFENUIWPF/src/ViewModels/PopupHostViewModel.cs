/*
 * Tracks the one popup currently shown and forgets it as soon as that popup reports itself hidden.
 * Show opens the popup through ThreadingOperations.ExecuteOrInvokeInAppThread and records it only
 * if it ends up visible.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels
{
    public class PopupHostViewModel : ViewModelBase
    {
        private PopupViewModelBase _currentPopup;

        public PopupViewModelBase CurrentPopup
        {
            get
            {
                return _currentPopup;
            }
            set
            {
                if (value == _currentPopup)
                {
                    return;
                }

                // The old popup is unsubscribed before it is replaced, so a later hide of that
                // popup cannot clear the new one.
                if (_currentPopup != null)
                {
                    _currentPopup.IsVisibleChanged -= OnCurrentPopupIsVisibleChanged;
                }

                _currentPopup = value;
                OnPropertyChanged(nameof(CurrentPopup));

                if (_currentPopup != null)
                {
                    _currentPopup.IsVisibleChanged += OnCurrentPopupIsVisibleChanged;
                }
            }
        }

        private void OnCurrentPopupIsVisibleChanged(object sender, EventArgs e)
        {
            if (!CurrentPopup.IsVisible)
            {
                CurrentPopup = null;
            }
        }

        public void Show(PopupViewModelBase popup, object parameter = null)
        {
            ThreadingOperations.ExecuteOrInvokeInAppThread(() =>
            {
                // Open toggles, so showing an already visible popup closes it and leaves it
                // unrecorded.
                popup.Open(parameter);
                if (popup.IsVisible)
                {
                    CurrentPopup = popup;
                }
            });
        }
    }
}
