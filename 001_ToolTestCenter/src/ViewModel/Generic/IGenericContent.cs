/*
 * Content for a generic view exposes its wizard navigation view model.
 */
using Tool.TestCenter.ViewModel.Component;

namespace Tool.TestCenter.ViewModel.Generic
{
    public interface IGenericContent
    {
        WizardNavigationViewModel WizardNavigation { get; }
    }
}
