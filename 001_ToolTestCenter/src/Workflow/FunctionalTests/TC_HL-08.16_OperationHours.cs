/*
 * Reads the device and lamp operating times through the remote API client, rounds them to whole
 * hours and checks each against a maximum from the test specification. If the device was
 * initialized with a profile, ExecuteOperations deinitializes it first and the finally block
 * initializes it again. SaveResult writes the two integer fields into results found by the _device
 * and _lamp suffixes. TryGetProtocolInitialTestData creates those results with the same suffixes.
 */
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Parameter;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;

#pragma warning disable IDE1006 // Naming Styles
namespace Tool.TestCenter.Workflow.FunctionalTests
{
    [TaskName("HL-08.16")]
    class TcTest_HL3000_08_16_OperationHours : TcTaskRegistrar
    {
        /// <summary>
        /// Whole-hour counts from the current query; SaveResult reads them, so it runs only after
        /// both are set.
        /// </summary>
        private int _operationHoursDevice;
        private int _operationHoursLamp;

        /// <summary>
        /// Only Max of each range is used, as the nominal of an at-most comparison.
        /// </summary>
        [TestSpecParamRangeSet("Device_Hours")]
        public ParamDoubleRangeSet MaxDeviceHours { get; set; }

        [TestSpecParamRangeSet("Lamp_Hours")]
        public ParamDoubleRangeSet MaxLampHours { get; set; }
         
        public TcTest_HL3000_08_16_OperationHours() { }

        public override TcTaskResult ExecuteOperations()
        {
            if (DataContext.SpectrometerDevice == null && !UpdateDataContextWithSpectrometerDevice(false))
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            var device = DataContext.SpectrometerDevice;

            bool wasInitialized = IsInitializedWithProfile(device);
            try
            {
                // Closes the session before the remote client connects; the finally re-initializes
                // it.
                if (wasInitialized)
                {
                    UILink.ShowStatusMessage("ActionDeInitializingHwDevice");
                    device.DeInit();
                }

                UILink.ShowStatusMessage("GetOperationHours");

                using (var client = new RalsaRo.Interface.Remote_v1.RalsaRoAPIClient(device.DeviceAddress ?? "192.168.0.100"))
                {
                    RalsaRo.Interface.Remote_v1.IRalsaRoAPI devInfo = client;

                    // Convert.ToInt32 rounds TotalHours to the nearest integer with ties to even,
                    // e.g. 1234.5 h gives 1234 and 1235.5 h gives 1236; a value outside the int
                    // range throws OverflowException and aborts.
                    _operationHoursDevice = Convert.ToInt32(devInfo.GetDeviceOperatingTime().TotalHours);
                    LogInfo($"Operating hours (Device): {_operationHoursDevice}");

                    _operationHoursLamp = Convert.ToInt32(devInfo.GetLampOperatingTime().TotalHours);
                    LogInfo($"Operating hours (Lamp): {_operationHoursLamp}");
                }

                // Saving sits inside the try, so a failure while writing the store also aborts and
                // still reaches the finally.
                SaveResult();
            }
            catch (Exception ex)
            {
                LogError(ex);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok, null, 0, null, null);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Runs after the abort return too; an exception from InitHardware here is not
                // caught by the catch above and leaves the method.
                if (wasInitialized)
                {
                    UILink.ShowStatusMessage("ActionInit");
                    InitHardware(device);
                }
            }

           
            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Without a quality store nothing is written, and the task still continues.
        /// </summary>
        private void SaveResult()
        {
            // Save results to qdb file
            var qualityStore = TcQualityDataStore;
            if (qualityStore != null)
            {
                UILink.ShowStatusMessage("ActionSaving");

                // Get TestData
                var testData = qualityStore.GetTestDataByIdentifier(DatabaseIdentifier);

                var deviceHoursTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier + "_device", testData) as DoubleTestResult;
                if (deviceHoursTestResult != null)
                {
                    // The cast only widens the stored whole hours; the fractional part was already
                    // dropped by the rounding above.
                    deviceHoursTestResult.Value = (double)_operationHoursDevice;
                }

                var lampHoursTestResult = qualityStore.GetTestResultByIdentifier(DatabaseIdentifier + "_lamp", testData) as DoubleTestResult;
                if (lampHoursTestResult != null)
                {
                    lampHoursTestResult.Value = (double)_operationHoursLamp;
                }

                // Save file
                SaveQualityDataStore(qualityStore);
                // Show it
                if (testData.Status == TestStatus.Failed)
                {
                    UILink.ShowTestSpecTestData(testData, "Ergebnisse");
                }
            }
        }

        /// <summary>
        /// Creates the two results that SaveResult looks up by suffix. Each passes when the stored
        /// hours are at most the spec maximum and is shown with no decimals, e.g. a maximum of
        /// 20000 passes 20000 and fails 20001.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);

            var testData = new TestData
            {
                Name = "Operation Hours",
                Identifier = DatabaseIdentifier
            };

            var resultMaxDeviceHours = new DoubleTestResult
            {
                Identifier = DatabaseIdentifier + "_device",
                Name = "Device",
                ComparisonOperator = ComparisonOperator.SmallerThanOrEqualTo,
                DecimalPlaces = 0,
                Nominal = MaxDeviceHours.Max,
                Parameter = "max",
                Value = null,
                Unit = "h"
            };
            testData.TestResultsList.Add(resultMaxDeviceHours);

            var resultMaxLampHours = new DoubleTestResult
            {
                Identifier = DatabaseIdentifier + "_lamp",
                Name = "Lamp",
                ComparisonOperator = ComparisonOperator.SmallerThanOrEqualTo,
                DecimalPlaces = 0,
                Nominal = MaxLampHours.Max,
                Parameter = "max",
                Value = null,
                Unit = "h"
            };
            testData.TestResultsList.Add(resultMaxLampHours);

            return testData;
        }
    }
}
