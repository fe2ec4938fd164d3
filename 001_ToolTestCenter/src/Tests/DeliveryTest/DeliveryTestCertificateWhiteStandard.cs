/*
 * Checks that two certificate files exist in the device-dependent result directory and stores OK
 * or Failed in the quality data store. The file names are the trimmed serial number with the
 * suffixes _B.dat and _D.dat. A file that is missing, or whose existence check throws, sets the
 * result to Failed and is added to a list. When the saved test data ends up failed, that list is
 * shown to the operator and the task aborts to the summary page.
 */
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Collections.Generic;
using System.IO;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Tests.DeliveryTest {

    [TaskName("TC-DEL.05")]
    class DeliveryTestCertificateWhiteStandard : TcTaskRegistrar {
        #region Fields

        private string Result;
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";

        #endregion Fields

        #region Constructors

        public DeliveryTestCertificateWhiteStandard() {
            this.Result = FailedResult;
        }

        #endregion Constructors

        #region Methods

        public override TcTaskResult ExecuteOperations() {
            // With saving to the quality data store disabled for the current block, the task
            // continues without any check.
            this.Result = OkResult;
            if (GetWorkflowController().GetCurrentTestBlock().IsDisabled_SaveToQualityDataStore) {
                return TcTaskResult.Continue;
            }

            var path = GetHwDeviceDependentResultDir();
            var serialNumber = this.DataContext.SerialNumber.GetTrimmedValue();
            string fileName;
            var errorFiles = new List<string>();

            // Exact names, no wildcard: serial 123 gives 123_B.dat and 123_D.dat.
            var filenames = new string[] { $"{serialNumber}_B.dat", $"{serialNumber}_D.dat" };
            foreach (var filename in filenames) {
                fileName = Path.Combine(path, filename);
                try {
                    // This loop can only lower Result to Failed, so one missing file fails the
                    // check.
                    if (!File.Exists(fileName)) {
                        Result = FailedResult;
                        errorFiles.Add(fileName);
                    }
                }
                catch (Exception ex) {
                    LogError(ex);
                    Result = FailedResult;
                    errorFiles.Add(fileName);
                }
            }
            // fileName now holds the missing paths, one per line: two lines if both are missing,
            // empty if both exist.
            fileName = string.Join("\n", errorFiles);
            var qds = this.TcQualityDataStore;
            var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);
            var testResult = qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) as StringTestResult;
            if (testResult != null) {
                testResult.Value = Result;
            }
            SaveQualityDataStore(qds);
            // Status is read after the value is written and the store is saved.
            if (testData.Status == TestStatus.Failed) {
                UILink.ShowUserMessage("Error_CertificateNotExists", fileName, UserMessageType.Ok);
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Reached when the test data is not failed.
            return TcTaskResult.Continue;
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock) {
            var testData = new TestData() {
                Name = "Certificate Check",
                Identifier = DatabaseIdentifier
            };
            var testResult = new StringTestResult() {
                Identifier = DatabaseIdentifier,
                Name = "Digital certificate available",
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
