/*
 * Measures current and voltage on the 12 V line through the first configured power consumption
 * controller and stores them against the Power_Current and Power_Voltage spec ranges.
 * TryGetProtocolInitialTestData builds four double results keyed by DatabaseIdentifier plus
 * "_current_min", "_current_max", "_voltage_min" and "_voltage_max". ExecuteOperations looks up
 * those same suffixes, so both methods must be changed together. Each measurement goes into both
 * its min result (GreaterEqual) and its max result (LessEqual), which checks one value against
 * both ends of its range. Every path returns Continue, so a missing controller, a failed check or
 * an exception never stops the workflow.
 */
using System;
using System.Linq;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.02")]
    class TcTest_HL3000_08_02_Power : TcTaskRegistrar
    {
        /// <summary>
        /// The Min and Max of this range become the nominals of the current results, so it must be
        /// populated before TryGetProtocolInitialTestData reads it.
        /// </summary>
        [TestSpecParamRangeSet("Power_Current")]
        public ParamDoubleRangeSet Current { get; set; }

        [TestSpecParamRangeSet("Power_Voltage")]
        public ParamDoubleRangeSet Voltage { get; set; }


        public TcTest_HL3000_08_02_Power()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            try
            {
                UILink.ShowStatusMessage("PowerTestMessage", true);

                // Yields null when no application controller exists or the controller list is
                // empty; only the first entry is used.
                var power = TestCenterApplicationController?.PowerConsumptionControllers.FirstOrDefault();
                if (power == null)
                {
                    // With no controller the task continues without writing values, so the four
                    // results keep their null values.
                    var msg = "ControllerNotConfigured";
                    LogError(msg);
                    UILink.ShowUserMessage(msg, string.Empty, UserMessageType.Ok);
                    return TcTaskResult.Continue;
                }

                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // neighbour for a double reading: 123.5 becomes 124 and 122.5 becomes 122.
                var mA = Convert.ToInt32(power.Get12VPowerLineCurrent());
                LogInfo($"Current = {mA} mA");

                // Scales the reading by 1000 before rounding, for example 12.0034 becomes 12003.4
                // and then 12003 mV, matching the mV unit of the voltage results.
                var mV = Convert.ToInt32((power.Get12VPowerLineVoltage() * 1000));
                LogInfo($"Voltage = {mV} mV");

                var tcDataStore = TcQualityDataStore;
                if (tcDataStore != null)
                {
                    UILink.ShowStatusMessage("ActionSaving", true);

                    var testData = tcDataStore.GetTestDataByIdentifier(DatabaseIdentifier);

                    // Each lookup is null-checked on its own, so a missing suffix skips only that
                    // result.
                    var intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_current_min", testData) as DoubleTestResult;
                    if (intResult != null)
                    {
                        // The min and max results receive the same measured value; only their
                        // comparison operators differ.
                        intResult.Value = mA;
                    }

                    intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_current_max", testData) as DoubleTestResult;
                    if (intResult != null)
                    {
                        intResult.Value = mA;
                    }

                    intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_voltage_min", testData) as DoubleTestResult;
                    if (intResult != null)
                    {
                        intResult.Value = mV;
                    }

                    intResult = tcDataStore.GetTestResultByIdentifier(DatabaseIdentifier + "_voltage_max", testData) as DoubleTestResult;
                    if (intResult != null)
                    {
                        intResult.Value = mV;
                    }

                    // Saved once, after all four values are set.
                    SaveQualityDataStore(tcDataStore);

                    // A failed status only shows the results to the operator; the task still
                    // returns Continue.
                    if (testData.Status == TestStatus.Failed)
                    {
                        UILink.ShowTestSpecTestData(testData, "Ergebnisse", UserMessageType.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown, then the task falls through to Continue like
                // every other path.
                LogError(ex);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);
            }

            return TcTaskResult.Continue;
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);

            // Test Power
            var testData = new TestData()
            {
                Name = "12V Power test",
                Identifier = DatabaseIdentifier,
            };

            // Zero decimal places match the whole-number mA and mV values written by
            // ExecuteOperations.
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
