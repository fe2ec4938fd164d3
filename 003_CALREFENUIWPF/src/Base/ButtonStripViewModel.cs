/*
 * Exposes a replaceable collection of button view models. Assigning the same reference is ignored,
 * and only swapping in a different collection raises a Buttons change notification.
 */
using JetBrains.Annotations;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base
{
    public class ButtonStripViewModel : ViewModelBase
    {
        private UIObservableCollection<ButtonViewModel> _buttons;
        public UIObservableCollection<ButtonViewModel> Buttons
        {
            get { return _buttons; }
            [UsedImplicitly]
            set
            {
                if (value == _buttons)
                    return;

                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }
    }
}
