/*
 * Runs an LED adjustment on an A10c spectrometer as a workflow task and stores OK or Failed in the
 * quality data store. ExecuteOperations makes sure the data context holds a spectrometer device
 * and deinitializes it if it was initialized with a profile. It then finds an A10cDeviceBase,
 * either the device itself or one inside a ProfiledDevice, runs LedAdjustment, saves any returned
 * file into the device-dependent result directory and shows the outcome. The finally block
 * initializes the hardware again only if it was initialized on entry.
 * TryGetProtocolInitialTestData builds the protocol entry, keyed by DatabaseIdentifier, whose
 * single string result ExecuteOperations fills later.
 */
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.GrassGreenGolfControl;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Linq;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Tests.ComposableActions {
    [TaskName("AdjustLEDsA10c")]
    public class AdjustLEDsA10c : TcTaskRegistrar {
        #region Fields

        /// <summary>
        /// Nominal value of the protocol result, which is compared for equality with the value
        /// stored at the end of ExecuteOperations.
        /// </summary>
        private const string OkResult = "OK";

        private const string FailedResult = "Failed";
        /// <summary>
        /// Set in the try or the catch before the store is written; the early returns leave the
        /// method before the store is touched.
        /// </summary>
        private string _result;

        #endregion Fields

        #region Constructors

        public AdjustLEDsA10c() {}

        #endregion Constructors

        #region TcTaskWpfRegistrar

        public override TcTaskResult ExecuteOperations() {
            if (DataContext.SpectrometerDevice == null) {
                // If the context has no device, the task tries to add one; if that fails, it
                // aborts before anything is deinitialized or saved.
                if (!UpdateDataContextWithSpectrometerDevice()) {
                    return TcTaskResult.AbortAndSummaryPage;
                }
            }
            var device = DataContext.SpectrometerDevice;
            // Read once, before deinit, so finally initializes again only a device that was
            // initialized on entry.
            var isInitialized = IsInitializedWithProfile(device);

            // Resolved outside the try, so an exception here is not handled by the catch below.
            var path = GetHwDeviceDependentResultDir();
            try {
                if (isInitialized) {
                    UILink.ShowStatusMessage("ActionDeInitializingHwDevice");
                    // The matching InitHardware call is in finally, so it runs even if the
                    // adjustment throws.
                    device.DeInit();
                }
                UILink.ShowStatusMessage("WaitForLEDAdjustmentMessage");

                var spectrometerDevice = device as A10cDeviceBase;
                if (spectrometerDevice == null) {
                    // For a profiled device, the first A10cDeviceBase among its devices is used.
                    if (device is ProfiledDevice pd) {
                        spectrometerDevice = pd.Devices.OfType<A10cDeviceBase>().FirstOrDefault();
                    }
                }

                if (spectrometerDevice == null) {
                    UILink.ShowUserMessage("NoValidDeviceFound", string.Empty, UserMessageType.Ok);
                    // Returns from inside the try, so finally still initializes the device again,
                    // but no result is stored for this run.
                    return TcTaskResult.AbortAndSummaryPage;
                }

                var result = spectrometerDevice.LedAdjustment(new ServiceModeActionParameter(false));
                // CSV-Dump wird von nun an standardmäßig abgespeichert
                if (result.File != null) {
                    // Joined with a backslash under the returned file's own name, e.g. path R and
                    // name x.csv give R\x.csv.
                    result.File.Save(path + "\\" + result.File.Name);
                }

                if (result.IsSuccessful) {
                    _result = OkResult;
                    UILink.ShowUserMessage(result.Caption, result.Message, UserMessageType.Ok);
                }
                else {
                    _result = FailedResult;
                    // On failure the result caption becomes the detail text under a fixed message
                    // key and is also logged.
                    UILink.ShowUserMessage("LEDAdjustmentFailed", result.Caption, UserMessageType.Ok);
                    LogError(result.Caption);
                }
            }
            catch (Exception ex) {
                // An exception is reported to the operator, stored as a failed result and returns
                // Continue.
                LogError(ex);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);
                _result = FailedResult;
            }
            finally {
                if (isInitialized) {
                    UILink.ShowStatusMessage("ActionInit");
                    // Runs on success, failure, exception and the early return inside the try.
                    InitHardware(device);
                }
            }

            // Runs after finally, so the protocol is written even when the adjustment threw.
            var qds = TcQualityDataStore;
            if (qds != null) {
                UILink.ShowStatusMessage("ActionSaving");
                var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);
                // If the stored result is not a StringTestResult, its value stays unchanged, but
                // the store is still saved.
                var testResult = qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) as StringTestResult;
                if (testResult != null) {
                    testResult.Value = _result;
                }
                SaveQualityDataStore(qds);
            }

            // Continue is returned for both OK and Failed; the stored value carries the outcome.
            return TcTaskResult.Continue;
        }

        /// <summary>
        /// One test data with one string result, both keyed by DatabaseIdentifier, expecting
        /// OkResult under an Equal comparison.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock) {
            var testData = new TestData() {
                Name = "LED adjustment",
                Identifier = DatabaseIdentifier
            };
            var testResult = new StringTestResult() {
                Identifier = DatabaseIdentifier,
                Name = "Is successful",
                ComparisonOperator = ComparisonOperator.Equal,
                DecimalPlaces = null,
                Nominal = OkResult,
                Parameter = null,
                Value = null,
                Unit = null,
            };
            testData.TestResultsList.Add(testResult);

            return testData;
        }
        #endregion TcTaskWpfRegistrar
    }
}
