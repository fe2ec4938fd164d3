/*
 * Reads lamp current and voltage from the spectrometer's lamp control status and stores them
 * against the Lamp_Current and Lamp_Voltage spec ranges. It uses the same four min/max results,
 * keyed by DatabaseIdentifier suffixes, that TryGetProtocolInitialTestData creates. The task first
 * makes sure a spectrometer is in the DataContext. It initializes the hardware only if the device
 * is not already initialized with a profile. In the finally block it deinitializes the device only
 * if it did that initialization itself, so a device that was already set up stays initialized. A
 * missing lamp control gives a warning, a pause and Continue, while any exception aborts to the
 * summary page.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.03")]
    class TcTest_HL3000_08_03_Lamp : TcTaskRegistrar
    {
        public TcTest_HL3000_08_03_Lamp()
        {
        }

        /// <summary>
        /// Hold the last measured values on the instance; they are only overwritten when a lamp
        /// control status is found, otherwise they keep earlier values or zero.
        /// </summary>
        private int _current = 0;
        private int _voltage = 0;

        [TestSpecParamRangeSet("Lamp_Current")]
        public ParamDoubleRangeSet Current { get; set; }

        [TestSpecParamRangeSet("Lamp_Voltage")]
        public ParamDoubleRangeSet Voltage { get; set; }

        public override TcTaskResult ExecuteOperations()
        {
            // Failing to obtain a device returns before the try, so the finally never sees a null
            // `dev`.
            if (DataContext.SpectrometerDevice == null)
            {
                var success = UpdateDataContextWithSpectrometerDevice(true);
                if (!success)
                    return TcTaskResult.AbortAndSummaryPage;
            }

            var dev = DataContext.SpectrometerDevice;
            // Captured before any initialization so the finally block can tell whether this run is
            // responsible for deinitializing.
            var wasIsInitialized = IsInitializedWithProfile(dev);
            try
            {
                if (!wasIsInitialized)
                {
                    UILink.ShowStatusMessage("ActionInitializingHWDevice", true);
                    // If InitHardware throws, the catch aborts; the finally then deinitializes
                    // only if the device reports itself initialized.
                    InitHardware(dev);
                }

                // Null means the device has no lamp control status child, which leads to the
                // warning branch.
                var ls = dev.SearchChildren<ILampControlStatus>();
                if (ls != null)
                {
                    UILink.ShowStatusMessage("LampTestMessage", true);

                    // Refreshed with the shown mode before CurrentMa and VoltageMv are read, so
                    // the values come from this run.
                    ls.Refresh(LampStatusRefreshMode.CurretVoltAndGsl);

                    // Converted to int with Convert.ToInt32 rounding; for a double reading, 350.5
                    // becomes 350 and 351.5 becomes 352.
                    _current = Convert.ToInt32(ls.CurrentMa);
                    LogInfo($"Current = {_current} mA");

                    _voltage = Convert.ToInt32(ls.VoltageMv);
                    LogInfo($"Voltage = {_voltage} mV");

                    var tcDataStore = TcQualityDataStore;
                    if (tcDataStore != null)
                    {
                        UILink.ShowStatusMessage("ActionSaving", true);

                        var testData = tcDataStore.GetTestDataByIdentifier(DatabaseIdentifier);

                        // Same lookup scheme as the protocol record: a missing or differently
                        // typed result is skipped and the rest are still written.
                        var intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_current_min", testData) as DoubleTestResult;
                        if (intResult != null)
                        {
                            intResult.Value = _current;
                        }

                        intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_current_max", testData) as DoubleTestResult;
                        if (intResult != null)
                        {
                            intResult.Value = _current;
                        }

                        intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_voltage_min", testData) as DoubleTestResult;
                        if (intResult != null)
                        {
                            intResult.Value = _voltage;
                        }

                        intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_voltage_max", testData) as DoubleTestResult;
                        if (intResult != null)
                        {
                            intResult.Value = _voltage;
                        }

                        // Saved once after all four values are assigned.
                        SaveQualityDataStore(tcDataStore);

                        // A failed status only shows the results; the method still returns
                        // Continue.
                        if (testData.Status == TestStatus.Failed)
                        {
                            UILink.ShowTestSpecTestData(testData, "Ergebnisse", UserMessageType.Ok);
                        }
                    }
                }
                else
                {
                    var msg = "NoLampConfigured";
                    UILink.ShowStatusMessage(msg, false);
                    LogWarn(msg);

                    // Blocks the calling thread for 2000 ms while the status message is shown,
                    // then continues with no results stored.
                    System.Threading.Thread.Sleep(2000);
                }

                // Reached both with and without a lamp control, and also when there is no data
                // store.
                return TcTaskResult.Continue;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here. The finally block still runs before
                // the abort result reaches the caller.
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);

                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Checking IsInitialized avoids calling DeInit on a device whose initialization in
                // this run did not complete.
                if (!wasIsInitialized && dev.IsInitialized)
                {
                    dev.DeInit();
                }
            }
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);

            // Test Lamp
            var testData = new TestData()
            {
                Name = "Lamp test",
                Identifier = DatabaseIdentifier,
            };

            // Current.Min and Current.Max become the nominals of the GreaterEqual and LessEqual
            // results, so the range properties must be set when this runs.
            var intResult = new DoubleTestResult()
            {
                Identifier = DatabaseIdentifier + "_current_min",
                Name = "Current",
                ComparisonOperator = ComparisonOperator.GreaterEqual,
                DecimalPlaces = 0,
                Nominal = Current.Min,
                Parameter = "min",
                Value = null,
                Unit = "mA",
            };
            testData.TestResultsList.Add(intResult);

            intResult = new DoubleTestResult()
            {
                Identifier = DatabaseIdentifier + "_current_max",
                Name = "Current",
                ComparisonOperator = ComparisonOperator.LessEqual,
                DecimalPlaces = 0,
                Nominal = Current.Max,
                Parameter = "max",
                Value = null,
                Unit = "mA",
            };
            testData.TestResultsList.Add(intResult);

            intResult = new DoubleTestResult()
            {
                Identifier = DatabaseIdentifier + "_voltage_min",
                Name = "Voltage",
                ComparisonOperator = ComparisonOperator.GreaterEqual,
                DecimalPlaces = 0,
                Nominal = Voltage.Min,
                Parameter = "min",
                Value = null,
                Unit = "mV",
            };
            testData.TestResultsList.Add(intResult);

            intResult = new DoubleTestResult()
            {
                Identifier = DatabaseIdentifier + "_voltage_max",
                Name = "Voltage",
                ComparisonOperator = ComparisonOperator.LessEqual,
                DecimalPlaces = 0,
                Nominal = Voltage.Max,
                Parameter = "max",
                Value = null,
                Unit = "mV",
            };
            testData.TestResultsList.Add(intResult);

            return testData;
        }
    }
}
