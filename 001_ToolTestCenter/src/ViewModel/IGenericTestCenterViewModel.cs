/*
 * Lets a generic view model swap its content and replace its wizard navigation or error message.
 * isError defaults to false, so a replaced message counts as non-error unless stated.
 */
using CALREFEN.Babel;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;

namespace Tool.TestCenter.ViewModel
{
    public interface IGenericTestCenterViewModel
    {
        IGenericContent Content { get; set; }
        void OverrideWizardNavigation(WizardNavigationViewModel wizardNavigation);
        void OverrideErrorMessage(LazyLocalizationString errorMessage, bool isError = false);
    }
}
