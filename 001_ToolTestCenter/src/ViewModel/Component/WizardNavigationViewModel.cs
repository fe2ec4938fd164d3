/*
 * Builds the wizard's navigation buttons. Each Add...Button method creates a
 * GenericButtonViewModel with an icon, a RelayCommand around the given action, and visibility and
 * enabled callbacks. It also gets a localized tooltip and a fixed OrderById. AddButton then
 * updates the button and appends it to Buttons in call order. UpdateButtons updates all buttons
 * again later.
 */
namespace Tool.TestCenter.ViewModel.Component
{
    using CALREFEN.Babel;
    using CALREFEN.UI.Base;
    using CALREFEN.UI.WPF.Resources.Icons;
    using System;
    using System.Collections.ObjectModel;
    using Tool.TestCenter.ViewModel.Generic;

    public class WizardNavigationViewModel : ViewModelBase
    {
        /// <summary>
        /// Created eagerly and replaced only through the private setter, so AddButton can append
        /// without a null check.
        /// </summary>
        private ObservableCollection<GenericButtonViewModel> _buttons = new ObservableCollection<GenericButtonViewModel>();

        public ObservableCollection<GenericButtonViewModel> Buttons
        {
            get { return _buttons; }
            private set
            {
                if (_buttons == value)
                {
                    return;
                }

                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        /// <summary>
        /// Lets callers add a button they configured themselves; it still goes through AddButton
        /// and is updated before being added.
        /// </summary>
        public void AddCustomButton(GenericButtonViewModel btn)
        {
            AddButton(btn);
        }

        public void AddForwardNavigationButton(Action navigationCommand, Func<bool> isVisibleFunc, Func<bool> isEnabledFunc)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            newBtn.Icon = KnownGlyphIcon.OutlineArrowRight;
            newBtn.Command = new RelayCommand(navigationCommand);
            newBtn.IsVisibleFunc = isVisibleFunc;
            newBtn.IsEnabledFunc = isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipNext"));
            // OrderById rises with each kind: forward 10, back 20, repeat 30, reset 40, new device
            // 50, summary 60, cancel 100. Buttons itself stays in insertion order and is not
            // sorted by this value here.
            newBtn.OrderById = 10;

            this.AddButton(newBtn);
        }

        public void AddBackwardNavigationButton(Action onNextPage, Func<bool> isVisibleFunc, Func<bool> isEnabledFunc)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            newBtn.Icon = KnownGlyphIcon.OutlineArrowLeft;
            newBtn.Command = new RelayCommand(onNextPage);
            newBtn.IsVisibleFunc = isVisibleFunc;
            newBtn.IsEnabledFunc = isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipBack"));
            newBtn.OrderById = 20;
            this.AddButton(newBtn);
        }

        /// <summary>
        /// Unlike forward and back, the visibility and enabled callbacks default to null here, and
        /// they are stored as given.
        /// </summary>
        public void AddRepeatNavigationButton(Action onRepeat, Func<bool> isVisibleFunc = null, Func<bool> isEnabledFunc = null)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            newBtn.Icon = KnownGlyphIcon.Reload;
            newBtn.Command = new RelayCommand(onRepeat);
            newBtn.IsVisibleFunc = isVisibleFunc;
            newBtn.IsEnabledFunc = isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipRepeat"));
            newBtn.OrderById = 30;
            this.AddButton(newBtn);
        }

        public void AddResetNavigationButton(Action onStartOver, Func<bool> isVisibleFunc, Func<bool> isEnabledFunc)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            // The reset and new-device buttons share the Reply icon and differ only by tooltip,
            // command and order value.
            newBtn.Icon = KnownGlyphIcon.Reply; 
            newBtn.Command = new RelayCommand(onStartOver);
            newBtn.IsVisibleFunc= isVisibleFunc;
            newBtn.IsEnabledFunc= isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipReset"));
            newBtn.OrderById = 40;
            this.AddButton(newBtn);
        }

        public void AddOnNewDeviceNavigationButton(Action onNewDevice, Func<bool> isVisibleFunc, Func<bool> isEnabledFunc)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            newBtn.Icon = KnownGlyphIcon.Reply;
            newBtn.Command = new RelayCommand(onNewDevice);
            newBtn.IsVisibleFunc = isVisibleFunc;
            newBtn.IsEnabledFunc = isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipNewDevice"));
            newBtn.OrderById = 50;
            this.AddButton(newBtn);
        }

        public void AddOnRequestSummaryPageNavigationButton(Action onRequestSummary, Func<bool> isVisibleFunc, Func<bool> isEnabledFunc)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            newBtn.Icon = KnownGlyphIcon.BulletedList;
            newBtn.Command = new RelayCommand(onRequestSummary);
            newBtn.IsVisibleFunc = isVisibleFunc;
            newBtn.IsEnabledFunc = isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("WizardNavigationViewModel_TooltipSummaryPage"));
            newBtn.OrderById = 60;
            this.AddButton(newBtn);
        }

        public void AddCancelNavigationButton(Action navigationCommand, Func<bool> isVisibleFunc = null, Func<bool> isEnabledFunc = null)
        {
            GenericButtonViewModel newBtn = new GenericButtonViewModel();

            // Cancel uses the BulletedList icon like the summary button, a tooltip key from the
            // generic user-message view, and 100, the highest order value here.
            newBtn.Icon = KnownGlyphIcon.BulletedList;
            newBtn.Command = new RelayCommand(navigationCommand);
            newBtn.IsVisibleFunc = isVisibleFunc;
            newBtn.IsEnabledFunc = isEnabledFunc;
            newBtn.Tooltip = new LazyLocalizationString(new LocalizableText("GenericView_UserMessageViewModel_Button_Cancel"));
            newBtn.OrderById = 100;
            this.AddButton(newBtn);
        }

        private void AddButton(GenericButtonViewModel btn)
        {
            // UpdateButton runs before Add, so the button's state is set before it appears in the
            // collection.
            btn.UpdateButton();
            Buttons.Add(btn);
        }

        /// <summary>
        /// Re-runs UpdateButton on each button in insertion order. Nothing in this class calls it
        /// after a button is added, so callers must call it when the state behind the callbacks
        /// changes.
        /// </summary>
        public void UpdateButtons()
        {
            foreach (var btn in Buttons)
            {
                btn.UpdateButton();
            }
        }
    }
}
