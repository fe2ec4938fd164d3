/*
 * Checks that one spectrometer's serial number agrees across four sources and records OK or Failed
 * in the quality store. The sources are the electronics, the scanned package barcode, the system
 * name of the attached computer, and a serial file read back from the device. ExecuteOperations
 * initializes the hardware only if it was not already initialized with a profile, and its finally
 * block deinitializes only what it initialized. TryGetProtocolInitialTestData creates a string
 * result with nominal OK under DatabaseIdentifier, and ExecuteOperations later finds that result
 * by the same identifier and writes its value. Any exception shows its message and aborts to the
 * summary page.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using Peak.Can.Basic;
using EvraFen.Package;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System.Linq;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using System;
using Tool.TestCenter.ViewModel.Component;
using CALREFEN.Common.Exceptions;
using System.Net.Sockets;
using Update.UpdateApi;
using RalsaRo.Interface;

#pragma warning disable IDE1006 // Naming Styles

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    /// <summary>
    /// Registered under the task name in the attribute; the class keeps no per-run state, so each
    /// run works only from DataContext and the device.
    /// </summary>
    [TaskName("HL-08.11")]
    class TcTest_HL3000_08_11_Serialnumber : TcTaskRegistrar
    {
        /// <summary>
        /// Nominal value of the stored result; with EqualToNominal only this exact string counts as
        /// a pass.
        /// </summary>
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";

        protected const string RalsaRoApplicationName = "RalsaRo.exe";

        public TcTest_HL3000_08_11_Serialnumber() { }

        public override TcTaskResult ExecuteOperations()
        {
            // Tries to place a device into DataContext when none is set; if that also fails, the
            // task aborts before the try, so the finally below never sees a null device.
            if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice())
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var device = DataContext.SpectrometerDevice;

            // Captured before the try so the finally can return the device to this state: a device
            // that was already initialized is left running.
            bool wasInitialized = IsInitializedWithProfile(device);
            try
            {
                // Starts as Failed; only the matching branches below set OK, so every mismatch
                // path stores Failed without a further assignment.
                var resultStr = FailedResult;

                if (!wasInitialized)
                {
                    UILink.ShowStatusMessage("ActionInit");
                    InitHardware(device);
                }

                var spectralMeasurementUnit = device.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
                // If the first measurement unit is not spectral, the cast yields null and this
                // line throws, which the catch below turns into an abort.
                spectralMeasurementUnit.CheckProfileCompatibility = false;

                var address = device.DeviceAddress;

                string serialNumberDevice = spectralMeasurementUnit.DeviceSerial;
                LogInfo("Serial number (electronics): " + serialNumberDevice);

                // Read serial number from packaging
                string serialNumberPackage = DataContext.SerialNumber.GetTrimmedValue();
                LogInfo("Serial number (Barcode): " + serialNumberPackage);

                // Ordinal, case-sensitive comparison; the barcode value is trimmed but the
                // electronics serial is used as read, e.g. "A123" against "a123" fails here.
                if (string.Equals(serialNumberDevice, serialNumberPackage))
                {
                    string serialNumberComputer, serialNumberSoftware;

                    // In simulation both remote reads are skipped and the other two serials are
                    // copied from the electronics, so only the barcode comparison can fail.
                    if (TcHardwareDeviceManager.IsSimulated(DataContext.SpectrometerDevice))
                    {
                        serialNumberComputer = serialNumberDevice;
                        serialNumberSoftware = serialNumberDevice;
                    }
                    else
                    {
                        UILink.ShowStatusMessage("GettingComputerSerial");

                        // Read computer name
                        using (var client = new Update.UpdateApi.UpdateNetworkClient(address))
                        {

                            IUpdateService service = client;

                            // Drops the first two characters of the system name, then its leading
                            // zeros, e.g. "XY000123" becomes "123"; a name of exactly two
                            // characters gives an empty string and a shorter one throws and
                            // aborts.
                            serialNumberComputer = service.GetSystemName().Substring(2).TrimStart('0');
                            LogInfo("Serial number (Computer): " + serialNumberComputer);

                        }

                        // Read program data from hardware device
                        UILink.ShowStatusMessage("GettingSoftwareLocally");

                        using (var client = new Update.SystemControlApi.SystemControlNetworkClient(address))
                        {
                            var fileOnDevice = @"C:\ProgramData\ZENLELIO\RalsaRo\System\SerialNumber";

                            Update.SystemControlApi.ISystemControl service_ = client;

                            try
                            {
                                var programSerialBytes = service_.GetFile(fileOnDevice);
                                // The bytes are decoded as UTF-8 and compared without trimming, so
                                // a trailing newline in the file makes the value differ from the
                                // electronics serial.
                                serialNumberSoftware = System.Text.Encoding.UTF8.GetString(programSerialBytes);
                                LogInfo("Serial number (Software): " + serialNumberSoftware);

                            }
                            catch (System.ServiceModel.FaultException ex)
                            {
                                // A service fault while reading the file is logged and leaves the
                                // software serial empty, which the check below accepts; any other
                                // exception reaches the outer catch.
                                LogError("Serial number (Software): "+ex.Message);
                                serialNumberSoftware = string.Empty;
                            }
                        }

                    }

                    if (string.Equals(serialNumberDevice, serialNumberComputer))
                    {
                        // An empty or whitespace software serial skips the software comparison, so
                        // OK then rests on the electronics and computer serials alone.
                        if (string.IsNullOrWhiteSpace(serialNumberSoftware))
                        {
                            resultStr = OkResult;
                        }
                        else
                            if (string.Equals(serialNumberDevice, serialNumberSoftware))
                        {
                            resultStr = OkResult;
                        }
                        else
                        {
                            // The message argument here is the software serial, while the barcode
                            // mismatch below passes the electronics serial under the same message
                            // key.
                            UILink.ShowUserMessage("SerialnumberElectronicsMismatch", "PleaseCorrectError", UserMessageType.Ok, null, 0, new string[] { $"{serialNumberSoftware.ToString()}" });
                        }
                    }
                    else
                    {
                        UILink.ShowUserMessage("SerialnumberEPCMismatch", "PleaseCorrectError", UserMessageType.Ok, null, 0, new string[] { $"{serialNumberComputer.ToString()}" });
                    }
                }
                else
                {
                    UILink.ShowUserMessage("SerialnumberElectronicsMismatch", "PleaseCorrectError", UserMessageType.Ok, null, 0, new string[] { $"{serialNumberDevice.ToString()}" });
                }

                // Save results to qdb file
                var qualityStore = TcQualityDataStore;
                // Without a quality store nothing is recorded, and the task still continues.
                if (qualityStore != null)
                {
                    UILink.ShowStatusMessage("ActionSaving");

                    // Get TestData
                    var testData = qualityStore.GetTestDataByIdentifier(DatabaseIdentifier);

                    // Get TestResult
                    var serialNumberTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier, testData) as StringTestResult;

                    // Save Device Check Result
                    if (serialNumberTestResult != null)
                    {
                        // Only the value is set; pass or fail comes from the stored comparison
                        // against the nominal OK.
                        serialNumberTestResult.Value = resultStr;
                    }

                    // Save file
                    SaveQualityDataStore(qualityStore);
                    // Show it
                    if (testData.Status == TestStatus.Failed)
                    {
                        UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok, null, 0, null, null);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Runs on success and on the abort path alike, deinitializing only a device that
                // this method initialized itself.
                if (!wasInitialized && device.IsInitialized)
                {
                    device.DeInit();
                }
            }

            return TcTaskResult.Continue;

        } // public override TcTaskResult ExecuteOperations()

        /// <summary>
        /// Supplies the protocol entry that ExecuteOperations later fills: one string result
        /// sharing the test data's identifier, which passes only when its value equals OK.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {

            var testData = new TestData
            {
                Name = "Serial test",
                Identifier = DatabaseIdentifier
            };

            var resultNomSerial = new StringTestResult
            {
                Identifier = DatabaseIdentifier,
                Name = "Serial numbers consistent",
                ComparisonOperator = ComparisonOperator.EqualToNominal,
                DecimalPlaces = null,
                Nominal = OkResult,
                Parameter = null,
                Value = null,
                Unit = null
            };
            testData.TestResultsList.Add(resultNomSerial);

            return testData;
        }
    }
}
