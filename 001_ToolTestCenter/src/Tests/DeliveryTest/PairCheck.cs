/*
 * Asks the operator to scan two matrix codes, parses each into a serial number and stores OK in
 * the quality data store when the two serial numbers are equal, otherwise Failed. Each parsed
 * serial number is shown, followed by a one-second pause. Any exception while reading or parsing
 * is logged and leaves the result Failed. When the saved test data is failed, its results are
 * displayed, but the task returns Continue either way.
 */
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Threading;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Tests.DeliveryTest {
    [TaskName("TC-DEL.04")]
    class PairCheck : TcTaskRegistrar {
        #region Fields

        private string Result;
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";

        #endregion Fields

        #region Constructors

        public PairCheck() {
            this.Result = FailedResult;
        }

        #endregion Constructors

        #region Methods

        public override TcTaskResult ExecuteOperations() {
            try {
                // Reset on each run so that a repeated run does not keep an earlier OK.
                Result = FailedResult;
                var firstBarcode = "ScanFirstMatrixProduct";
                var secondBarcodes = "ScanSecondMatrixProduct";
                var description = "Matrixcode:";
                var format = "[0-9]";
                // The two regexes passed to ShowInputField: a single digit, and a run of 29 or
                // more digits.
                var pattern = "[0-9]{29,}";
                var first = CALREFEN.Common.Data.Barcode.Parse(UILink.ShowInputField(firstBarcode,  description, format, pattern)).SerialNumber;
                // Index 1 and the serial number fill the ShowBarcodeSerialNumber message.
                var info = new string[] { 1.ToString(), first };
                UILink.ShowStatusMessage("ShowBarcodeSerialNumber", false, info);
                // Blocks for one second while the number is shown, before the next prompt.
                Thread.Sleep(1000);
                var second = CALREFEN.Common.Data.Barcode.Parse(UILink.ShowInputField(secondBarcodes,  description, format, pattern)).SerialNumber;
                info = new string[] { 2.ToString(), second };
                UILink.ShowStatusMessage("ShowBarcodeSerialNumber", false, info);
                Thread.Sleep(1000);
                // Only the SerialNumber of each parsed code is compared.
                if (first == second) {
                    Result = OkResult;
                }
            }
            catch (Exception ex) {
                LogError(ex);
            }

            var qds = TcQualityDataStore;

            var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);
            // The result is looked up with the literal identifier TC-DEL.04, the task's TaskName,
            // while the test data uses DatabaseIdentifier.
            var testResult = qds.GetTestResultByIdentifier("TC-DEL.04", testData) as StringTestResult;
            if (testResult != null) {
                testResult.Value = Result;
            }

            SaveQualityDataStore(qds);
            if (testData.Status == TestStatus.Failed) {
                UILink.ShowTestSpecTestData(testData, "Ergebnisse", UserMessageType.Ok);
            }

            // Continue whether the pair matched or not.
            return TcTaskResult.Continue;
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock) {
            var testData = new TestData() {
                Name = "Pair Check",
                Identifier = DatabaseIdentifier
            };
            var testResult = new StringTestResult() {
                Identifier = this.DatabaseIdentifier,
                Name = "",
                ComparisonOperator = ComparisonOperator.Equal,
                DecimalPlaces = null,
                Nominal = OkResult,
                Parameter = null,
                Value = null,
                Unit = null
            };
            testData.TestResultsList.Add(testResult);

            return testData;
        }

        #endregion Methods
    }
}
