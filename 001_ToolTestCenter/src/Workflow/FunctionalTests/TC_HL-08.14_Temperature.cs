/*
 * Reads the device and module temperatures through the remote API client and checks each against a
 * minimum and a maximum from the test specification. ExecuteOperations closes any open device
 * session and queries both temperatures. It then writes each value into two results whose
 * identifiers end in _dev_min, _dev_max, _mod_min and _mod_max. TryGetProtocolInitialTestData
 * creates those four results with the same suffixes after loading the spec parameters. A failed
 * query aborts to the summary page before anything is saved.
 */
using RalsaRo.CAN;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Linq;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

#pragma warning disable IDE1006 // Naming Styles

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.14")]
    class TcTest_HL3000_08_14_Temperature : TcTaskRegistrar
    {
        /// <summary>
        /// Set only by a successful query; when the query throws, the method returns before these
        /// are stored.
        /// </summary>
        private double _temperatureDevice;
        private double _temperatureModule;

        /// <summary>
        /// Spec range read under Temp_Dev; its Min and Max become the nominals of the two device
        /// results.
        /// </summary>
        [TestSpecParamRangeSet("Temp_Dev")]
        public ParamDoubleRangeSet DeviceTemperature { get; set; }

        /// <summary>
        /// Spec range read under Temp_Mod; its Min and Max become the nominals of the two module
        /// results.
        /// </summary>
        [TestSpecParamRangeSet("Temp_Mod")]
        public ParamDoubleRangeSet ModuleTemperature { get; set; }

        public TcTest_HL3000_08_14_Temperature() { }

        public override TcTaskResult ExecuteOperations()
        {

            // If no device can be placed in DataContext, the task aborts before any query.
            if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice(false))
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var device = DataContext.SpectrometerDevice;

            // Any open session is closed before the remote client connects, and the device is left
            // deinitialized when the method returns.
            if (device.IsInitialized)
            {
                device.DeInit();
            }

            UILink.ShowStatusMessage("DetermineDeviceAndModuleTemp");

            try
            {
                // A null DeviceAddress falls back to a fixed address; the using block disposes the
                // client even when a read throws.
                using (var packageMeasurement = new RalsaRo.Interface.Remote_v1.RalsaRoAPIClient(device.DeviceAddress ?? "192.168.0.100"))
                {
                    RalsaRo.Interface.Remote_v1.IRalsaRoAPI deviceDriver = packageMeasurement;

                    _temperatureDevice = deviceDriver.GetDeviceTemperature();
                    _temperatureModule = deviceDriver.GetModuleTemperature();
                    LogInfo($"Device temperature: {_temperatureDevice} °C");
                    LogInfo($"Module temperature: {_temperatureModule} °C");
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok, null, 0, null, null);
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Save results to qdb file
            var qualityStore = TcQualityDataStore;
            if (qualityStore != null)
            {
                UILink.ShowStatusMessage("Speichern...");

                // Get TestData
                var testData = qualityStore.GetTestDataByIdentifier(DatabaseIdentifier);

                // Each temperature is written to both its min and max result. The min result
                // passes when the value is at least the spec minimum, and the max result when it
                // is at most the maximum. With Min 10 and Max 50, a reading of 35.2 passes both,
                // while 52.0 fails only the max result.
                var deviceTempMinTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier + "_dev_min", testData) as DoubleTestResult;
                if (deviceTempMinTestResult != null)
                {
                    deviceTempMinTestResult.Value = _temperatureDevice;
                }

                var deviceTempMaxTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier + "_dev_max", testData) as DoubleTestResult;
                if (deviceTempMaxTestResult != null)
                {
                    deviceTempMaxTestResult.Value = _temperatureDevice;
                }

                var moduleTempMinTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier + "_mod_min", testData) as DoubleTestResult;
                if (moduleTempMinTestResult != null)
                {
                    moduleTempMinTestResult.Value = _temperatureModule;
                }

                var moduleTempMaxTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier + "_mod_max", testData) as DoubleTestResult;
                if (moduleTempMaxTestResult != null)
                {
                    moduleTempMaxTestResult.Value = _temperatureModule;
                }

                // Save file
                SaveQualityDataStore(qualityStore);
                // Show it
                if (testData.Status == TestStatus.Failed)
                {
                    UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                }
            }

            // Also reached when no quality store exists; the readings are then only logged.
            return TcTaskResult.Continue;
        }


        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {

            // Called before Min and Max of the two range properties are read below for the
            // nominals.
            InitializeParameters(testBlock.SpecName);

            var testData = new TestData
            {
                Name = "Temperature",
                Identifier = DatabaseIdentifier
            };

            // The four identifiers built here must match the suffixes used in ExecuteOperations,
            // or the lookups there return null and the values are not stored; values are shown
            // with one decimal.
            var resultMinTemp1 = new DoubleTestResult
            {
                Identifier = DatabaseIdentifier+ "_dev_min",
                Name = "Device",
                ComparisonOperator = ComparisonOperator.GreaterThanOrEqualToNominal,
                DecimalPlaces = 1,
                Nominal = DeviceTemperature.Min,
                Parameter = "min",
                Value = null,
                Unit = "°C"
            };
            testData.TestResultsList.Add(resultMinTemp1);

            var resultMaxTemp1 = new DoubleTestResult
            {
                Identifier = DatabaseIdentifier + "_dev_max",
                Name = "Device",
                ComparisonOperator = ComparisonOperator.LessOrEqual,
                DecimalPlaces = 1,
                Nominal = DeviceTemperature.Max,
                Parameter = "max",
                Value = null,
                Unit = "°C"
            };
            testData.TestResultsList.Add(resultMaxTemp1);

            var resultMinTemp2 = new DoubleTestResult
            {
                Identifier = DatabaseIdentifier + "_mod_min",
                Name = "Module",
                ComparisonOperator = ComparisonOperator.GreaterThanOrEqualToNominal,
                DecimalPlaces = 1,
                Nominal = ModuleTemperature.Min,
                Parameter = "min",
                Value = null,
                Unit = "°C"
            };
            testData.TestResultsList.Add(resultMinTemp2);

            var resultMaxTemp2 = new DoubleTestResult
            {
                Identifier = DatabaseIdentifier + "_mod_max",
                Name = "Module",
                ComparisonOperator = ComparisonOperator.LessOrEqual,
                DecimalPlaces = 1,
                Nominal = ModuleTemperature.Max,
                Parameter = "max",
                Value = null,
                Unit = "°C"
            };
            testData.TestResultsList.Add(resultMaxTemp2);

            return testData;
        }
    }
}
