/*
 * Records a fixed OK result for the backup sensor log step in the quality data store, without
 * touching any hardware. TryGetProtocolInitialTestData builds a test entry holding one string
 * result whose nominal is OkResult. ExecuteOperations later looks that result up by
 * DatabaseIdentifier, writes _result into it and saves the store.
 */
using CALREFEN.Composables;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.19")]
    class TcTest_HL3000_08_19_SensorLog : TcTaskRegistrar
    {

        /// <summary>
        /// Holds the value that is written into the string result; it is set at the start of each
        /// ExecuteOperations call.
        /// </summary>
        private string _result;

        private const string OkResult = "OK";

        private const string FailedResult = "Failed";


        public TcTest_HL3000_08_19_SensorLog()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            // Every run records OkResult.
            _result = OkResult;
            TcQualityDataStore qdStore = base.TcQualityDataStore;
            if (qdStore != null)
            {
                base.UILink.ShowStatusMessage("ActionSaving");
                EvraFen.QualityData.ITestData testData = qdStore.GetTestDataByIdentifier(base.DatabaseIdentifier);
                // The type pattern skips the write when the lookup yields null or a result of
                // another type; the store is still saved, with Value left unset.
                if (qdStore.GetTestResultByIdentifier(base.DatabaseIdentifier, testData) is EvraFen.QualityData.Data.StringTestResult stringTestResult)
                {
                    stringTestResult.Value = _result;
                }
                TcCenterTaskBase.SaveQualityDataStore(qdStore);
                // Status is read after saving. When it is failed, the result table is shown to the
                // operator under "Ergebnisse".
                if (testData.Status == EvraFen.QualityData.TestStatus.Failed)
                {
                    base.UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                }
            }
            return TcTaskResult.Continue;
        }

        public override EvraFen.QualityData.ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);
            EvraFen.QualityData.Data.TestData testData = new EvraFen.QualityData.Data.TestData();
            testData.Name = "Backup sensor log";
            testData.Identifier = DatabaseIdentifier;
            EvraFen.QualityData.Data.StringTestResult stringTestResult = new EvraFen.QualityData.Data.StringTestResult();
            stringTestResult.Identifier = DatabaseIdentifier;
            stringTestResult.Name = "";
            // With nominal OkResult, the result is compared as a string against "OK".
            // ExecuteOperations must fill Value under this same identifier, or the check has
            // nothing to compare.
            stringTestResult.ComparisonOperator = EvraFen.QualityData.ComparisonOperator.StringEquals;
            stringTestResult.DecimalPlaces = null;
            stringTestResult.Nominal = OkResult;
            stringTestResult.Parameter = null;
            stringTestResult.Value = null;
            stringTestResult.Unit = null;
            testData.TestResultsList.Add(stringTestResult);
            return testData;
        }

    }
}
