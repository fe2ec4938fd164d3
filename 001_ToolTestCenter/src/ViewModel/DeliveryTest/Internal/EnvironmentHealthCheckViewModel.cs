/*
 * Drives the environment health-check step, starting evaluation of its task when the page is
 * activated. On failure or apply, it copies the detected test-spec version into the workflow's
 * collected version data and rebuilds the displayed test case list from the task's results. A
 * failure also shows a general health-check error, while apply moves on to the next page. Reset
 * and repeat refresh the appSettings section, so its values are read from the configuration file
 * again on next access.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using System.Windows;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.TestCaseList;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.DeliveryTest.Internal
{
    [TaskName("EnvironmentHealthCheckCases")]
    public class EnvironmentHealthCheckViewModel : ContentViewModelBase
    {
        public EnvironmentHealthCheckViewModel() : base()
        { }

        protected override void InitializeNavigationViewModel()
        {
            AddRepeatNavigationButton();
        }

        /// <summary>
        /// Hides the base GetTask with a typed cast, which returns null when the task is not a
        /// TcTaskEnvironmentHealthCheck.
        /// </summary>
        public new TcTaskEnvironmentHealthCheck GetTask()
        {
            return base.GetTask() as TcTaskEnvironmentHealthCheck;
        }

        private void UpdateView()
        {
            GetWorkflowController().CollectedVersionInfos.DetectedTestSpecVersion = GetTask().DetectedTestSpecVerion;
            RefreshTestCaseList(GetTask().TestCaseResultCollection);
        }

        protected override void OnFailed()
        {
            UpdateView();
            AssignErrorMessage(new LazyLocalizationString(new LocalizableText("ErrorHealthCheck_General")), true);
            base.OnFailed();
        }

        protected override void OnApply()
        {
            UpdateView();
            OnNextPage();
        }

        public override void OnActivate()
        {
            StartTCTaskEvaluation();
        }

        /// <summary>
        /// Replaces the whole list view model and raises PropertyChanged by hand, since the
        /// auto-property below does not notify.
        /// </summary>
        private void RefreshTestCaseList(TestCaseCollection tcMTestCaseCollectioModel)
        {
            EnvironmentCheckTestCaseList = new TestCaseListViewModel(this, tcMTestCaseCollectioModel);
            OnPropertyChanged("EnvironmentCheckTestCaseList");
        }

        /// <summary>
        /// Reset shows an empty test case list instead of the last results.
        /// </summary>
        protected override void OnResetData()
        {
            RefreshTestCaseList(new TestCaseCollection());
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }

        protected override void OnRepeat()
        {
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
            base.OnRepeat();
        }

        public TestCaseListViewModel EnvironmentCheckTestCaseList { get; set; }
    }
}
