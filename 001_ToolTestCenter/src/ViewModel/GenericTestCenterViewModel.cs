/*
 * Shows an IGenericContent in the inner window and defers work to its TcTaskRegistrar. Activation
 * relinks the registrar to this view model and starts task evaluation. Execution resets the cursor
 * before running the registrar's operations.
 */
using CALREFEN.Babel;
using System.Runtime.CompilerServices;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel
{
    [TaskName("GenericViewModel")]
    public class GenericTestCenterViewModel : ContentViewModelBase, IGenericTestCenterViewModel
    {
        private IGenericContent _content;

        public GenericTestCenterViewModel()
        {
        }

        /// <summary>
        /// The content for the left side (inner window).
        /// </summary>
        public IGenericContent Content
        {
            get => this._content;

            set
            {
                // Interface operands compare by reference, so only assigning a different instance
                // raises the change notification.
                if (_content == value)
                {
                    return;
                }

                this._content = value;
                OnPropertyChanged();
            }
        }

        protected override TcTaskResult ExecuteTask()
        {
            ResetCursor();
            return GetTask().ExecuteOperations();
        }

        public void OverrideWizardNavigation(WizardNavigationViewModel wizardNavigation)
        {
            SetWizardNavigation(wizardNavigation);
        }

        /// <summary>
        /// Passing null clears the error display instead of showing an empty message; isError is
        /// forwarded only when a message is given.
        /// </summary>
        public void OverrideErrorMessage(LazyLocalizationString errorMessage, bool isError = false)
        {
            if (errorMessage != null)
            {
                AssignErrorMessage(errorMessage, isError);
            }
            else
            {
                ResetErrorDisplay();
            }
        }

        protected override void OnResetData()
        {
        }

        protected override void OnFailed()
        {
        }

        public override void OnActivate()
        {
            GetTask().ResetUILinkExecutionControl(this);
            StartTCTaskEvaluation();
        }

        /// <summary>
        /// The as cast yields null when the bound task is not a TcTaskRegistrar, so ExecuteTask and
        /// OnActivate need that type.
        /// </summary>
        public new TcTaskRegistrar GetTask() => base.GetTask() as TcTaskRegistrar;
    }
}
