/*
 * Requests wizard moves forward, back, restart or repeat, or a jump by id that returns bool.
 */
namespace Tool.TestCenter.Workflow.Navigation
{
    public interface IWizardNavigation
    {

        void RequestNextStep();
        void RequestPreviousStep();
        void RequestStartOver();
        void RequestRepeatStep();
        bool RequestStepById(string id);
    }
}
