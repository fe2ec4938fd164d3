/*
 * Warms up a spectrometer module and checks that its temperature settles between a minimum and a
 * maximum, storing one temperature value in the quality data store. ExecuteOperations initializes
 * the device if needed, switches the module to dark measurements and reads each selected spectral
 * channel's temperature every 5 s for up to 10 minutes. Three consecutive readings with all
 * channels in range end the warm-up, while the third reading above the maximum aborts. Either way
 * _temperatureModule holds the value that SaveResult writes into both results built by
 * TryGetProtocolInitialTestData. The finally block restores unit parameters, releases a device
 * this call initialized and moves the filter changer to its open position.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Generic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using EvraFen.QualityData;
using CALREFEN.Common.Data;

namespace Tool.TestCenter.Workflow.FunctionalTests
{
    /// <inheritdoc />
    [TaskName("ModTempCheck")]
    internal class TcTest_Temperature : TcTaskRegistrar
    {
        /// <summary>
        /// Gets or sets the maximal accepted module temperature.
        /// </summary>
        [TestSpecParam(Name = "Temp_Mod", Table = "max", DeveloperTestValue = 70)]
        public double ModuleTemperatureMax { get; set; }

        /// <summary>
        /// Gets or sets the minimal accepted module temperature.
        /// </summary>
        [TestSpecParam(Name = "Temp_Mod", Table = "min", DeveloperTestValue = 50)]
        public double ModuleTemperatureMin { get; set; }

        /// <summary>
        /// Turned into the loop's end time; with 10 the loop stops after about 600 s unless it
        /// passes, aborts or the user cancels earlier.
        /// </summary>
        private readonly double _timeMax = 10; // Minuten: 10 minutes is max warmup time

        /// <summary>
        /// The single value stored for both limits: the violating extreme of the latest
        /// out-of-range reading, or the maximum of the passing reading; null if no reading
        /// completed.
        /// </summary>
        private double? _temperatureModule;

        /// <inheritdoc />
        public override TcTaskResult ExecuteOperations()
        {
            // Reset so a value from an earlier run is never saved for this one.
            _temperatureModule = null;

            var device = GetDevice<RalsaRo3000Rev11Device>();
            // Without the device the task aborts at once and saves nothing.
            if (device == null)
                return TcTaskResult.AbortAndSummaryPage;

            // When the device was already initialized, this run neither initializes nor
            // deinitializes it, so it stays initialized afterwards.
            var preInit = IsInitializedWithProfile(device);
            // If the first unit is not an ISpectralMeasurementUnit this is null, and the
            // GetUnitParameter call below throws into the catch.
            var spectrometerModule = device?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
            UnitParameter? unitParameters = default;

            try
            {
                if (!preInit)
                {
                    UILink.ShowStatusMessage("ActionInit", true);
                    InitHardware(device);
                }

                // Kept so the finally block can restore the unit after the compensation, result
                // mode and behaviour changes below.
                unitParameters = spectrometerModule.GetUnitParameter();

                // Set Module parameters
                spectrometerModule.RequestedCompensations = ModuleCompensationFlags.None;
                spectrometerModule.ResultMode = ModuleResultFlags.None;

                // Where FastDark is offered it is applied and one read taken; canFast also decides
                // in the loop whether Barrier channels are skipped, although the behaviour is then
                // replaced by DarkMeasurementBehaviour.
                var canFast = spectrometerModule.AvailableOperationBehavior.Contains(SpectralOperationBehavior.FastDark);
                if (canFast)
                {
                    spectrometerModule.OperationBehaviour = SpectralOperationBehavior.FastDark;
                    spectrometerModule.ApplyParameter();
                    spectrometerModule.Read();
                }

                // Check if result mode is set on NIRS devices, e.g. that data for spectral and/or molecular channel are around
                bool usingMolecularChannel = spectrometerModule.SupportResultValuesFor(SpectralMeasurementChannelType.Molecular) > 0;

                // Find single spectral channel indices to implement multithreaded DC correction by distributing measurements over the channels and taking the mean dark current and temperature of all for storing in the quality database
                var ssIndices = TcHardwareDeviceManager.GetSsIndices(spectrometerModule, usingMolecularChannel ? SpectralMeasurementChannelType.Molecular : SpectralMeasurementChannelType.Transmission);

                // Use always noise dark (dc) for measurement.
                spectrometerModule.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                spectrometerModule.ApplyParameter();

                // Warming up module
                var timeSpan = TimeSpan.FromMinutes(_timeMax);
                var dtStartProgress = DateTime.Now;
                var dtEndProgress = dtStartProgress + timeSpan;
                var userAbort = false;

                bool restartProgress = true;

                DateTime dtMeasurement;
                // Counts consecutive in-range readings and is reset by any reading out of range.
                int limitReachedMax = 0;
                // Nothing resets this, so three readings above the maximum anywhere in the warm-up
                // abort, not only three in a row.
                int overheatedCount = 0;
                int overheatedCountMax = 3;
                int consecutiveCount = 3;

                do
                {
                    dtMeasurement = DateTime.Now;

                    // One Read per pass; each selected channel's temperature is found by matching
                    // the data's SourceID to the source's UniqueID.
                    var channelDatas = spectrometerModule.Read().GetSpectralChannelDataArray();
                    var temperatures = new List<double>();
                    for (var ssIdiesIndex = 0; ssIdiesIndex < ssIndices.Length; ssIdiesIndex++)
                    {
                        var ssSource = spectrometerModule.SpectrumSources[ssIndices[ssIdiesIndex]];
                        if (canFast && ssSource.SpectralType == SpectralMeasurementChannelType.Barrier) // Barrier channels temperatures cannot be used in fast mode
                            continue;

                        var destGuid = ssSource.UniqueID;
                        var temperature = channelDatas.Where(x => x.SourceID == destGuid).Select(y => y.Data).FirstOrDefault()?.ExtendedInfo?.DeviceTemperature;
                        // A channel without a temperature ends the warm-up through the catch,
                        // which only logs; the value saved is whatever earlier readings left.
                        if (temperature == null)
                            throw new Exception($"Could not extract temperature value from measurement result for {ssSource.Name}!");

                        temperatures.Add(temperature.Value);
                    }

                    TimeSpan timeProgress = (dtMeasurement - dtStartProgress);
                    // Percentage of the warm-up window, e.g. 150 s of 600 s gives 25.
                    double progress = timeProgress.TotalSeconds * 100.0 / timeSpan.TotalSeconds;

                    string temps = String.Join(" / ", temperatures.Select(x => x.ToString("F2", CultureInfo.InvariantCulture)));
                    // Minutes include whole hours, so 125 s prints as 02:05.
                    LogInfo($"Temperature after {timeProgress.Hours * 60 + timeProgress.Minutes:D2}:{timeProgress.Seconds:D2} minutes: {temps} °C");

                    // Max abort criteria
                    var tmax = temperatures.Max();
                    var tmin = temperatures.Min();

                    if (tmax > ModuleTemperatureMax)
                    {
                        overheatedCount++;

                        // The return stays inside try, so the finally block still restores the
                        // module and moves the filter changer after this abort.
                        if (overheatedCount >= overheatedCountMax)
                        {
                            var val = new string[] { overheatedCountMax.ToString(), ModuleTemperatureMax.ToString("F2", CultureInfo.InvariantCulture) };

                            var message = "WarmupInfo{0}{1}";
                            LogError(String.Format(message.Localize(), val));
                            UILink.ShowUserMessage("WarmupSwitchOff", String.Empty, message, UserMessageType.Ok, infoSmallerHeightParams: val);
                            _temperatureModule = tmax;
                            SaveResult();
                            return TcTaskResult.AbortAndSummaryPage;
                        }
                    }

                    // Consecutive needed for pass
                    if (tmin >= ModuleTemperatureMin && tmax <= ModuleTemperatureMax)
                        limitReachedMax++;
                    else
                    {
                        limitReachedMax = 0;
                        _temperatureModule = tmax > ModuleTemperatureMax ? tmax : tmin;
                    }

                    if (limitReachedMax >= consecutiveCount)
                    {
                        LogInfo($"Temperature {limitReachedMax}x in range" +
                                $" {ModuleTemperatureMin.ToString("F2", CultureInfo.InvariantCulture)} ..." +
                                $" {ModuleTemperatureMax.ToString("F2", CultureInfo.InvariantCulture)} °C consecutively");
                        // With 5 s between readings, the earliest pass comes on the third reading,
                        // about 10 s after the first.
                        _temperatureModule = tmax;  // Remember max temp for setting in DB.
                        break;
                    }

                    const string progressTitle = "WarmupTitle{0}";
                    TimeSpan timeRemaining = (dtEndProgress - dtMeasurement);
                    var progressSubTitle = $"{timeRemaining.Hours * 60 + timeRemaining.Minutes:D2}:{timeRemaining.Seconds:D2}";

                    var vParamsStatus = new string[] { progressSubTitle, limitReachedMax.ToString(), ModuleTemperatureMin.ToString("F1", CultureInfo.InvariantCulture), ModuleTemperatureMax.ToString("F1", CultureInfo.InvariantCulture) };

                    const string status = "WarmupStatus{0}{1}{2}{3}";
                    // A false return means the user cancelled; restartProgress is true only on the
                    // first call.
                    userAbort = !UILink.ShowProgressMessage(status, progress, restartProgress, progressTitle, titleFontSize: 25, true, vParamsStatus, titleParameters: temps);

                    Thread.Sleep(5000);
                    restartProgress = false;
                }
                while (!userAbort && dtMeasurement < dtEndProgress);

                // A cancelled warm-up still reaches SaveResult with the value of the last
                // out-of-range reading, or null.
                if (userAbort)
                {
                    UILink.ShowStatusMessage("ActionUserAbort");
                    LogWarn($"Temperature test was aborted by user");
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; execution goes on through finally to SaveResult.
                LogError(ex.Message);
            }
            finally
            {
                if (unitParameters != null && spectrometerModule != null)
                    spectrometerModule.SetUnitParameter(unitParameters);

                // Only a device that this call initialized is deinitialized.
                if (!preInit && device.IsInitialized)
                    device.DeInit();

                // move the filter changer back to the open position
                TcFilterChangerManager.MoveToOpenPos();
            }

            // Reached after a pass, a timeout, a cancel or a caught exception; the stored value
            // and its limits then decide the test status.
            return SaveResult();
        }

        /// <inheritdoc />
        public override ITestData TryGetProtocolInitialTestData(Tests.ProtocolCheck.TestBlockInfo testBlock)
        {
            // Runs first because the results copy ModuleTemperatureMin and ModuleTemperatureMax as
            // nominals.
            InitializeParameters(testBlock.SpecName);

            var testData = new EvraFen.QualityData.Data.TestData { Name = "Temperature", Identifier = DatabaseIdentifier };

            // Both results share the Name "Module" and differ in identifier suffix, operator and
            // nominal; SaveResult looks them up by those suffixes.
            var minTempModule = new EvraFen.QualityData.Data.DoubleTestResult { Identifier = DatabaseIdentifier + "_mod_min", Name = "Module", ComparisonOperator = ComparisonOperator.GreaterThanOrEqualTo, DecimalPlaces = 1, Nominal = ModuleTemperatureMin, Parameter = "min", Value = default, Unit = "°C" };
            testData.TestResultsList.Add(minTempModule);

            var maxTempModule = new EvraFen.QualityData.Data.DoubleTestResult { Identifier = DatabaseIdentifier + "_mod_max", Name = "Module", ComparisonOperator = ComparisonOperator.LessThanOrEqualTo, DecimalPlaces = 1, Nominal = ModuleTemperatureMax, Parameter = "max", Value = default, Unit = "°C" };
            testData.TestResultsList.Add(maxTempModule);

            return testData;
        }

        private TcTaskResult SaveResult()
        {
            // Update Test value
            var qds = TcQualityDataStore;
            if (qds != null)
            {
                UILink.ShowStatusMessage("ActionSaving", true);

                // Update Test value
                var tdb = qds.GetTestDataByIdentifier(DatabaseIdentifier);
                // The same value goes into both results, so it is checked against each limit: 72.0
                // with limits 50 and 70 passes the minimum and fails the maximum.
                var dstrMin = qds.GetTestResultByIdentifier(DatabaseIdentifier + "_mod_min", tdb) as EvraFen.QualityData.Data.DoubleTestResult;
                if (dstrMin is not null)
                    dstrMin.Value = _temperatureModule;

                var dstrMax = qds.GetTestResultByIdentifier(DatabaseIdentifier + "_mod_max", tdb) as EvraFen.QualityData.Data.DoubleTestResult;
                if (dstrMax is not null)
                    dstrMax.Value = _temperatureModule;

                // save
                SaveQualityDataStore(qds);
                // Only Failed aborts to the summary page; any other status, or a missing store,
                // returns Continue.
                if (tdb.Status == TestStatus.Failed)
                {
                    LogWarn($"Module temperature was not consistent in specified range {ModuleTemperatureMin.ToString("F2", CultureInfo.InvariantCulture)} ... {ModuleTemperatureMax.ToString("F2", CultureInfo.InvariantCulture)} °C");

                    return TcTaskResult.AbortAndSummaryPage;
                }
            }

            return TcTaskResult.Continue;
        }
    }
}
