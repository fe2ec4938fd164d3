/*
 * Central view model holding the shared child view models for navigation, error display, info
 * field, progress bar, test progress and frame. Other view models reach these children through it.
 * WizardNavigationVM, ErrorDisplayVM and IsDeveloperMode notify only on a real change, and
 * IsDeveloperMode also raises IsDeveloperModeEvent with the new value.
 */
namespace Tool.TestCenter.ViewModel.Component
{
    using CALREFEN.UI.Base;
    using CALREFEN.UI.WPF.Base;
    using System;
    using Tool.TestCenter.Workflow.Navigation;

    public class TestCenterCentralViewModel : ViewModelBase
    {
        private WizardNavigationViewModel _wizardNavigationVM = new WizardNavigationViewModel();
        private IErrorDisplay _errorDisplayVM;
        private bool _isDeveloperMode;
        public event EventHandler<bool> IsDeveloperModeEvent;

        public WizardNavigationViewModel WizardNavigationVM
        {
            get { return _wizardNavigationVM; }
            set
            {
                if (value == _wizardNavigationVM)
                {
                    return;
                }

                _wizardNavigationVM = value;
                OnPropertyChanged(nameof(WizardNavigationVM));
            }
        }

        public IErrorDisplay ErrorDisplayVM
        {
            get { return _errorDisplayVM; }
            set
            {
                if (value == _errorDisplayVM)
                {
                    return;
                }

                _errorDisplayVM = value;
                OnPropertyChanged(nameof(ErrorDisplayVM));
            }
        }

        /// <summary>
        /// These get-only children are created with this object and never replaced, so references
        /// and bindings to them stay valid.
        /// </summary>
        public InfoFieldViewModel InfoFieldVM { get; } = new InfoFieldViewModel();

        public ProgressBarViewModel ProgressBarVM { get; } = new ProgressBarViewModel();

        public TestProgressViewModel TestProgressVM { get; } = new TestProgressViewModel();

        public FrameViewModel Frame { get; } = new FrameViewModel();
        public IWizardNavigation WizardNavigation { get; set; }

        public bool IsDeveloperMode
        {
            get
            {
                return _isDeveloperMode;
            }
            set
            {
                if (value == _isDeveloperMode)
                {
                    return;
                }

                _isDeveloperMode = value;
                OnPropertyChanged(nameof(IsDeveloperMode));
                // Subscribers receive the new value as the event argument, after PropertyChanged
                // has fired.
                IsDeveloperModeEvent?.Invoke(this, value);
            }
        }
    }
}
