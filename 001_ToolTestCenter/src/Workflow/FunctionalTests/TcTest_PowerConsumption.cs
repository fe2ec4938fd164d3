/*
 * Reads the 24 V supply current and voltage from the first configured power consumption controller
 * and stores them as four quality results checked against lower and upper bounds.
 * TryGetProtocolInitialTestData builds min and max results keyed by DatabaseIdentifier plus a
 * suffix. ExecuteOperations writes the readings into the same keys and saves the store.
 * ExecuteOperations returns Continue on every path: a missing controller or any exception is
 * logged and shown to the operator but does not stop the workflow.
 */
using System;
using System.Linq;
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
    [TaskName("PowerTest")]
    class TcTest_PowerConsumption : TcTaskRegistrar
    {

        /// <summary>
        /// Bounds for the supply current; they are divided by 1000 to get the nominals in amperes.
        /// </summary>
        [TestSpecParamRangeSet("Power_Current")]
        public ParamDoubleRangeSet Current { get; set; }

        [TestSpecParamRangeSet("Power_Voltage")]
        public ParamDoubleRangeSet Voltage { get; set; }

        /// <summary>
        /// Decimal places used for both current results.
        /// </summary>
        [TestSpecParam(Name = "Power_Current", Table = "decpl", DeveloperTestValue = "1")]
        public uint DecplCurrent { get; set; }

        [TestSpecParam(Name = "Power_Voltage", Table = "decpl", DeveloperTestValue = "1")]
        public uint DecplVoltage { get; set; }

        public TcTest_PowerConsumption()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            try
            {
                UILink.ShowStatusMessage("PowerTestMessage");
                // The null-conditional operator yields null when TestCenterApplicationController
                // is null, so that case takes the same branch as an empty controller list. Only
                // the first controller is used.
                var powerConsumptionController = TestCenterApplicationController?.PowerConsumptionControllers.FirstOrDefault();
                if (powerConsumptionController == null)
                {
                    // In this branch nothing is written to the quality data store and nothing is
                    // saved.
                    const string controllerError = "ControllerNotConfigured";
                    LogError(controllerError);
                    UILink.ShowUserMessage(controllerError,
                        string.Empty, UserMessageType.Ok);
                }
                else
                {
                    // The controller current is divided by 1000: a reading of 850 gives 0.85 A,
                    // logged as "0.850 A".
                    double current = powerConsumptionController.Get24VPowerLineCurrent() / 1000.0;
                    LogInfo($"Current = {current:F3} A");
                    // The voltage is stored as returned, without scaling.
                    double voltage = powerConsumptionController.Get24VPowerLineVoltage();
                    LogInfo($"Voltage = {voltage:F2} V");
                    TcQualityDataStore qdStore = TcQualityDataStore;
                    if (qdStore != null)
                    {
                        UILink.ShowStatusMessage("ActionSaving");
                        ITestData testData = qdStore.GetTestDataByIdentifier(DatabaseIdentifier);
                        // Both the min and the max entry receive the same reading, and each is
                        // compared with its own bound. A suffix that differs from
                        // TryGetProtocolInitialTestData leaves that value null.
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
                        // Status is checked after the save; a failed entry shows the result table
                        // to the operator.
                        if (testData.Status == TestStatus.Failed)
                        {
                            UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the lamp test, an exception here does not abort: the method falls through
                // to Continue. If the exception came before SaveQualityDataStore, the save is
                // skipped.
                LogError(ex);
                UILink.ShowUserMessage(ex.Message,
                        string.Empty, UserMessageType.Ok);
            }
            return TcTaskResult.Continue;
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Called before DatabaseIdentifier and the bound and decimal-place properties are
            // read.
            InitializeParameters(testBlock.SpecName);
            TestData testData = new TestData();
            testData.Name = "24V Power test";
            testData.Identifier = DatabaseIdentifier;
            DoubleTestResult doubleTestResult;
            doubleTestResult = new DoubleTestResult();
            doubleTestResult.Identifier = DatabaseIdentifier + "_current_min";
            doubleTestResult.Name = "Current";
            // Each quantity gets a GreaterOrEqual result against its lower bound and a LessOrEqual
            // result against its upper bound. All four keep Value null until ExecuteOperations
            // fills them.
            doubleTestResult.ComparisonOperator = ComparisonOperator.GreaterOrEqual;
            doubleTestResult.DecimalPlaces = DecplCurrent;
            // A Power_Current minimum of 200 becomes a nominal of 0.2, matching the ampere scale
            // of the measured current.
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
