/*
 * Runs a leakage test on a pressure tester over the first numerical input channel of the first
 * pressure controller. It programs the tester, starts a cycle, waits for it to end, then reads the
 * final pressure and pressure loss and stores both in the quality data. Cycle times and pressure
 * limits come from the TestSpecParam properties, which TryGetProtocolInitialTestData also uses for
 * each result's nominal and text. Every return path of ExecuteOperations yields Continue, so a
 * missing controller, timeout, alarm or exception leaves results empty or failing without stopping
 * the workflow.
 */
using System;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.AppController.Composable.Ateq;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.FunctionalTests;
[TaskName("HL-08.10")]
internal class TcTest_HL3000_08_10_Pressure : TcTaskRegistrar
{
    #region Constructors

    /// <summary>
    /// Defaults are 0 s coupling, 5 s fill, 0.1 s stabilization, 60 s test, 1 s dump and 100 mbar
    /// test pressure. The limits are derived once here, as 80 and 150 mbar, so a later change to
    /// TestPressure alone does not move them.
    /// </summary>
    public TcTest_HL3000_08_10_Pressure()
    {
        CouplingTime = 0.0;
        FillTime = 5.0;
        StabilizationTime = 0.1;
        TestTime = 60.0;
        DumpTime = 1.0;
        TestPressure = 100.0;
        TestPressureMin = TestPressure * 0.8;
        TestPressureMax = TestPressure * 1.5;
        PressureLossMax = 50.0;
    }
    [TestSpecParam(Name = "CouplingTime", Table = "param")]
    public double CouplingTime { get; set; }
    [TestSpecParam(Name = "FillTime", Table = "param")]
    public double FillTime { get; set; }
    [TestSpecParam(Name = "StabilizationTime", Table = "param")]
    public double StabilizationTime { get; set; }
    [TestSpecParam(Name = "TestTime", Table = "param")]
    public double TestTime { get; set; }
    [TestSpecParam(Name = "DumpTime", Table = "param")]
    public double DumpTime { get; set; }
    [TestSpecParam(Name = "TestPressure", Table = "param")]
    public double TestPressure { get; set; }
    /// <summary>
    /// Min and max share the TestPressure name and differ only by table.
    /// </summary>
    [TestSpecParam(Name = "TestPressure", Table = "min")]
    public double TestPressureMin { get; set; }
    [TestSpecParam(Name = "TestPressure", Table = "max")]
    public double TestPressureMax { get; set; }
    [TestSpecParam(Name = "PressureLoss", Table = "max")]
    public double PressureLossMax { get; set; }
    #endregion

    #region Public methods

    public override TcTaskResult ExecuteOperations()
    {
        try
        {
            var tctrl = TestCenterApplicationController;
            var pctrl = tctrl?.PressureTestControllers?.FirstOrDefault();
            // When the controller or its channel is missing, the user is told and the task
            // continues without writing any results.
            if (pctrl == null)
            {
                var message = "AteqModbusConnectionNotConfigured";
                LogError(message.Localize());
                UILink.ShowUserMessage(message, string.Empty);
                return TcTaskResult.Continue;
            }

            var conn = pctrl.NumericalInputChannels?.FirstOrDefault();
            if (conn == null)
            {
                var message = "AteqModbusConnectionNotAvailable";
                LogError(message.Localize());
                UILink.ShowUserMessage(message, string.Empty);
                return TcTaskResult.Continue;
            }
            // Both stay null unless the cycle ends in time, and null is then what gets written to
            // the results.
            double? p = null;
            double? leak = null;

            LogInfo("TcTest_HL3000_08_10_Pressure::ExecuteOperations");

            var timeout = 60;
            UILink.ShowStatusMessage("Vorbereitung...");
            // WaitForStep is called with false before programming and after the cycle, and with
            // true after the start; each failed wait only logs an error and falls through to
            // saving.
            if (conn.WaitForStep(false, AteqCycleStep.None, timeout))
            {
                conn.SetProgram(0);     // Setting program 1 is="ProgramIndex=0"
                conn.SetProgramName("HLAB");
                Thread.Sleep(1000);     // Ateq takes a while after setting the program
                // Parameters are written after the program is selected and named; ClearResults
                // then removes earlier readings before the cycle starts.
                conn.SetParameter(AteqParameter.Safety, AteqTestType.Relative);
                conn.SetParameter(AteqParameter.CouplingTime, CouplingTime);
                LogInfo($"Coupling time: {CouplingTime} s");
                conn.SetParameter(AteqParameter.FillTime, FillTime);
                LogInfo($"Fill time: {FillTime} s");
                conn.SetParameter(AteqParameter.StabilisationTime, StabilizationTime);
                LogInfo($"Stabilization time: {StabilizationTime} s");
                conn.SetParameter(AteqParameter.TestTime, TestTime);
                LogInfo($"Test time: {TestTime} s");
                conn.SetParameter(AteqParameter.DumpTime, DumpTime); 
                LogInfo($"Dump time: {DumpTime} s");
                conn.SetParameter(AteqParameter.UnitRangeTest, AteqUnit.Millibar);
                conn.SetParameter(AteqParameter.UnitPressureTest, AteqUnit.Millibar);
                conn.SetParameter(AteqParameter.PressureTestMaximum, TestPressureMax);
                LogInfo($"Max TestPressure: {TestPressureMax} mbar");
                conn.SetParameter(AteqParameter.PressureTestMinimum, TestPressureMin);
                LogInfo($"Min TestPressure: {TestPressureMin} mbar");
                conn.SetParameter(AteqParameter.PressureTest, TestPressure);
                LogInfo($"Target TestPressure: {TestPressure} mbar");
                conn.SetParameter(AteqParameter.RejectLevelTest, PressureLossMax);
                LogInfo($"Reject level (Test): {PressureLossMax} mbar");
                conn.ClearResults();
                conn.StartProgram();

                timeout = 60;
                UILink.ShowStatusMessage("Start...");
                if (conn.WaitForStep(true, AteqCycleStep.None, timeout))
                {
                    // The end timeout is the sum of all phase times rounded up, never below zero,
                    // plus a 60 s margin: defaults give 66.1 s, shown as 67, and a wait of 127 s.
                    timeout = Math.Max((int)Math.Ceiling(CouplingTime + FillTime + StabilizationTime + TestTime + DumpTime), 0);
                    UILink.ShowStatusMessage("WaitForEndWithTimeout", false, [timeout.ToString()]);
                    timeout += 60;
                    if (conn.WaitForStep(false, AteqCycleStep.None, timeout))
                    {
                        // The pressure is kept even when an alarm is reported, but the leak is
                        // then not read and stays null.
                        p = conn.GetLastPressure(out var alarm);
                        if (alarm != AteqAlarmCode.None)
                        {
                            LogWarn($"Ateq LastPressure Alarm: {alarm}");
                        }
                        else
                        {
                            var presunit = conn.GetLastPresureUnit();
                            LogInfo($"Initial pressure: {p} {presunit.ToDescription()}");
                            leak = conn.GetLastLeak(out alarm);
                            if (alarm != AteqAlarmCode.None)
                            {
                                LogWarn($"Ateq LastLeak Alarm: {alarm}");
                            }
                            else
                            {
                                var leakunit = conn.GetLastLeakUnit();
                                LogInfo($"Pressure loss: {leak} {leakunit.ToDescription()}");
                            }
                        }
                        // After reading, results are cleared and the tester's minimum test
                        // pressure is set to zero.
                        conn.ClearResults();
                        conn.SetParameter(AteqParameter.PressureTestMinimum, TestPressure * 0.0);
                    }
                    else
                    {
                        var message = $"AteqModbusConnection Timeout beim Warten auf das Ende ({timeout} Sekunden)";
                        LogError(message);
                    }
                }
                else 
                {
                    var message = $"AteqModbusConnection Timeout beim Warten auf den Start ({timeout} Sekunden)";
                    LogError(message);
                }
            }
            else
            {
                var message = $"AteqModbusConnection Timeout beim Warten auf die Vorbereitung ({timeout} Sekunden)";
                LogError(message);
            }

            var qds = TcQualityDataStore;
            if (qds != null)
            {
                UILink.ShowStatusMessage("ActionSaving", true);
                var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);

                // These literal identifiers match those built in TryGetProtocolInitialTestData
                // only when DatabaseIdentifier is HL-08.10.
                var resLoss= qds.GetTestResultByIdentifier("HL-08.10_PressureLoss", testData);
                if (resLoss is DoubleTestResult resLoss_) 
                    resLoss_.Value = leak;

                var resTest = qds.GetTestResultByIdentifier("HL-08.10_TestPressure", testData);
                if (resTest is DoubleTestResult resTest_)
                    resTest_.Value = p;

                SaveQualityDataStore(qds);
                // The quality data is saved before this check; a failed status only shows the
                // results page.
                if (testData.Status == TestStatus.Failed)
                {
                    UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                }
            }

        }
        catch (Exception ex)
        {
            LogError(ex);
            UILink.ShowUserMessage(ex.Message, String.Empty);
        }
        return TcTaskResult.Continue;
    }

    /// <summary>
    /// Reads the spec parameters first so the nominals reflect them; with the defaults the loss
    /// must be at most 50 mbar in 60 seconds and the pressure at least 80 mbar.
    /// </summary>
    public override ITestData TryGetProtocolInitialTestData(Tests.ProtocolCheck.TestBlockInfo testBlock)
    {
        InitializeParameters(testBlock.SpecName);

        var testData = new TestData
        {
            Name = "Leakage test",
            Identifier = DatabaseIdentifier
        };

        var resLoss = new DoubleTestResult
        {
            Identifier = $"{DatabaseIdentifier}_PressureLoss",
            Name = "Pressure loss",
            ComparisonOperator = ComparisonOperator.LessEqual,
            DecimalPlaces = 1,
            Nominal = PressureLossMax,
            Parameter = $"in {TestTime} seconds",
            Value = null,
            Unit = "mbar",
        };
        testData.TestResultsList.Add(resLoss);

        var resTest = new DoubleTestResult
        {
            Identifier = $"{DatabaseIdentifier}_TestPressure",
            Name = "Test pressure",
            ComparisonOperator = ComparisonOperator.GreaterEqual,
            DecimalPlaces = 1,
            Nominal = TestPressureMin,
            Parameter = $"min",
            Value = null,
            Unit = "mbar",
        };
        testData.TestResultsList.Add(resTest);

        return testData;
    }
    #endregion
}
