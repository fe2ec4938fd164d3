/*
 * Reads the software version installed on the spectrometer and records it in the quality data
 * store, next to the nominal revision taken from the test block setup. A simulated device simply
 * reports the nominal as its actual version. A real device is asked for its current update bundle
 * over a network client. ExecuteOperations fills the StringTestResult that
 * TryGetProtocolInitialTestData created under DatabaseIdentifier, so it depends on that record
 * already being in the store. The `success` flag alone decides between Continue and
 * AbortAndSummaryPage.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Driver;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.Tests.ProtocolCheck;
using Update.UpdateApi;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.01")]
    class TcTest_HL3000_08_01_Version : TcTaskRegistrar
    {
        #region Properties

        public string SoftwareVersionNominal { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Actual version for the current run; stays null when the device returns no bundle, and
        /// that null is then written as the result value.
        /// </summary>
        string _softwareVersionActual = null;

        #endregion


        public TcTest_HL3000_08_01_Version()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            var testBlock = DataContext.GetCurrentTestBlock();
            // Re-read from the "SW_Rev" setup key on every execution, overwriting any value set on
            // the property beforehand.
            SoftwareVersionNominal = testBlock.GetSetupValueAsString("SW_Rev");

            var success = false;
            try
            {
                UILink.ShowStatusMessage("GetSWVersion", true);

                // In simulation, actual equals nominal, so the stored result always matches its
                // nominal.
                if (TcHardwareDeviceManager.IsSimulated(DataContext.SpectrometerDevice))
                {
                    _softwareVersionActual = SoftwareVersionNominal;
                    success = true;
                }
                else
                {
                    // Falls back to a fixed address when there is no device or it has no address;
                    // the `using` block disposes the client right after the single query.
                    using (var updateClient = new UpdateNetworkClient(DataContext.SpectrometerDevice?.DeviceAddress ?? "192.168.0.100"))
                    {
                        var bundle = ((IUpdateService)updateClient).GetCurrentBundle();
                        // Set as soon as the query returns without throwing, even if the bundle is
                        // null; an exception here skips to the catch with `success` still false.
                        success = true;

                        if (bundle != null)
                        {
                            _softwareVersionActual = bundle.Version.ToString();
                            LogInfo("Version = " + _softwareVersionActual);
                        }
                    }
                }

                var tcDataStore = TcQualityDataStore;
                if (tcDataStore != null)
                {
                    UILink.ShowStatusMessage("ActionSaving", true);

                    var testData = tcDataStore.GetTestDataByIdentifier(DatabaseIdentifier);
                    // The `as` cast yields null when the result is missing or has another type;
                    // the store is still saved with that result unchanged.
                    var stringResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier, testData) as StringTestResult;
                    if (stringResult != null)
                    {
                        stringResult.Value = _softwareVersionActual;
                        // Replaces the "OK" nominal set when the protocol record was built with
                        // the revision from the setup.
                        stringResult.Nominal = SoftwareVersionNominal;
                    }
                    SaveQualityDataStore(tcDataStore);

                    if (testData.Status == TestStatus.Failed)
                    {
                        UILink.ShowTestSpecTestData(testData, "Ergebnisse", UserMessageType.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // Which result follows depends on where the exception is thrown. A failing bundle
                // query leaves `success` false and aborts to the summary page, while a failure
                // while saving comes after `success` is true and still continues.
                LogError(ex);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);
            }

            return success ? TcTaskResult.Continue : TcTaskResult.AbortAndSummaryPage;
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);

            // Test SW version
            var testData = new TestData()
            {
                Name = "Version test",
                Identifier = DatabaseIdentifier,
            };

            // The RetrievalOperation result has no unit or decimals; its Value stays null until
            // ExecuteOperations writes the read version.
            var stringResult = new StringTestResult()
            {
                Identifier = DatabaseIdentifier,
                Name = "Installed software version",
                ComparisonOperator = ComparisonOperator.RetrievalOperation,
                DecimalPlaces = null,
                Nominal = "OK",
                Parameter = null,
                Value = null,
                Unit = null,
            };
            testData.TestResultsList.Add(stringResult);

            return testData;
        }
    }
}
