/*
 * Defines the delivery task that checks the package label and records the outcome.
 * TryGetProtocolInitialTestData builds protocol entry TC-DEL.02 with one string result whose
 * nominal is OK. TryUpdateProtocolForPdfAndIni later finds that result in the quality data store
 * by the same identifiers, writes OK or Failed, and saves the store.
 */
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("PackLabelCheck_HL3000")]
    public class TcTaskPackLabelCheckHl3000 : TcTaskDelivery
    {
        private readonly string _testDataIdentifier;
        private readonly string _testResultIdentifier;


        public TcTaskPackLabelCheckHl3000()
        {
            _testResultIdentifier = "TC-DEL.02";
            // The test data identifier comes from the result identifier, giving TC-DEL.02_name.
            // Both lookups in the update method depend on this pair matching what the initial test
            // data created.
            _testDataIdentifier = $"{_testResultIdentifier}_name";
        }


        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            var testData = new TestData
            {
                Name = "Package Label Check",
                Identifier = _testDataIdentifier
            };

            var stringTestResult = new StringTestResult
            {
                Identifier = _testResultIdentifier,
                Name = "Package label match",
                Nominal = "OK",
                ComparisonOperator = ComparisonOperator.Equal
            };
            testData.TestResultsList.Add(stringTestResult);

            return testData;
        }


        public void TryUpdateProtocolForPdfAndIni(bool isSuccess)
        {
            if (TcQualityDataStore is not {} qds)
            {
                return;
            }

            var testData = qds.GetTestDataByIdentifier(_testDataIdentifier);
            // If the store has no such string result, nothing is written or saved.
            if (qds.GetTestResultByIdentifier(_testResultIdentifier, testData) is StringTestResult stringTestResult)
            {
                stringTestResult.Value = isSuccess ? "OK" : "Failed";
                var success = SaveQualityDataStore(qds);
                if (success)
                {
                    LogInfo($"{_testResultIdentifier} - TcQualityDataStore updated success={isSuccess}");
                }
            }
        }
    }
}
