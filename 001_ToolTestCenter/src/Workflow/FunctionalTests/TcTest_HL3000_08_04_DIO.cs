/*
 * Checks the digital inputs and outputs of the spectrometer device against an external DIO
 * controller and records one OK/Failed result. The device's output bits are set and cleared one at
 * a time and read back through the controller's digital input channel. The controller's output
 * channel then drives the device's input bits, which are read from the device. Bit positions on
 * the controller come from its configured word bit masks. The device is initialized only if it was
 * not already, and is de-initialized again in the finally block. The outcome is written into the
 * string test result that TryGetProtocolInitialTestData defines.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.TestEquipment;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Linq;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.04")]
    internal class TcTest_HL3000_08_04_DIO : TcTaskRegistrar
    {
        /// <summary>
        /// Written into the quality data string result; OkResult is also that result's nominal
        /// value, so only "OK" matches it.
        /// </summary>
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";

        public TcTest_HL3000_08_04_DIO()
        {
            // Default settle time after each bit change. Each checked bit waits twice, so 4 output
            // bits and 4 input bits at 1000 ms take about 16 seconds of sleeping.
            OutputDelayMs = 1000;
        }

        [TestSpecParam(Name = "OutputDelayMs", Table = "param", DeveloperTestValue = "1000")]
        public int OutputDelayMs { get; set; }

        public override TcTaskResult ExecuteOperations()
        {
            // A missing device that cannot be loaded into the data context ends the task at once,
            // before any hardware is touched.
            if (DataContext.SpectrometerDevice == null && UpdateDataContextWithSpectrometerDevice() == false)
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var spectrometerDevice = DataContext.SpectrometerDevice;

            // Remembered so the finally block de-initializes the device only when this task
            // initialized it.
            var initializedBefore = IsInitializedWithProfile(spectrometerDevice);

            try
            {
                // Stays Failed on every configuration error path below. It becomes OK only when
                // all checks can actually run.
                var result = FailedResult;

                if (initializedBefore == false)
                {
                    UILink.ShowStatusMessage("ActionInitializingHWDevice");
                    InitHardware(spectrometerDevice);
                }

                // Both counts come from each channel's Length, so they are bit counts of one
                // channel, and 0 when no channel of that kind is found.
                var inputChannel = spectrometerDevice.SearchChildren<IDigitalInputChannel>();
                var outputChannel = spectrometerDevice.SearchChildren<IDigitalOutputChannel>();
                var countOfDoChannels = outputChannel?.Length ?? 0;
                var countOfDiChannels = inputChannel?.Length ?? 0;

                // Only the first configured DIO controller is used.
                var dioController = TestCenterApplicationController?.DioControllers.FirstOrDefault();
                if (dioController == null)
                {
                    const string message = "DIONotConfigured";
                    LogError(message.Localize());
                    UILink.ShowUserMessage(message);
                }
                else if (countOfDoChannels > 0 && dioController.DigitalInCfg.Channel == null)
                {
                    // The device's outputs are read back through the controller's digital input
                    // channel, so that channel is only required when the device has output bits.
                    // The same holds for the controller's output channel and the device's inputs.
                    const string message = "DIChannelsNotConfigured";
                    LogError(message.Localize());
                    UILink.ShowUserMessage(message);
                }
                else if (countOfDiChannels > 0 && dioController.DigitalOutCfg.Channel == null)
                {
                    const string message = "DOChannelsNotConfigured";
                    LogError(message.Localize());
                    UILink.ShowUserMessage(message);
                }
                else
                {
                    // A missing config gives an empty mask and so no bit indexes. Device output
                    // bit i is paired with the i-th set bit of the controller's input mask.
                    var outputBits = MaskToIndexArr(dioController.DigitalInCfg?.Values ?? default(WordBitMask));
                    var inputBits = MaskToIndexArr(dioController.DigitalOutCfg?.Values ?? default(WordBitMask));

                    // Example: with input mask bits 0 and 2 set, outputBits is [0, 2]. A device
                    // with 4 output bits then fails here, because only 2 controller bits can be
                    // checked.
                    if (outputBits.Length < countOfDoChannels || inputBits.Length < countOfDiChannels)
                    {
                        const string message = "DIONotEnoughBitsConfigured";
                        LogError(message.Localize());
                        UILink.ShowUserMessage(message);
                    }
                    else
                    {
                        // Set to OK before the loops. Any single wrong read sets it back to
                        // Failed, while the loops still check the remaining bits.
                        result = OkResult;
                        UILink.ShowStatusMessage("CheckDigitalOutput");
                        for (var i = 0; i < countOfDoChannels; i++)
                        {
                            SetOutputChannelBit(outputChannel, i, true);
                            System.Threading.Thread.Sleep(OutputDelayMs);
                            // With outputBits [0, 2], device output bit 1 (i = 1) is expected HIGH
                            // on controller input bit 2.
                            if (GetRalsaRo3000DigitalOut(dioController.DigitalInCfg.Channel, outputBits[i]) == false)
                            {
                                result = FailedResult;
                                LogError($"Digitaler Ausgang {i + 1} wurde nicht erfolgreich HIGH geschalten!");
                            }
                            // Clearing the bit again both tests the LOW state and leaves only one
                            // bit high at a time while the next bit is tested.
                            SetOutputChannelBit(outputChannel, i, false);
                            System.Threading.Thread.Sleep(OutputDelayMs);
                            if (GetRalsaRo3000DigitalOut(dioController.DigitalInCfg.Channel, outputBits[i]) == true)
                            {
                                result = FailedResult;
                                LogError($"Digitaler Ausgang {i + 1} wurde nicht erfolgreich LOW geschalten!");
                            }
                        }

                        UILink.ShowStatusMessage("CheckDigitalInput");
                        for (var i = 0; i < countOfDiChannels; i++)
                        {
                            // The direction is reversed here: the controller's output bit
                            // inputBits[i] drives the signal, and device input bit i must follow
                            // it.
                            SetRalsaRo3000DigitalIn(dioController.DigitalOutCfg.Channel, inputBits[i], true);
                            System.Threading.Thread.Sleep(OutputDelayMs);
                            if (GetOutputChannelBit(inputChannel, i) == false)
                            {
                                result = FailedResult;
                                LogError($"Digitaler Eingang {i + 1} wurde nicht erfolgreich HIGH geschalten!");
                            }

                            SetRalsaRo3000DigitalIn(dioController.DigitalOutCfg.Channel, inputBits[i], false);
                            System.Threading.Thread.Sleep(OutputDelayMs);
                            if (GetOutputChannelBit(inputChannel, i) == true)
                            {
                                result = FailedResult;
                                LogError($"Digitaler Eingang {i + 1} wurde nicht erfolgreich LOW geschalten!");
                            }
                        }
                    }
                }

                // Saving happens even after a configuration error, so the stored result is then
                // Failed.
                var qds = TcQualityDataStore;
                if (qds != null)
                {
                    UILink.ShowStatusMessage("ActionSaving");
                    var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);
                    if (qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) is StringTestResult stringTestResultNominal)
                    {
                        stringTestResultNominal.Value = result;
                    }

                    SaveQualityDataStore(qds);

                    // Failed test data is shown to the user after saving.
                    if (testData.Status == EvraFen.QualityData.TestStatus.Failed)
                    {
                        UILink.ShowTestSpecTestData(testData,
                                                    "Ergebnisse");
                    }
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
                // Also runs after an exception, so a device this task initialized is always
                // de-initialized.
                if (initializedBefore == false && spectrometerDevice.IsInitialized)
                {
                    spectrometerDevice.DeInit();
                }
            }

            return TcTaskResult.Continue;
        }

        private static void SetRalsaRo3000DigitalIn(IDigitalOutputChannel channel, int bit, bool value)
        {
            SetOutputChannelBit(channel, bit, value);
        }

        private static bool GetRalsaRo3000DigitalOut(IDigitalInputChannel channel, int bit)
        {
            return GetOutputChannelBit(channel, bit);
        }

        private static void SetOutputChannelBit(IDigitalOutputChannel channel, int bit, bool value)
        {
            // Only the given bit is marked in Mask, and its level is set in Value. Every other
            // index stays unmarked in a buffer sized to the channel's Length.
            var memory = new DigitalArgument(channel.Length)
            {
                Mask = {[bit] = true},
                Value = {[bit] = value}
            };
            channel.Write(memory);
        }

        private static bool GetOutputChannelBit(IDigitalInputChannel channel, int bit)
        {
            // Reads the whole channel and returns the single bit at the given index.
            var memory = channel.Read();

            return memory.Data.Value[bit];
        }

        /// <summary>
        /// Returns the positions of the set bits in the lowest 16 bits, in ascending order.
        /// Example: a mask value of 0x0005 gives [0, 2], and 0 gives an empty array.
        /// </summary>
        private static int[] MaskToIndexArr(WordBitMask mask)
        {
            var resultList = new System.Collections.Generic.List<int>();

            var bitMask = 1;
            for (var i = 0; i < 16; i++)
            {
                if (((int)mask & bitMask) != 0)
                {
                    resultList.Add(i);
                }

                bitMask <<= 1;
            }

            return resultList.ToArray();
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // One test block holding one string result with the "OK" nominal, found later through
            // DatabaseIdentifier.
            var testData = new TestData { Name = "DIO test", Identifier = DatabaseIdentifier };

            var nominalStringTestResult = new StringTestResult
                                          {
                                              Identifier = DatabaseIdentifier,
                                              Name = "Digital I/O check",
                                              ComparisonOperator = ComparisonOperator.Equal,
                                              DecimalPlaces = null,
                                              Nominal = OkResult,
                                              Parameter = null,
                                              Value = null,
                                              Unit = null
                                          };

            testData.TestResultsList.Add(nominalStringTestResult);

            return testData;
        }
    }
}
