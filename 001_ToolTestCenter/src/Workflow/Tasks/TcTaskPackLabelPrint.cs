/*
 * Defines the delivery task that prints the package label and records whether the label was
 * created. TryGetProtocolInitialTestData builds protocol entry TC-DEL.03 with one string result
 * expecting OK. TryUpdateProtocolForPdfAndIni writes OK or Failed into that result and saves the
 * store. Unlike the label check task, the update is skipped when the current test block disables
 * saving to the quality data store.
 */
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("PackLabelPrint")]
    public class TcTaskPackLabelPrint : TcTaskDelivery
    {
        private readonly string _testDataIdentifier;
        private readonly string _testResultIdentifier;


        public TcTaskPackLabelPrint()
        {
            _testResultIdentifier = "TC-DEL.03";
            // This gives TC-DEL.03_name, the identifier the update looks up before it finds the
            // result.
            _testDataIdentifier = $"{_testResultIdentifier}_name";
        }


        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            var testData = new TestData
            {
                Name = "Package Label Print",
                Identifier = _testDataIdentifier
            };

            var stringTestResult = new StringTestResult
            {
                Identifier = _testResultIdentifier,
                Name = "Package label created",
                Nominal = "OK",
                ComparisonOperator = ComparisonOperator.Equal
            };
            testData.TestResultsList.Add(stringTestResult);

            return testData;
        }


        public void TryUpdateProtocolForPdfAndIni(bool isSuccess)
        {
            var currentTestBlock = GetWorkflowController().GetCurrentTestBlock();
            // A null current block does not skip the update; only an explicit true does.
            if (currentTestBlock?.IsDisabled_SaveToQualityDataStore == true)
            {
                return;
            }

            if (TcQualityDataStore is not {} qds)
            {
                return;
            }

            var testData = qds.GetTestDataByIdentifier(_testDataIdentifier);
            // Without a matching string result, the value is left unchanged and the store is not
            // saved.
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
