/*
 * Compares the configuration profile now on the spectrometer byte by byte with an archived copy on
 * disk and records OK or Failed in the quality store. ExecuteOperations initializes the device if
 * needed and builds the archive path from the result directory and the device serial. It tries two
 * subfolders in turn, then compares lengths and contents. The fields hold state for one run only
 * and are overwritten on each run. The finally block clears the status line and deinitializes any
 * device this run initialized.
 */
using CALREFEN.Driver;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.IO;
using System.Linq;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

#pragma warning disable IDE1006 // Naming Styles

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.13")]
    class TcTest_HL3000_08_13_ConfigValidation : TcTaskRegistrar
    {
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";
        private const string IncompleteResult = "Incomplete";

        /// <summary>
        /// Holds Incomplete only until the try begins, where it becomes OK; each failing check
        /// below lowers it to Failed and nothing raises it back.
        /// </summary>
        private string _result;

        private string _dataFolder;
        private string configurationFile;
        private string _deviceSerial;

        public TcTest_HL3000_08_13_ConfigValidation() { }

        public override TcTaskResult ExecuteOperations()
        {
            _result = IncompleteResult;

            if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice())
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var device = DataContext.SpectrometerDevice;

            // Read before the try so the finally deinitializes only a device that this run
            // initialized.
            bool wasInitialized = IsInitializedWithProfile(device);
            try
            {
                _result = OkResult;

                if (!wasInitialized)
                {
                    UILink.ShowStatusMessage("ActionInit");
                    InitHardware(device);
                }

                // A non-spectral first unit gives null here, and the serial read below then throws
                // into the catch.
                var spectralMeasurementUnit = device?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;

                _dataFolder = GetWorkflowController().GetHwDeviceDependentResultDir();

                _deviceSerial = SerialNumberModel.GetValueMinLength6(spectralMeasurementUnit.DeviceSerial);

                // In developer mode the serial is passed to choose the result directory, otherwise
                // null; this value replaces the directory fetched just above.
                _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);

                // Looks first under DeviceConfig, then under Config, for the serial followed by
                // _onDevice.oscx; each missing file is logged, and if neither exists the result
                // becomes Failed.
                configurationFile = Path.Combine(_dataFolder, "DeviceConfig\\" + _deviceSerial + "_onDevice.oscx");
                if (!File.Exists(configurationFile))
                {
                    LogError("Keine Dateiablage von TestCenter gefunden!(" + configurationFile + ")");

                    configurationFile = Path.Combine(_dataFolder, "Config\\" + _deviceSerial + "_onDevice.oscx");
                    if (!File.Exists(configurationFile))
                    {
                        LogError("Keine Dateiablage von QV Center Plus gefunden!(" + configurationFile + ")");
                    }
                }

                if (File.Exists(configurationFile))
                {
                    var configData = CALREFEN.Common.Data.NamedByteData.Load(configurationFile,false);
                    // If the device is not a SpectrometerDeviceBase, profile is null and the
                    // length check throws, which aborts the task.
                    var profile = (device as CALREFEN.Driver.Spectrometer.SpectrometerDeviceBase)?.DeviceProfile;

                    // A length difference marks Failed, but the loop still compares the shared
                    // prefix; e.g. a 100-byte archive against a 98-byte device profile logs the
                    // size error and then checks bytes 0 to 97.
                    if (configData.Data.Length != profile.Data.Length)
                    {
                        _result = FailedResult;
                        LogError($"Dateigröße unterschiedlich! Archiv: {configData.Data.Length} Bytes | Gerät: {profile.Data.Length} Bytes");
                    }

                    // Stops at the first differing byte, so only that index is logged.
                    for (int i = 0; i < Math.Min(configData.Data.Length, profile.Data.Length); i++)
                        if (configData.Data[i] != profile.Data[i])
                        {
                            _result = FailedResult;
                            LogError($"Dateiinhalt unterschiedlich in Byte {i}!");
                            break;
                        }

                }

                else
                {
                    _result = FailedResult;
                }

                // Save results to qdb file
                var qualityStore = TcQualityDataStore;
                if (qualityStore != null)
                {
                    UILink.ShowStatusMessage("Speichern...");

                    // Get TestData
                    var testData = qualityStore.GetTestDataByIdentifier(DatabaseIdentifier);

                    // Get TestResult
                    var testResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier, testData) as StringTestResult;

                    // Save Device Check Result
                    if (testResult != null)
                    {
                        testResult.Value = _result;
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
                // Clearing the status line here also covers the abort return from the catch.
                UILink.ShowStatusMessage("", false);
                if (!wasInitialized && device.IsInitialized)
                {
                    device.DeInit();
                }
            }
            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Defines the single string result that ExecuteOperations looks up by DatabaseIdentifier;
        /// it passes only when the stored value equals OK, so both Failed and Incomplete fail.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            var testData = new TestData
            {
                Name = "Configuration test",
                Identifier = DatabaseIdentifier
            };

            var resultNom = new StringTestResult
            {
                Identifier = DatabaseIdentifier,
                Name = "Factory configuration check",
                ComparisonOperator = ComparisonOperator.EqualToNominal,
                DecimalPlaces = null,
                Nominal = OkResult,
                Parameter = null,
                Value = null,
                Unit = null
            };
            testData.TestResultsList.Add(resultNom);

            return testData;
        }

    }
}
