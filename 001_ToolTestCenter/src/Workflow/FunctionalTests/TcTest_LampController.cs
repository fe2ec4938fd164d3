/*
 * Measures lamp current and voltage through the spectrometer device's lamp control status and
 * stores them as four quality results. TryGetProtocolInitialTestData creates min and max results
 * for each quantity, keyed by DatabaseIdentifier plus a suffix. After reading the device,
 * ExecuteOperations fills those same keys and saves the store. The device is initialized only when
 * the profile check fails, and in that case it is deinitialized again in the finally block. A
 * missing lamp status only shows a warning, while an exception aborts to the summary page.
 */
using System;
using System.Threading;
using CALREFEN.Common.Extensions;
using Tool.TestCenter.AppController.TestEquipment;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("LampTest")]
    class TcTest_LampController : TcTaskRegistrar
    {

        /// <summary>
        /// Lower and upper bounds for the lamp current; TryGetProtocolInitialTestData divides both
        /// by 1000 to get nominals in amperes.
        /// </summary>
        [TestSpecParamRangeSet("Lamp_Current")]
        public ParamDoubleRangeSet Current { get; set; }

        [TestSpecParamRangeSet("Lamp_Voltage")]
        public ParamDoubleRangeSet Voltage { get; set; }

        /// <summary>
        /// Decimal places used for both current results.
        /// </summary>
        [TestSpecParam(Name = "Lamp_Current", Table = "decpl", DeveloperTestValue = "1")]
        public uint DecplCurrent { get; set; }

        [TestSpecParam(Name = "Lamp_Voltage", Table = "decpl", DeveloperTestValue = "1")]
        public uint DecplVoltage { get; set; }

        public TcTest_LampController()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            // A device already present in DataContext is reused; otherwise one is requested, and
            // if that fails the task aborts before any hardware access or result write.
            if (DataContext.SpectrometerDevice == null)
            {
                if (!UpdateDataContextWithSpectrometerDevice(true))
                {
                    return TcTaskResult.AbortAndSummaryPage;
                }
            }
            CALREFEN.Driver.ISpectrometerDevice spectrometerDevice = DataContext.SpectrometerDevice;
            // Captured before the try so the finally block knows whether this call did the
            // initialization.
            bool isInitialized = IsInitializedWithProfile(spectrometerDevice);
            try
            {
                if (!isInitialized)
                {
                    UILink.ShowStatusMessage("ActionInit");
                    InitHardware(spectrometerDevice);
                }
                // A null result means the device has no lamp control status child, which leads to
                // the warning branch.
                CALREFEN.Common.ILampControlStatus lampControlStatus = spectrometerDevice.SearchChildren<CALREFEN.Common.ILampControlStatus>();
                if (lampControlStatus != null)
                {
                    // prüfung ob LampenController
                    UILink.ShowStatusMessage("LampTestMessage");
                    // The status is refreshed before CurrentMa and VoltageMv are read, so both
                    // values come from this refresh.
                    lampControlStatus.Refresh(CALREFEN.Common.LampStatusRefreshMode.LifeTime | CALREFEN.Common.LampStatusRefreshMode.DriverValues);

                    // Converts milli-units to base units: a CurrentMa of 1250 gives 1.25 A, logged
                    // as "1.250 A".
                    double current = Convert.ToDouble(lampControlStatus.CurrentMa) / 1000.0;
                    LogInfo($"Current = {current:F3} A");                    
                    double voltage = Convert.ToDouble(lampControlStatus.VoltageMv) / 1000.0;
                    LogInfo($"Voltage = {voltage:F2} V");

                    TcQualityDataStore qdStore = TcQualityDataStore;
                    if (qdStore != null)
                    {
                        UILink.ShowStatusMessage("ActionSaving");
                        ITestData testData = qdStore.GetTestDataByIdentifier(DatabaseIdentifier);
                        // The same reading goes into both the min and the max entry, and each
                        // compares it with its own nominal and operator. With bounds 500 and 1500
                        // (nominals 0.5 A and 1.5 A), a reading of 1.25 A satisfies both. The
                        // suffixes must match those in TryGetProtocolInitialTestData, or the
                        // pattern match finds nothing and the value stays null.
                        if (qdStore.GetTestResultByIdentifier(DatabaseIdentifier + "_current_min", testData) is DoubleTestResult doubleTestResult1)
                        {
                            doubleTestResult1.Value = current;
                        }
                        if (qdStore.GetTestResultByIdentifier(DatabaseIdentifier + "_current_max", testData) is DoubleTestResult doubleTestResult2)
                        {
                            doubleTestResult2.Value = current;
                        }
                        if (qdStore.GetTestResultByIdentifier(DatabaseIdentifier + "_voltage_min", testData) is DoubleTestResult doubleTestResult3)
                        {
                            doubleTestResult3.Value = voltage;
                        }
                        if (qdStore.GetTestResultByIdentifier(DatabaseIdentifier + "_voltage_max", testData) is DoubleTestResult doubleTestResult4)
                        {
                            doubleTestResult4.Value = voltage;
                        }
                        TcCenterTaskBase.SaveQualityDataStore(qdStore);
                        if (testData.Status == TestStatus.Failed)
                        {
                            UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                        }
                    }

                }
                else
                {
                    // In this branch no result is written and the store is not saved; after a
                    // two-second blocking pause the task still continues.
                    const string lampConfigError = "NoLampConfigured";
                    UILink.ShowStatusMessage(lampConfigError);
                    LogWarn(lampConfigError);
                    Thread.Sleep(2000);
                }
                return TcTaskResult.Continue;
            }
            catch (Exception ex)
            {
                // Any exception from initialization, refresh or saving is logged and shown to the
                // operator, and the task aborts to the summary page instead of continuing.
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message,
                        string.Empty, UserMessageType.Ok);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Runs on every exit from the try, including the abort. The device is
                // deinitialized only if the profile check failed on entry and the device now
                // reports initialized.
                if (!isInitialized && spectrometerDevice.IsInitialized)
                {
                    spectrometerDevice.DeInit();
                }
            }
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Called before DatabaseIdentifier and the range and decimal-place properties are
            // read.
            InitializeParameters(testBlock.SpecName);
            TestData testData = new TestData();
            testData.Name = "Lamp test";
            testData.Identifier = DatabaseIdentifier;
            DoubleTestResult doubleTestResult;
            doubleTestResult = new DoubleTestResult();
            doubleTestResult.Identifier = DatabaseIdentifier + "_current_min";
            doubleTestResult.Name = "Current";
            // Each quantity gets two results: a GreaterOrEqual one against the lower bound and a
            // LessOrEqual one against the upper bound. Both keep Value null until
            // ExecuteOperations fills them.
            doubleTestResult.ComparisonOperator = ComparisonOperator.GreaterOrEqual;
            doubleTestResult.DecimalPlaces = DecplCurrent;
            doubleTestResult.Nominal = Current.Min / 1000;
            doubleTestResult.Parameter = "min";
            doubleTestResult.Value = null;
            doubleTestResult.Unit = "A";
            testData.TestResultsList.Add(doubleTestResult);
            doubleTestResult = new DoubleTestResult();
            doubleTestResult.Identifier = DatabaseIdentifier + "_current_max";
            doubleTestResult.Name = "Current";
            doubleTestResult.ComparisonOperator = ComparisonOperator.LessOrEqual;
            doubleTestResult.DecimalPlaces = DecplCurrent;
            doubleTestResult.Nominal = Current.Max / 1000;
            doubleTestResult.Parameter = "max";
            doubleTestResult.Value = null;
            doubleTestResult.Unit = "A";
            testData.TestResultsList.Add(doubleTestResult);
            doubleTestResult = new DoubleTestResult();
            doubleTestResult.Identifier = DatabaseIdentifier + "_voltage_min";
            doubleTestResult.Name = "Voltage";
            doubleTestResult.ComparisonOperator = ComparisonOperator.GreaterOrEqual;
            doubleTestResult.DecimalPlaces = DecplVoltage;
            doubleTestResult.Nominal = Voltage.Min / 1000;
            doubleTestResult.Parameter = "min";
            doubleTestResult.Value = null;
            doubleTestResult.Unit = "V";
            testData.TestResultsList.Add(doubleTestResult);
            doubleTestResult = new DoubleTestResult();
            doubleTestResult.Identifier = DatabaseIdentifier + "_voltage_max";
            doubleTestResult.Name = "Voltage";
            doubleTestResult.ComparisonOperator = ComparisonOperator.LessOrEqual;
            doubleTestResult.DecimalPlaces = DecplVoltage;
            doubleTestResult.Nominal = Voltage.Max / 1000;
            doubleTestResult.Parameter = "max";
            doubleTestResult.Value = null;
            doubleTestResult.Unit = "V";
            testData.TestResultsList.Add(doubleTestResult);
            return testData;
        }

    }
}
