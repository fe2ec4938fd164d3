/*
 * Checks that certificate files for the current serial number exist in the device-dependent result
 * directory and stores OK or Failed in the quality data store. ExecuteOperations needs at least
 * one .dat file whose name contains the trimmed serial number, and at least one .pdf file
 * containing it whose name does not start with PP in any case. A missing directory or file builds
 * a localized error text that is logged and later shown. FillResults writes the result and reports
 * whether the test data is now failed, which decides between Continue and AbortAndSummaryPage.
 */
using CALREFEN.Babel;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.IO;
using System.Linq;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Tests.DeliveryTest {

    [TaskName("TC-DEL.06")]
    class DeliveryTestCertificateStandardGeneric : TcTaskRegistrar {
        #region Fields

        private string Result;
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";

        #endregion Fields

        #region Constructors

        public DeliveryTestCertificateStandardGeneric() {
            // Starts as Failed; ExecuteOperations sets it before it is read.
            this.Result = FailedResult;
        }

        #endregion Constructors

        #region Methods

        public override TcTaskResult ExecuteOperations() {
            // When the current test block disables saving to the quality data store, the task
            // continues at once, with nothing checked or stored.
            this.Result = OkResult;
            if (GetWorkflowController().GetCurrentTestBlock().IsDisabled_SaveToQualityDataStore) {
                return TcTaskResult.Continue;
            }
            var path = GetHwDeviceDependentResultDir();
            string errorInfo = string.Empty;
            // Reset to Failed so that only the path where both file kinds are found sets OK.
            Result = FailedResult;
            if (Directory.Exists(path)) {
                var serialNumber = this.DataContext.SerialNumber.GetTrimmedValue();

                var dir = new DirectoryInfo(path);
                // Wildcard match: serial 123 gives *123*.dat, which matches e.g. A_123_B.dat.
                var pattern = "*" + serialNumber + "*.dat";
                var fileInfosDat = dir.GetFiles(pattern);
                if (fileInfosDat.Length > 0) {
                    pattern = "*" + serialNumber + "*.pdf";
                    // Names starting with PP are dropped, so PP_123.pdf alone fails while
                    // C_123.pdf passes.
                    var fileInfosPdf = dir.GetFiles(pattern).Where(x => !x.Name.StartsWith("PP", StringComparison.InvariantCultureIgnoreCase)).ToArray();
                    if (fileInfosPdf.Length > 0) {
                        Result = OkResult;
                    }
                    else {
                        // pattern now holds the .pdf pattern, so the message names the file kind
                        // that was not found.
                        errorInfo = string.Format("Error_ResultFileNotFound{0}{1}".Localize(), pattern, path);
                    }
                }
                else {
                    // Here pattern still holds the .dat pattern.
                    errorInfo = string.Format("Error_ResultFileNotFound{0}{1}".Localize(), pattern, path);
                }
            }
            else {
                errorInfo = string.Format("Error_ResultDirNotFound{0}".Localize(), path);
            }

            if (errorInfo.Length > 0) {
                LogError(errorInfo);
            }

            var qds = this.TcQualityDataStore;
            // Without a store, or without test data for this identifier, the task aborts without
            // saving or showing a message, even when the files were found.
            if (qds != null) {
                var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);
                if (testData != null) {
                    UILink.ShowStatusMessage("ActionSaving");
                    var showError = this.FillResults(qds, testData);
                    SaveQualityDataStore(qds);
                    if (showError) {
                        // The error text built above is shown as the message detail.
                        UILink.ShowUserMessage("Error_MissingStandardResults", errorInfo, UserMessageType.Ok);
                        return TcTaskResult.AbortAndSummaryPage;
                    }
                    return TcTaskResult.Continue;
                }
            }

            return TcTaskResult.AbortAndSummaryPage;
        }

        private bool FillResults(TcQualityDataStore qds, ITestData testData) {
            var result = qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) as StringTestResult;
            if (result != null) {
                result.Value = Result;
            }

            // Read after the value is assigned; true means the test data now reports Failed.
            return testData.Status == TestStatus.Failed;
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
