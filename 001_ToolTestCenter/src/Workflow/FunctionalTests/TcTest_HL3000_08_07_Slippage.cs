/*
 * Measures slippage of the spectrometer's revolver multiplexer motor. The motor is driven back and
 * forth many times, then stepped through a range of targets, and the largest gap between target
 * and reported increment is recorded. The device is initialized only if it was not already, and
 * de-initialized in the finally block if this task did it. The maximum deviation is stored in a
 * double test result with a limit of 10 steps. When no motor child is found, the task only shows a
 * warning and continues without saving.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Threading;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.07")]
    internal class TcTest_HL3000_08_07_Slippage : TcTaskRegistrar
    {
        public TcTest_HL3000_08_07_Slippage()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            if (DataContext.SpectrometerDevice == null && UpdateDataContextWithSpectrometerDevice() == false)
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var spectrometerDevice = DataContext.SpectrometerDevice;

            // Controls whether the finally block de-initializes the device.
            var initializedBefore = IsInitializedWithProfile(spectrometerDevice);

            try
            {
                if (initializedBefore == false)
                {
                    UILink.ShowStatusMessage("ActionInit");
                    InitHardware(spectrometerDevice);
                }

                var motor = spectrometerDevice.SearchChildren<CenSpectrometerRevolverMultiplexerOss>();

                if (motor != null)
                {
                    UILink.ShowStatusMessage("PrepareSlippage");
                    // 100 round trips between increments 2000 and 1500 before the deviation check.
                    for (var i = 0; i < 100; i++)
                    {
                        Drive(motor, 2000);
                        Drive(motor, 1500);
                    }

                    UILink.ShowStatusMessage("CheckDeviation");
                    var maxDeviation = 0;
                    // The targets are 100, 95, … down to -95. That is 40 positions, with -100
                    // excluded by the strict comparison.
                    for (var target = 100; target > -100; target -= 5)
                    {
                        Drive(motor, target);
                        var incrementCount = motor.GetCurrentIncrement();
                        LogInfo($"Getting current increment from motor '{motor.Name}': {incrementCount}");

                        // Example: a target of 50 with a reported 47 gives a deviation of 3. Only
                        // the largest value over all targets is kept.
                        var deviation = Math.Abs(target - incrementCount);
                        if (deviation > maxDeviation)
                        {
                            maxDeviation = deviation;
                        }
                    }

                    var qds = TcQualityDataStore;
                    if (qds != null)
                    {
                        UILink.ShowStatusMessage("ActionSaving");
                        var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);
                        // The result is looked up by the literal "HL-08.07", not by
                        // DatabaseIdentifier.
                        if (qds.GetTestResultByIdentifier("HL-08.07", testData) is DoubleTestResult
                            incrementDeviationResult)
                        {
                            incrementDeviationResult.Value = maxDeviation;
                        }

                        SaveQualityDataStore(qds);

                        if (testData.Status == EvraFen.QualityData.TestStatus.Failed)
                        {
                            UILink.ShowTestSpecTestData(testData,
                                                        "Ergebnisse");
                        }
                    }
                }
                else
                {
                    // Without a motor nothing is measured or saved. The message stays visible for
                    // 2 seconds, and the task returns Continue.
                    const string message = "NoMotorConfigured";
                    LogWarn(message);
                    UILink.ShowStatusMessage(message, false);
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                if (initializedBefore == false && spectrometerDevice.IsInitialized)
                {
                    spectrometerDevice.DeInit();
                }
            }

            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Drives synchronously, so the increment read after each call reflects the finished move.
        /// </summary>
        private static void Drive(CenSpectrometerRevolverMultiplexerOss motor, int increment)
        {
            motor.DriveToIncrementSync(increment);
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            var testData = new TestData { Name = "Slippage test", Identifier = DatabaseIdentifier };

            // Maximum comparison with nominal 10: a deviation above 10 steps fails the test.
            var incrementDeviation = new DoubleTestResult
                                     {
                                         Identifier = DatabaseIdentifier,
                                         Name = "Increment deviation",
                                         ComparisonOperator = ComparisonOperator.Maximum,
                                         DecimalPlaces = null,
                                         Nominal = 10,
                                         Parameter = "max",
                                         Value = null,
                                         Unit = "steps"
                                     };

            testData.TestResultsList.Add(incrementDeviation);

            return testData;
        }
    }
}
