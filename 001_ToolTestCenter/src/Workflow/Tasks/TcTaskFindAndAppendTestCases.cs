/*
 * Finds the test case names for a material number and test block in the test spec, then adds them
 * as tasks to the workflow controller. Initialize must run first: it stores the controller,
 * material number, block and an optional progress callback, and it clears the previous names.
 * ExecuteOperations runs the search and then the append, calling the callback with false before
 * each step and true after it. Each failure is logged and rethrown as a TcTaskOperationException
 * with an error number for its step.
 */
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.CheckList;
using Tool.TestCenter.Core.MaterialNumber;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("FindAndAppendTestCases")]
    public class TcTaskFindAndAppendTestCases : TcTaskDataProviderSupport
    {
        private Action<TcTaskCurrentAction, bool> _currentAction;
        private MaterialNumberModel _materialNumber;
        private string _testBlock;
        private TestCenterWorkflowControllerBase _workflowController;


        public TcTaskFindAndAppendTestCases() { TestCaseNames = new(); }
        public List<string> TestCaseNames { get; private set; }


        public void Initialize(
            TestCenterWorkflowControllerBase workflowController,
            MaterialNumberModel materialNumber,
            string testBlock,
            Action<TcTaskCurrentAction, bool> currentAction)
        {
            _workflowController = workflowController;
            _materialNumber = materialNumber;
            _testBlock = testBlock;
            _currentAction = currentAction;
            // Drops names left from an earlier run before the new search assigns its own list.
            TestCaseNames.Clear();
        }


        public override TcTaskResult ExecuteOperations()
        {
            _currentAction?.Invoke(TcTaskCurrentAction.FindTestCasesInTestSpec, false);
            FindTestCases();
            _currentAction?.Invoke(TcTaskCurrentAction.FindTestCasesInTestSpec, true);

            _currentAction?.Invoke(TcTaskCurrentAction.AppendTestCases, false);
            AppendTestCases();
            _currentAction?.Invoke(TcTaskCurrentAction.AppendTestCases, true);

            return TcTaskResult.Continue;
        }

        private void FindTestCases()
        {
            try
            {
                var provider = TestCenterTestManager.Instance.GetTestSpecDataProvider();
                // The missing-number exception is thrown inside the try, so the catch below
                // replaces it with the FindTestCasesInTestSpecFailed error.
                if (_materialNumber == null)
                {
                    throw new TcTaskOperationException(TcTaskErrorNumber.MaterialNumberNotSet, GetLocalizableErrorMsg(TcTaskErrorNumber.MaterialNumberNotSet));
                }

                // The lookup uses the Excel form of the SPC number, and the returned list replaces
                // the one created in the constructor.
                TestCaseNames = provider.GetTestCaseNamesBySpcMaterialNumber(_materialNumber.GetSpcNumberExcel(), _testBlock);
            }
            catch (Exception ex)
            {
                LogError(ex);
                throw new TcTaskOperationException(TcTaskErrorNumber.FindTestCasesInTestSpecFailed, GetLocalizableErrorMsg(TcTaskErrorNumber.FindTestCasesInTestSpecFailed));
            }
        }

        private void AppendTestCases()
        {
            try
            {
                _workflowController.AddTasksByName(TestCaseNames, true);
            }
            catch (Exception ex)
            {
                LogError(ex);
                throw new TcTaskOperationException(TcTaskErrorNumber.AppendTestCasesFailed, GetLocalizableErrorMsg(TcTaskErrorNumber.AppendTestCasesFailed));
            }
        }


        /// <summary>
        /// Creates the quality data store for the given database identifiers through the
        /// controller. A CheckListException keeps its own message, and any other failure gets the
        /// localized CreateProtocolInitialFailed text.
        /// </summary>
        public bool CreateProtocolInitial(List<string> dataBaseIdentifiers, bool save = false)
        {
            try
            {
                return _workflowController.CreateQualityDataStore(dataBaseIdentifiers, null, save);
            }
            catch (CheckListException ex)
            {
                LogError(ex);
                throw new TcTaskOperationException(TcTaskErrorNumber.CreateProtocolInitialFailed, ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                throw new TcTaskOperationException(TcTaskErrorNumber.CreateProtocolInitialFailed, GetLocalizableErrorMsg(TcTaskErrorNumber.CreateProtocolInitialFailed));
            }
        }
    }
}
