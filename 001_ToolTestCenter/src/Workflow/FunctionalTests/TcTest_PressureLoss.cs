/*
 * Runs a timed pressure-loss test on the first configured pressure test controller and stores the
 * measured test pressure and pressure loss in the quality data store. ExecuteOperations waits for
 * the device, writes the spec's timing, unit, pressure and reject parameters, and starts the
 * program. It then waits for the end within a timeout derived from the phase times and reads the
 * last pressure and leak with their alarm codes. Whatever was read, possibly nothing, is written
 * into the two results that TryGetProtocolInitialTestData creates, and then saved. Every return
 * path gives Continue, so no outcome here stops the workflow.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using Tool.TestCenter.AppController.Composable.Ateq;
using Tool.TestCenter.AppController.TestEquipment;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Generic;
using System;
using System.Linq;
using System.Threading;
using EvraFen.QualityData.Data;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    /// <inheritdoc />
    [TaskName("PressureLoss")]
    internal class TcTest_PressureLoss : TcTaskRegistrar
    {
        #region Properties

        /// <summary>
        /// Time in seconds for coupling the probe to the TestEquipment.
        /// </summary>
        [TestSpecParam(Name = nameof(CouplingTime), Table = "param", DeveloperTestValue = "0")]
        public double CouplingTime { get; set; }

        /// <summary>
        /// Time in seconds for filling the internal volume to reach target pressure.
        /// </summary>
        [TestSpecParam(Name = "PressFillTime", Table = "param", DeveloperTestValue = "20")]
        public double FillTime { get; set; }

        /// <summary>
        /// Time in seconds for letting the pressure settle wit no mechanical expansion of the internal volume.
        /// </summary>
        [TestSpecParam(Name = "PressStabTime", Table = "param", DeveloperTestValue = "30")]
        public double StabilizationTime { get; set; }

        /// <summary>
        /// Time in seconds for the Test itself.
        /// </summary>
        [TestSpecParam(Name = "PressTestTime", Table = "param", DeveloperTestValue = "5")]
        public double TestTime { get; set; }

        /// <summary>
        /// Time in seconds for pressure dump after test.
        /// </summary>
        [TestSpecParam(Name = "DumpTime", Table = "param", DeveloperTestValue = "1")]
        public double DumpTime { get; set; }

        /// <summary>
        /// Target pressure to reach a and to calculate pressure loss.
        /// </summary>
        [TestSpecParam(Name = "TestPressure", Table = "param", DeveloperTestValue = "100")]
        public double TestPressure { get; set; }

        /// <summary>
        /// Minimal accepted start pressure.
        /// </summary>
        [TestSpecParam(Name = "TestPressure", Table = "min", DeveloperTestValue = "88")]
        public double TestPressureMin { get; set; }

        /// <summary>
        /// Maximum accepted start pressure
        /// </summary>
        [TestSpecParam(Name = "TestPressure", Table = "max")]
        public double TestPressureMax { get; set; }

        /// <summary>
        /// The maximal accepted pressure loss.
        /// </summary>
        [TestSpecParam(Name = "PressureLoss", Table = "max", DeveloperTestValue = "0.417")]
        public double PressureLossMax { get; set; }
        #endregion

        /// <summary>
        /// These defaults hold until other values are assigned to the properties; the limits are
        /// derived from TestPressure only here, so a later change of TestPressure does not move
        /// them.
        /// </summary>
        public TcTest_PressureLoss()
        {
            CouplingTime = 0;
            FillTime = 20.0;
            StabilizationTime = 30.0;
            TestTime = 5.0;
            DumpTime = 1.0;
            TestPressure = 100.0;

            // With TestPressure 100 this gives a minimum of 90 and a maximum of 150 mbar.
            TestPressureMin = TestPressure * 0.9;
            TestPressureMax = TestPressure * 1.5;

            PressureLossMax = 0.5;
        }
        /// <inheritdoc />
        public override TcTaskResult ExecuteOperations()

        {
            // Any exception from the device calls or the store lands in the catch below, which
            // logs it, shows its message and still returns Continue.
            try
            {
                // Find first Ateq device out of a list of devices
                var pressureTestDevice = TestCenterApplicationController?.PressureTestControllers.FirstOrDefault();
                // With no controller the task shows an error and returns Continue before anything
                // is measured or saved.
                if (pressureTestDevice == null)
                {
                    string message = "AteqModbusConnectionNotConfigured";

                    LogError(message.Localize());

                    // Anzeigetext, Titel, Button-Artz
                    UILink.ShowUserMessage(message, String.Empty, UserMessageType.Ok);
                    return TcTaskResult.Continue;
                }

                // The first numerical input channel is the one driven for the whole test; if the
                // controller has none, the else branch at the end reports it and returns Continue.
                var ateq = pressureTestDevice.NumericalInputChannels.FirstOrDefault();
                if (ateq is not null)
                {
                    // These stay null unless the device is read, and the save block below runs
                    // even after a timeout, so a failed run stores null values.
                    double? finalPressure = default;
                    double? pressureLoss = default;

                    LogInfo("TcTest_HL3000_08_10_Pressure::ExecuteOperations");

                    // The error messages below report the value in effect when the failing wait
                    // ran.
                    int remainingTimeoutSeconds = 60;

                    UILink.ShowStatusMessage($"Vorbereitung...");

                    // Waits up to 60 s before any parameter is written; a false result skips
                    // programming and starting, logs the preparation timeout, and the save block
                    // still runs with null values.
                    if (ateq.WaitForStep(false, AteqCycleStep.None, remainingTimeoutSeconds))
                    {
                        // Choose Ateq program 1
                        ateq.SetProgram(0);

                        // Give ateq the name of the formula that should run
                        ateq.SetProgramName("Halos");

                        // wait for Ateq to accept data
                        Thread.Sleep(1000);

                        ateq.SetParameter(AteqParameter.TypeDeMesure, AteqTestType.Relative);

                        // Set parameters and log them
                        ateq.SetParameter(AteqParameter.TemporisationDeCouplage, CouplingTime);
                        LogInfo($"Coupling time: {CouplingTime} s");
                        ateq.SetParameter(AteqParameter.TempsDeRemplissage, FillTime);
                        LogInfo($"Fill time: {FillTime} s");
                        ateq.SetParameter(AteqParameter.TempsDeStabilisation, StabilizationTime);
                        LogInfo($"Stabilization time: {StabilizationTime} s");
                        ateq.SetParameter(AteqParameter.TempsDeTest, TestTime);
                        LogInfo($"Test time: {TestTime} s");
                        ateq.SetParameter(AteqParameter.TempsDeDegorgement, DumpTime);
                        LogInfo($"Dump time: {DumpTime} s");

                        // Both pressure and leak use millibar, matching the mbar units logged here
                        // and used in the protocol results.
                        ateq.SetParameter(AteqParameter.UniterMesurePression, AteqUnit.Millibar);
                        ateq.SetParameter(AteqParameter.UniteDeLaFuite, AteqUnit.Millibar);

                        // The accepted window for the reached pressure is written before the
                        // target, e.g. 150 and 90 mbar with the constructor defaults.
                        ateq.SetParameter(AteqParameter.PressionMaxDePesee, TestPressureMax);
                        LogInfo($"Max TestPressure: {TestPressureMax} mbar");
                        ateq.SetParameter(AteqParameter.PresionMinDePesee, TestPressureMin);
                        LogInfo($"Min TestPressure: {TestPressureMin} mbar");

                        ateq.SetParameter(AteqParameter.PressionDePesee, TestPressure);
                        LogInfo($"Target TestPressure: {TestPressure} mbar");

                        // The same PressureLossMax is the Nominal of the stored pressure-loss
                        // result, so the device threshold and the protocol limit match.
                        ateq.SetParameter(AteqParameter.SeuilDeRejetTest, PressureLossMax);
                        LogInfo($"Reject level (Test): {PressureLossMax} mbar");

                        // Clear previous measurement results
                        ateq.ClearResults();

                        // Start program -  the command is sent, no feedback about if it was successful
                        ateq.StartProgram();
                        remainingTimeoutSeconds = 60;

                        UILink.ShowStatusMessage($"Start...");

                        // After StartProgram the call with true is awaited for up to 60 s; a
                        // timeout logs the start error with 60 s.
                        if (ateq.WaitForStep(true, AteqCycleStep.None, remainingTimeoutSeconds))
                        {
                            // The wait covers all five phase times: with the defaults 0 + 20 + 30
                            // + 5 + 1 = 56 s, shown to the user, then 116 s after the 60 s margin.
                            // Math.Max keeps a negative sum from giving a negative timeout.
                            remainingTimeoutSeconds = Math.Max((int)Math.Ceiling(CouplingTime + FillTime + StabilizationTime + TestTime + DumpTime), 0);

                            UILink.ShowStatusMessage("WaitForEndWithTimeout", false, remainingTimeoutSeconds.ToString());
                            // Add some time for comm delays
                            remainingTimeoutSeconds += 60;

                            // Wait for program to finish
                            if (ateq.WaitForStep(false, AteqCycleStep.None, remainingTimeoutSeconds))
                            {
                                {
                                    // finalPressure is kept even when an alarm is reported; the
                                    // leak is read only when this read had no alarm, otherwise
                                    // pressureLoss stays null.
                                    finalPressure = ateq.GetLastPressure(out AteqAlarmCode alarmCode);

                                    if (alarmCode != default)
                                    {
                                        LogWarn($"Ateq LastPressure Alarm: {alarmCode}");
                                    }
                                    else
                                    {
                                        var unit = ateq.GetLastPresureUnit();

                                        LogInfo($"Initial pressure: {finalPressure} {unit.ToDescription()}");

                                        // alarmCode is reused; an alarm here is only logged, and
                                        // pressureLoss keeps whatever GetLastLeak returned.
                                        pressureLoss = ateq.GetLastLeak(out alarmCode);

                                        if (alarmCode != default)
                                        {
                                            LogWarn($"Ateq LastLeak Alarm: {alarmCode}");
                                        }
                                        else
                                        {
                                            var unit2 = ateq.GetLastLeakUnit();

                                            LogInfo($"Pressure loss: {pressureLoss} {unit2.ToDescription()}");
                                        }
                                    }
                                }

                                // After reading, the device results are cleared and
                                // PresionMinDePesee is written as 0, since TestPressure * 0.0 is
                                // zero for any finite value, so this run's minimum does not stay
                                // on the device.
                                ateq.ClearResults();
                                ateq.SetParameter(AteqParameter.PresionMinDePesee, TestPressure * 0.0);
                            }
                            else
                            {
                                // Here remainingTimeoutSeconds already includes the 60 s margin,
                                // e.g. 116 with the defaults.
                                string message = $"AteqModbusConnection Timeout beim Warten auf das Ende ({remainingTimeoutSeconds} Sekunden)";
                                LogError(message);
                            }

                        }
                        else
                        {
                            string message = $"AteqModbusConnection Timeout beim Warten auf den Start ({remainingTimeoutSeconds} Sekunden)";
                            LogError(message);
                        }

                    }
                    else
                    {
                        string message = $"AteqModbusConnection Timeout beim Warten auf die Vorbereitung ({remainingTimeoutSeconds} Sekunden)";
                        LogError(message);
                    }

                    // Update Test value
                    var qds = TcQualityDataStore;
                    // Saving runs after success and after every timeout branch; without a store
                    // nothing is saved and Continue is still returned.
                    if (qds != null)
                    {
                        UILink.ShowStatusMessage("ActionSaving", true);

                        // Update Test value
                        var tdb = qds.GetTestDataByIdentifier(DatabaseIdentifier);

                        // These literal identifiers match the results built in
                        // TryGetProtocolInitialTestData only when DatabaseIdentifier is
                        // "PressureLoss"; a missing or non-double result is skipped by the null
                        // checks.
                        var dstrTestPressure = qds.GetTestResultByIdentifier("PressureLoss_TestPressure", tdb) as DoubleTestResult;
                        if (dstrTestPressure is not null)
                            dstrTestPressure.Value = finalPressure;

                        var dstr = qds.GetTestResultByIdentifier("PressureLoss_PressureLoss", tdb) as DoubleTestResult;
                        if (dstr is not null)
                            dstr.Value = pressureLoss;

                        // The status is read after saving; Failed or Incomplete data is shown to
                        // the user, but the task still returns Continue.
                        SaveQualityDataStore(qds);
                        if (tdb.Status == EvraFen.QualityData.TestStatus.Failed || tdb.Status == EvraFen.QualityData.TestStatus.Incomplete)
                        {
                            // Show Test
                            UILink.ShowTestSpecTestData(tdb, "Ergebnisse", UserMessageType.Ok);
                        }
                    }
                }
                else
                {
                    // Reached when the controller exists but offers no numerical input channel.
                    string message = "AteqModbusConnectionNotAvailable";

                    LogError(message.Localize());

                    // Anzeigetext, Titel, Button-Artz
                    UILink.ShowUserMessage(message, String.Empty, UserMessageType.Ok);
                    return TcTaskResult.Continue;
                }
            }
            catch (Exception ex)
            {
                // When the exception comes before the save block, nothing is stored for this run.
                LogError(ex);

                // Anzeigetext, Titel, Button-Artz
                UILink.ShowUserMessage(ex.Message, String.Empty, UserMessageType.Ok);
            }

            return TcTaskResult.Continue;
        }

        /// <inheritdoc />
        public override EvraFen.QualityData.ITestData TryGetProtocolInitialTestData(Tests.ProtocolCheck.TestBlockInfo testBlock)
        {
            // Runs before the results are built, because they copy TestPressureMin,
            // PressureLossMax and TestTime.
            InitializeParameters(testBlock.SpecName);

            var testData = new EvraFen.QualityData.Data.TestData { Name = "Leakage test", Identifier = DatabaseIdentifier };

            // The test pressure must be greater than TestPressureMin, e.g. above 90 mbar;
            // TestPressureMax is sent to the device but gets no protocol result.
            var minTestPressure = new DoubleTestResult { Identifier = DatabaseIdentifier + "_TestPressure", Name = "Test pressure", ComparisonOperator = EvraFen.QualityData.ComparisonOperator.GreaterThan, DecimalPlaces = 1, Nominal = TestPressureMin, Parameter = "min", Value = default, Unit = "mbar" };
            testData.TestResultsList.Add(minTestPressure);

            // The loss must be less than PressureLossMax, and the Parameter text states the test
            // time, e.g. "in 5 seconds" with the default TestTime.
            var maxAccPressureLoss = new DoubleTestResult { Identifier = DatabaseIdentifier + "_PressureLoss", Name = "Pressure loss", ComparisonOperator = EvraFen.QualityData.ComparisonOperator.LessThan, DecimalPlaces = 1, Nominal = PressureLossMax, Parameter = $"in {TestTime} seconds", Value = default, Unit = "mbar" };
            testData.TestResultsList.Add(maxAccPressureLoss);

            return testData;
        }
    }
}
