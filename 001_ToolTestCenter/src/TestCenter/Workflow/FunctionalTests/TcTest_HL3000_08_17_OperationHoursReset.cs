/*
 * Resets the operating-hours counters of the spectrometer's filter platine and of its internal
 * continuous lamp through direct TCP commands. Each counter is read, logged, set to zero and read
 * back, and a read-back value other than zero marks the result "Failed". A command that reports
 * failure throws, which aborts the task. An initialized device is deinitialized before the
 * commands run and reinitialized in the finally block. The resulting string is saved into the
 * StringTestResult that TryGetProtocolInitialTestData registers.
 */
using System;
using CALREFEN;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Driver.Spectrometer.Frames;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Generic;

namespace TestCenter.Workflow.FunctionalTests
{
    /// <summary>
    /// Resets the device and lamp operation hours.
    /// Reads the device and lamp operation hours, e.g. after factory global compensation calibration, and resets the values to 0.
    /// </summary>
    [TaskName("HL-08.17")]
    class TcTest_HL3000_08_17_OperationHoursReset : TcTaskRegistrar
    {
        private const string OkResult = "OK";
        private const string FailedResult = "Failed";
        /// <summary>
        /// Null until the task runs; set to "" at the start of a run, set to "Failed" by either
        /// reset method, and set to "OK" at the end if neither reset failed.
        /// </summary>
        private string? _result;

        public TcTest_HL3000_08_17_OperationHoursReset()
        {
        }

        public override TcTaskResult ExecuteOperations()
        {
            // If the data context has no spectrometer yet, one lookup is tried; if that also
            // fails, the task aborts.
            if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice())
                return TcTaskResult.AbortAndSummaryPage;

            var device = DataContext.SpectrometerDevice;
            var wasInitialized = IsInitializedWithProfile(device!);

            try
            {
                if (wasInitialized)
                {
                    UILink.ShowStatusMessage("ActionDeInitializingHwDevice");
                    // The driver is deinitialized before the raw TCP commands run; the finally
                    // block reinitializes it only if it was initialized at the start.
                    device!.DeInit();
                }

                // The empty string marks "no failure yet", so the check below can tell whether
                // either reset set "Failed".
                _result = "";

                UILink.ShowStatusMessage("ResetOperationHours");

                // The device counter is reset first; if its commands throw, the lamp reset is
                // never reached.
                DeviceOperatingHoursReset(device!.DeviceAddress);
                LampOperatingHoursReset(device);

                if (_result != FailedResult)
                {
                    _result = OkResult;
                }

                // The task returns Continue for both "OK" and "Failed"; only an exception aborts
                // it.
                SaveResult();
            }
            catch (Exception e)
            {
                LogError(e);
                UILink.ShowUserMessage(e.Message, string.Empty, UserMessageType.Ok);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                if (wasInitialized)
                {
                    // reinitialize Device
                    UILink.ShowStatusMessage("ActionInit");
                    // Reinitialization also runs after an exception, so the device is left in the
                    // same state as at the start.
                    InitHardware(device!);
                }
            }

            return TcTaskResult.Continue;
        }

        private void SaveResult()
        {
            var qgs = TcQualityDataStore;
            if (qgs != null)
            {
                UILink.ShowStatusMessage("ActionSaving");

                var testData = qgs.GetTestDataByIdentifier(DatabaseIdentifier);
                if (qgs.GetTestResultByIdentifier(DatabaseIdentifier, testData) is StringTestResult result)
                    result.Value = _result;

                SaveQualityDataStore(qgs);

                // The test data is shown in the UI only when it passed.
                if (testData.Status == TestStatus.Passed)
                {
                    UILink.ShowTestSpecTestData(testData);
                }
            }
        }

        private void LampOperatingHoursReset(ISpectrometerDevice device)
        {
            var service = new TcpDeviceComService();
            // The lamp is found among the device's children, and its frame child supplies the
            // destination address for the command.
            var lamp = device.SearchChildren<CenSpectrometerContinuousLampIntern>();
            var destAddress = lamp.SearchChildren<CenFrameBase>().DestinationAddress;

            var q = new LampPowerOnTimeCmd
            {
                DestAddr = destAddress,
                DeviceId = lamp.DeviceId,
                IsSetCmd = true,
            };

            // The lamp is reached on port 5200 and the device counter on port 5201, both at the
            // device's address.
            service.Open(device.DeviceAddress, 5200);
            ExecuteCmd(service, q);

            LogInfo($"Operating Hours (Lamp): {q.PowerOnTimeInHour} (Start)");

            q.PowerOnTimeInHour = 0;

            // Writes zero, then reads the counter back so the check below tests what the lamp
            // actually stores.
            ExecuteCmd(service, q, true);
            ExecuteCmd(service, q);

            LogInfo($"Operating Hours (Lamp): {q.PowerOnTimeInHour} (End)");

            service.Close();

            // A counter that is not zero after the reset marks the whole task as failed.
            if (q.PowerOnTimeInHour != 0)
            {
                _result = FailedResult;
            }
        }

        private void DeviceOperatingHoursReset(string connectionString)
        {
            var service = new TcpDeviceComService();

            // The device counter is addressed at a fixed destination, using the filter platine
            // type as the device id.
            var q = new JdfPowerOnTimeCmd
            {
                DestAddr = 0x80,
                DeviceId = (byte)CenPlatineType.FilterPlatine,
            };

            service.Open(connectionString, 5201);
            ExecuteCmd(service, q);

            LogInfo($"Operating Hours (Device): {q.PowerOnTime} (Start)");

            q.PowerOnTime = 0;

            // Same sequence as for the lamp: write zero, then read back to confirm.
            ExecuteCmd(service, q, true);
            ExecuteCmd(service, q);

            LogInfo($"Operating Hours (Device): {q.PowerOnTime} (End)");

            service.Close();

            if (q.PowerOnTime != 0)
            {
                _result = FailedResult;
            }
        }

        /// <summary>
        /// IsSetCmd is set on every call, false for a read and true for a write, so the value set
        /// when a command is created is always replaced. A failed command throws an Exception with
        /// no message, which ExecuteOperations catches and shows to the operator.
        /// </summary>
        private static void ExecuteCmd(IDeviceComService service, IDeviceCmd cmd, bool isSetCmd = false)
        {
            cmd.IsSetCmd = isSetCmd;
            if (!service.ExecuteCmd(cmd))
                throw new Exception();
        }

        // Zusätzlich zu den auf den Testdaten basierten Daten, können hier initiale TestResults erzeugt
        // und im Protokoll registiert werden.
        public override ITestData TryGetProtocolInitialTestData(Tool.TestCenter.Tests.ProtocolCheck.TestBlockInfo testBlock)
        {
            // The protocol entry starts with nominal "OK" and no value; SaveResult later stores
            // "OK" or "Failed" in it.
            InitializeParameters(testBlock.SpecName);

            var testData = new TestData
            {
                Name = "Operation Hours Reset",
                Identifier = DatabaseIdentifier
            };

            var result = new StringTestResult
            {
                Identifier = DatabaseIdentifier,
                Name = "Is successful",
                ComparisonOperator = ComparisonOperator.Undefined,
                DecimalPlaces = null,
                Nominal = OkResult,
                Parameter = null,
                Value = null,
                Unit = null
            };
            testData.TestResultsList.Add(result);

            return testData;
        }
    }
}
