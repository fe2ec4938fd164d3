/*
 * Gets a RalsaRo3000Rev11Device and initializes it unless it already carries a profile. The task
 * then asks the device for its dump files in a temporary directory, zips them and saves the zip
 * under the results folder and under the device data directory. PrepareExecutionAttributes must
 * run before the dump, since it sets the serial and result folder that the zip name and target
 * path use. The outcome is written as OK or Failed into a single status result in a record built
 * by TryGetProtocolInitialTestData, and the quality data store is then saved. The device is
 * deinitialized only if this task initialized it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Generic;

namespace TestCenter.Workflow.Tasks
{
    [TaskName("DeviceDump")]
    public class TcTask_DeviceDump : TcTaskRegistrar
    {
        #region Fields

        private const string TestDescription = "Device Information";
        private string _dataFolder;
        private string _deviceSerial;
        /// <summary>
        /// Dump outcome; null until DeviceDump runs, and FillResults writes no status while null.
        /// </summary>
        private bool? _result;
        /// <summary>
        /// Lamp reset flag, cleared to null whenever the workflow's profile list changes.
        /// </summary>
        protected bool? _lampResetIsRequired;
        private double _resetLampCounterGreaterThanHours;
        /// <summary>
        /// Last profile list seen from the workflow controller, compared by reference to detect a
        /// new list.
        /// </summary>
        private List<TestSpecProfile> _listTestSpecProfiles;

       
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instances of the <see cref="TcTask_DeviceDump"/> class.
        /// </summary>
        public TcTask_DeviceDump()
        {
        }

        #endregion Constructors
      

        #region Methods
        public override TcTaskResult ExecuteOperations()
        {
            // With no such device the task aborts at once, before any status message or
            // initialization.
            var device = GetDevice<RalsaRo3000Rev11Device>();
            if (device== null)
            {
                return TcTaskResult.AbortAndSummaryPage;
            }
           // This flag also decides, in the finally block, whether the device is deinitialized
           // again.
           bool resetToTerminalDevice =  IsInitializedWithProfile(device, null);
            try
            {                                
                if (!resetToTerminalDevice)
                {
                    //Initalize device with PluginProfile if has not been initalized for another spec
                    UILink.ShowStatusMessage("ActionInitializingHwDevice");
                    InitHardware(device);                   
                }

                // Sets _deviceSerial and _dataFolder, which DeviceDump needs for the zip name and
                // its first save location. An exception here is caught below and aborts the task.
                PrepareExecutionAttributes(device);                            
                
                //Device Dump
                UILink.ShowStatusMessage("GetHWDeviceDump");
                // One timestamp is passed in, so the device call and the zip file name share the
                // same time.
                _result = DeviceDump(device, CalrefenDateTime.Now);
                
                //Result
                UILink.ShowStatusMessage("");
                return SaveResult();
            }
            catch (Exception ex)
            {
                LogError(ex.Message, null);
                UILink.ShowUserMessage(ex.Message);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Runs on success and on exception alike; a device that this task did not
                // initialize is left as it was.
                if (!resetToTerminalDevice && device.IsInitialized)
                {
                    device.DeInit();
                }
            }
        }
        private bool DeviceDump(ISpectrometerDevice dev, DateTime dateTime)
        {
            // The temporary directory receives the raw dump files and is removed in the finally
            // block whatever happens.
            var tempDir = FileSystemUtility.CreateTempDirectory("Calrefen.");
            bool res = false;
            try
            {
                List<string> fileNames= new List<string>();
                // The returned flag is overwritten below. Only a non-empty file list plus a
                // reported serial makes the step pass; an empty list or a missing serial makes
                // it fail.
                res = dev.GetDeviceDump(tempDir, dateTime, fileNames, out string deviceSerial);
                if (fileNames.Count > 0)
                {
                    // The name is the serial from PrepareExecutionAttributes, then "_DeviceDump_",
                    // then the time as eight date digits, an underscore and six time digits, then
                    // ".zip". The serial reported by the dump only picks the device data
                    // directory.
                    var uniqueZipFileName = $"{_deviceSerial}_DeviceDump_{dateTime.ToString("yyyyMMdd_HHmmss")}.zip";
                    var zipFile = ZipUtility.GetZipFileAsNamedByteData(uniqueZipFileName, fileNames);
                    // Both save locations need a known device; without a serial nothing is
                    // written and the step fails.
                    if (!string.IsNullOrEmpty(deviceSerial))
                    {
                        //Save the device dump in results/<serialnumber>/DeviceDump directory
                        var dir = Path.Combine(_dataFolder, "DeviceDump");
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        string pathName = Path.Combine(dir, uniqueZipFileName);
                        // The same zip is written twice, first under the results folder and then
                        // under the device data directory.
                        zipFile.Save(pathName);

                        //Save the device dump in the device data directory
                        pathName = Path.Combine(FileSystemUtility.GetDeviceDataDir(deviceSerial), uniqueZipFileName);
                        zipFile.Save(pathName);
                        res = true;
                    }
                    else
                    {
                        LogWarn("Device serial not available");
                        res = false;
                    }
                }
                else
                {
                    LogWarn("Device dump is empty");
                    res = false;
                }

            }
            finally
            {
                // A cleanup failure is only logged, so it neither changes the returned result nor
                // hides an exception from the dump.
                try
                {
                    FileSystemUtility.DeleteCompleteDirectory(tempDir, true);
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                }
            }
            return res;
        }

        #region Reset Data

        /// <summary>
        /// Initialize the properties of testDataBase from a protocol check test block as a start prior to test execution.
        /// </summary>
        /// <param name="testBlock"></param>
        /// <returns></returns>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Parameters for the spec are set up before the record is built from
            // DatabaseIdentifier.
            InitializeParameters(testBlock.SpecName);
            // return the protocoll test data ducument 
            return InitProtocolTestData(TestDescription);
        }
        public override void OnResetData()
        {
            base.OnResetData();
            // Only _result is cleared here; the lamp-reset fields are handled in
            // PrepareExecutionAttributes.
            _result = null;
        }
        #endregion Reset Data

        /// <summary>
        /// Save Result to testData
        /// </summary>
        /// <returns></returns>
        private TcTaskResult SaveResult()
        {
            TcQualityDataStore qds = TcQualityDataStore;
            ITestData testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);

            // A missing store or record aborts; otherwise the task continues whatever the
            // evaluation gave.
            if (qds != null && testData != null)
            {
                UILink.ShowStatusMessage("ActionSaving");

                bool succeeded = FillResults(qds, testData);
                // The store is saved before the dialog, and the dialog appears only for a Passed
                // or Failed status.
                TcCenterTaskBase.SaveQualityDataStore(qds);
                if (succeeded == true)
                {
                    UILink.ShowTestSpecTestData(
                        testData,
                        "Ergebnisse",
                        UserMessageType.Ok);
                }
                return TcTaskResult.Continue;
            }
            return TcTaskResult.AbortAndSummaryPage;
        }
        /// <summary>
        /// Initalize Testdata
        /// </summary>
        /// <param name="key">key to be shown on GUI</param>
        /// <returns></returns>
        private ITestData InitProtocolTestData(string key)
        {
            TestData testDataBase = new TestData()
            {
                Name = key,
                Identifier = DatabaseIdentifier
            };

            // The only result in this record: it is compared for equality with "OK", the value
            // FillResults writes on success.
            StringTestResult testResult2 = new StringTestResult()
            {
                Identifier = DatabaseIdentifier + "_status",
                Name = "Device dump created",
                Nominal = "OK",
                ComparisonOperator = ComparisonOperator.Equal
            };
            testDataBase.TestResultsList.Add(testResult2);

            return testDataBase;
        }
        private CALREFEN.Driver.ISpectralMeasurementUnit PrepareExecutionAttributes(ISpectrometerDevice dev)
        {
            // With a null device or no spectral unit first in the list, measUnit is null and the
            // next line throws. ExecuteOperations catches this and aborts.
            var measUnit = dev?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
            _deviceSerial = SerialNumberModel.GetValueMinLength6(measUnit.DeviceSerial);
            // Developer runs get a result folder specific to the serial; otherwise null is passed
            // and the base method chooses.
            _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);
            var workflowController = GetWorkflowController();
            _resetLampCounterGreaterThanHours = workflowController.ResetLampCounterGreaterThanHours;
            // The profile list is compared by reference, so only a different list object resets
            // the cached lamp-reset flag.
            if (_listTestSpecProfiles != workflowController.DataContext.TestSpecProfiles)
            {
                _listTestSpecProfiles = workflowController.DataContext.TestSpecProfiles;
                _lampResetIsRequired = null;
            }
            return measUnit;
        }

        /// <summary>
        /// fill the results to the test data
        /// </summary>
        /// <param name="testData"></param>
        /// <returns></returns>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            // true gives "OK" and false gives "Failed"; a missing or differently typed result is
            // skipped.
            if (_result !=null)
            {
                StringTestResult testResult2 = qds.GetTestResultByIdentifier(DatabaseIdentifier + "_status", testData) as StringTestResult;
                if (testResult2 != null)
                {
                    testResult2.Value = _result == true ? "OK" : "Failed";
                }
            }


            // Passed or Failed both mean the record was evaluated; SaveResult uses this only to
            // decide whether to show the dialog.
            bool evaluationSucceeded = testData.Status == TestStatus.Passed || testData.Status == TestStatus.Failed;
            return evaluationSucceeded;
        }
        #endregion Methods
    }
}
