/*
 * Checks the CAN link of the device by restarting a remote service and then waiting for a
 * sensor-startup message on a PCAN channel. The device is de-initialized first. A system control
 * client stops the named service, polls until it reports Stopped, and starts it again. A
 * background thread reads CAN frames, rebuilds them into the byte layout that the message factory
 * parses, and signals an event when the controller's Type10 message reports SensorStartup. The
 * main thread waits on that event with a timeout, stores the handshake flag as OK or Failed, and
 * repeats everything while saving returns Retry.
 */
using RalsaRo.CAN.Data;
using RalsaRo.CAN.Messages;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN.Driver;
using Peak.Can.Basic;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Tasks;
using Update.SystemControlApi;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.05")]
    internal class TcTest_HL3000_08_05_CAN : TcTaskRegistrar
    {
        private const string RalsaRoServiceName = "ZENLELIO RalsaRo Service";
        /// <summary>
        /// Passed cast to ushort as the PCAN channel handle for Initialize, Read and Uninitialize.
        /// </summary>
        private const byte Channel = 0x51;

        /// <summary>
        /// Maximum wait for the startup message after the service restart.
        /// </summary>
        private const int TimeoutMs = 60_000;

        /// <summary>
        /// Shared with the receive thread, which stops once it sees this flag false after a frame.
        /// </summary>
        private bool _receive;
        private bool _handShake;

        /// <summary>
        /// Static, so every instance's message factory uses the same configuration.
        /// </summary>
        private static readonly MessageFactoryConfiguration _config = new()
                                                                      {
                                                                          ControllerMessagePGN = new HexByteArray(0xEFB0)
                                                                      };

        private readonly MessageFactory _messageFactory = new(_config);
        /// <summary>
        /// Auto-reset: one Set releases exactly one WaitOne, which is the single wait in each
        /// attempt.
        /// </summary>
        private readonly AutoResetEvent _handShakeDone = new(false);

        public TcTest_HL3000_08_05_CAN()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            if (DataContext.SpectrometerDevice == null && UpdateDataContextWithSpectrometerDevice(false) == false)
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var spectrometerDevice = DataContext.SpectrometerDevice;
            // The device is de-initialized and never re-initialized by this task.
            if (spectrometerDevice.IsInitialized)
            {
                spectrometerDevice.DeInit();
            }

            try
            {
                var taskResult = TcTaskResult.Unknown;
                // Each iteration is a full attempt: service restart, PCAN init, wait and save.
                do
                {
                    UILink.ShowStatusMessage("CheckCanHL3000");
                    string errorLocString = null;
                    var errorDisplayType = ErrorDisplayType.Error;

                    OnResetData();

                    // Falls back to a fixed default address when the device has no DeviceAddress.
                    using (var client =
                           new SystemControlNetworkClient(spectrometerDevice.DeviceAddress ?? "192.168.0.100"))
                    {
                        ISystemControl sysProxy = client;

                        // Wenn der Dienst läuft wird der Dienst gestoppt..
                        if (sysProxy.GetServiceStatus(RalsaRoServiceName) != ServiceControllerStatus.Stopped)
                        {
                            sysProxy.StopService(RalsaRoServiceName);
                            var counter = 0;
                            // Waits at most about 79 seconds for the stop, then requests the start
                            // whether or not the service has stopped.
                            while (++counter < 80 &&
                                   sysProxy.GetServiceStatus(RalsaRoServiceName) != ServiceControllerStatus.Stopped)
                            {
                                Thread.Sleep(1000);
                            }
                        }

                        // ..und erneut gestartet
                        sysProxy.StartService(RalsaRoServiceName);
                    }

                    // 250 kbit/s.
                    PCANBasic.Initialize((ushort)Channel, TPCANBaudrate.PCAN_BAUD_250K);

                    _receive = true;
                    var receiveThread = new Thread(ReceiveThread);
                    receiveThread.Start();

                    // True only if the receive thread saw the startup message within 60 seconds.
                    // This value alone decides OK or Failed.
                    _handShake = _handShakeDone.WaitOne(TimeoutMs);
                    if (_handShake == false)
                    {
                        // On timeout the flag is cleared and the thread is joined. On success the
                        // thread clears the flag itself and ends without a join.
                        _receive = false;
                        receiveThread.Join();
                    }

                    UILink.ShowStatusMessage("ActionSaving");
                    // The user's choice in ShowAndSaveResult can return Retry and restart the
                    // loop.
                    taskResult = SaveResult(errorLocString, errorDisplayType);
                } while (taskResult == TcTaskResult.Retry);

                return taskResult;
            }
            catch (Exception ex)
            {
                // After an exception the task still returns Continue rather than aborting.
                LogError(ex);
                UILink.ShowUserMessage(ex.Message);
            }
            finally
            {
                PCANBasic.Uninitialize((ushort)Channel);
            }

            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Runs until _receive is false. A successful handshake clears it here, and a timeout
        /// clears it in ExecuteOperations.
        /// </summary>
        private void ReceiveThread()
        {
            TPCANMsg message;
            TPCANTimestamp stamp;
            do
            {
                if (PCANBasic.Read((ushort)Channel, out message, out stamp) != TPCANStatus.PCAN_ERROR_OK)
                {
                    // In a do-while, continue jumps to the while check, so a failed or empty read
                    // simply polls again.
                    continue;
                }

                // The ID bytes are reversed so the most significant byte comes first on a
                // little-endian machine. Example: ID 0x01020304 with LEN 8 gives 01 02 03 04, then
                // 00 00, then 8 data bytes, 14 bytes in all.
                var pgn = BitConverter.GetBytes(message.ID).Reverse().ToArray();
                var parsedMessage = new byte[pgn.Length + 2 + message.LEN];
                Array.Copy(pgn, 0, parsedMessage, 0, pgn.Length);
                parsedMessage[pgn.Length] = 0x00;
                parsedMessage[pgn.Length + 1] = 0x00;
                Array.Copy(message.DATA, 0, parsedMessage, pgn.Length + 2, message.LEN);

                var receivedCanMessage = _messageFactory.CreateMessage(parsedMessage);
                // Only a Type10 message from the controller with SensorStartup set counts. Every
                // other frame is ignored.
                if (receivedCanMessage.Source != CanMessage.DeviceId.Controller ||
                    receivedCanMessage is not RalsaRoCANMessage {Type: RalsaRoMessageType.Type10} hlMessage ||
                    hlMessage.Message is not MessageType10 { SensorStartup: true })
                {
                    continue;
                }

                // Releases the waiting main thread. Clearing _receive ends this loop after the
                // current frame.
                _handShakeDone.Set();
                _receive = false;
            } while (_receive);
        }

        private TcTaskResult SaveResult(string errorLocString = null,
                                        ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            const bool calledFromMeasurement = true;

            var qds = TcQualityDataStore;
            var testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);
            var result = FillResults(qds, testData);

            return ShowAndSaveResult(qds, testData, result, UILink, false, calledFromMeasurement,
                                     errorLocString, errorDisplayType);
        }

        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            if (qds.GetTestResultByIdentifier(DatabaseIdentifier, testData) is StringTestResult stringTestResultNominal)
            {
                // Writes OK or Failed from the handshake flag into the string result found by
                // DatabaseIdentifier.
                stringTestResultNominal.Value = _handShake ? "OK" : "Failed";
            }

            // Whether the test passed.
            return testData.Status is TestStatus.Passed;
        }

        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Parameters are loaded from the spec before the test data is built.
            InitializeParameters(testBlock.SpecName);
            var testData = new TestData { Name = "CAN test", Identifier = DatabaseIdentifier };

            var nominalStringTestResult = new StringTestResult
                                          {
                                              Identifier = DatabaseIdentifier,
                                              Name = "CAN connection check",
                                              ComparisonOperator = ComparisonOperator.Equal,
                                              DecimalPlaces = null,
                                              Nominal = "OK",
                                              Parameter = null,
                                              Value = null,
                                              Unit = null
                                          };

            testData.TestResultsList.Add(nominalStringTestResult);

            return testData;
        }
    }
}
