/*
 * A demonstration task that shows a status message and waits two seconds. It then asks the user
 * for an OK/NOK answer and stores that answer together with two fixed wave-trace numbers. Before
 * execution, TryGetProtocolInitialTestData builds a protocol record holding three results.
 * ExecuteOperations fills the nullable fields and then hands off to SaveResult, which calls
 * FillResults to copy each set field into the matching result by identifier and then saves the
 * quality data store. OnResetData clears the fields so that a reset run writes nothing stale, and
 * the step continues only when the record's status ends up Passed or Failed.
 */
using System;
using System.Threading;
using CALREFEN.Babel;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Generic;

namespace TestCenter.Workflow.Tasks
{
    [TaskName("Example")]
    internal class TcTaskExample : TcTaskRegistrar
    {
        #region Fields

        /// <summary>
        /// User's answer to the OK/NOK dialog; null until ExecuteOperations runs, and FillResults
        /// skips it while null.
        /// </summary>
        private bool? _resultExample;
        /// <summary>
        /// Value for the result with the "_WaveTraceCurrent" suffix; null means nothing is written
        /// to it.
        /// </summary>
        private double? _waveTraceCurrent;
        private double? _waveTraceOrig;
        private const string TestDescription = "Example task";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instances of the <see cref="TcTaskExample"/> class.
        /// </summary>
        public TcTaskExample()
        {
        }

        #endregion Constructors

        #region Methods
        public override TcTaskResult ExecuteOperations()
        {
            try
            {
                UILink.ShowStatusMessage("Execute example task".Localize());
                // Blocks the calling thread for two seconds after the status message is shown.
                Thread.Sleep(2000);

                ButtonResult buttonResult = UILink.ShowUserMessage("Message", "Info", UserMessageType.OkNok);
                // Any button other than ButtonOk, including a cancel or close, gives false, which
                // FillResults turns into "Failed".
                _resultExample = buttonResult == ButtonResult.ButtonOk;
                _waveTraceCurrent = 1234.56;
                _waveTraceOrig = 7.89;

                //Result
                UILink.ShowStatusMessage("");
                // The three fields must be set before this call, because FillResults reads them to
                // fill the record.
                return SaveResult();
            }
            catch (Exception ex)
            {
                // Fields set before the exception keep their values until OnResetData clears them.
                LogError(ex.Message, null);
                UILink.ShowUserMessage(ex.Message);
                return TcTaskResult.AbortAndSummaryPage;
            }
        }

        #region Reset Data

        /// <summary>
        /// Initialize the properties of testDataBase from a protocol check test block as a start prior to test execution.
        /// </summary>
        /// <param name="testBlock"></param>
        /// <returns></returns>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Parameters for the spec are set up first; the record built next takes its
            // identifiers from DatabaseIdentifier.
            InitializeParameters(testBlock.SpecName);
            return InitProtocolTestData(TestDescription);
        }
        public override void OnResetData()
        {
            // The base reset runs first, then the three fields return to null so FillResults
            // writes nothing for them.
            base.OnResetData();
            _resultExample = null;
            _waveTraceCurrent = null;
            _waveTraceOrig = null;
        }
        #endregion Reset Data

        /// <summary>
        /// Initalize Testdata
        /// </summary>
        /// <param name="key">key to be shown on GUI</param>
        /// <returns></returns>
        private ITestData InitProtocolTestData(string key)
        {
            // Top-level record; SaveResult later finds it in the store by this same
            // DatabaseIdentifier.
            TestData testDataBase = new TestData()
            {
                Name = key,
                Identifier = DatabaseIdentifier
            };

            // Range check with error bounds 1–10 and warning bounds 2–8; the 7.89 written later
            // lies inside both bands.
            DoubleTestResult testResult1 = new DoubleTestResult()
            {
                Identifier = DatabaseIdentifier + "_WaveTraceOrig",
                Name = "Original wave trace",
                ComparisonOperator = ComparisonOperator.InRange,
                DecimalPlaces = 3,
                Parameter = null,
                Value = null,
                Unit = "nm",
                NominalErrorMax = 10,
                NominalErrorMin = 1,
                NominalWarningMax = 8,
                NominalWarningMin = 2
            };
            // Each suffix added to DatabaseIdentifier here must match the one FillResults looks
            // up, or that value is silently not written.
            testDataBase.TestResultsList.Add(testResult1);

            StringTestResult testResult2 = new StringTestResult()
            {
                Identifier = DatabaseIdentifier + "_status",
                Name = "Example executed",
                Nominal = "OK",
                ComparisonOperator = ComparisonOperator.Equal
            };
            testDataBase.TestResultsList.Add(testResult2);

            // Passes on a value of at least 1234; the 1234.56 written later meets this and fits
            // the two decimal places.
            DoubleTestResult testResult3 = new DoubleTestResult()
            {
                Identifier = DatabaseIdentifier + "_WaveTraceCurrent",
                Name = "Current wave trace",
                ComparisonOperator = ComparisonOperator.GreaterOrEqual,
                DecimalPlaces = 2,
                Nominal = 1234,
                Parameter = null,
                Value = null,
                Unit = "nm"
            };
            testDataBase.TestResultsList.Add(testResult3);

            return testDataBase;
        }

        /// <summary>
        /// fill the results to the test data
        /// </summary>
        /// <param name="qds"></param>
        /// <param name="testData"></param>
        /// <returns></returns>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            if (_waveTraceOrig.HasValue)
            {
                // The lookup result is cast with "as", so a missing result or one of another type
                // gives null and is skipped.
                DoubleTestResult testResult1 = qds.GetTestResultByIdentifier(DatabaseIdentifier + "_WaveTraceOrig", testData) as DoubleTestResult;
                if (testResult1 != null)
                {
                    testResult1.Value = _waveTraceOrig;
                }
            }

            if (_resultExample.HasValue)
            {
                StringTestResult testResult2 = qds.GetTestResultByIdentifier(DatabaseIdentifier + "_status", testData) as StringTestResult;
                if (testResult2 != null)
                {
                    testResult2.Value = _resultExample.Value ? "OK" : "Failed";
                }
            }

            if (_waveTraceCurrent.HasValue)
            {
                DoubleTestResult testResult3 = qds.GetTestResultByIdentifier(DatabaseIdentifier + "_WaveTraceCurrent", testData) as DoubleTestResult;
                if (testResult3 != null)
                {
                    testResult3.Value = _waveTraceCurrent;
                }
            }

            // Both Passed and Failed count as a finished evaluation; any other status makes
            // SaveResult abort.
            TestStatus status = testData.Status;
            return status == TestStatus.Passed || status == TestStatus.Failed;
        }

        /// <summary>
        /// Save Result to testData
        /// </summary>
        /// <returns></returns>
        private TcTaskResult SaveResult()
        {
            TcQualityDataStore qds = TcQualityDataStore;
            // A missing store short-circuits the lookup to null, and either null leads to the
            // abort below.
            ITestData testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);

            if (qds != null && testData != null)
            {
                UILink.ShowStatusMessage("ActionSaving".Localize());

                bool succeeded = FillResults(qds, testData);
                // The results dialog is shown whether or not the evaluation succeeded, before the
                // store is saved.
                UILink.ShowTestSpecTestData(
                    testData,
                    "Results".Localize(),
                    UserMessageType.Ok);
                // The store is saved even when the evaluation did not reach Passed or Failed.
                TcCenterTaskBase.SaveQualityDataStore(qds);
                // A successful evaluation continues; an unevaluated result ends in abort to the
                // summary page.
                if (succeeded)
                {
                    return TcTaskResult.Continue;
                }
            }
            return TcTaskResult.AbortAndSummaryPage;
        }
        #endregion Methods
    }
}
