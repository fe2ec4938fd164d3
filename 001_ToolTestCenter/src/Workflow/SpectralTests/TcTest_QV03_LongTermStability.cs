/*
 * Runs a long-term stability test on a spectrometer. It measures a spectrum once per cycle period
 * for the configured warm-up plus drift minutes and appends every spectrum to per-channel files,
 * then reloads those files and evaluates how the signal drifts. ExecuteOperations drives the whole
 * run, and files from the last 24 hours can replace a new measurement once the user agrees.
 * CycleMeasurement calls SingleMeasurement on a stopwatch schedule, which writes through
 * SaveSpectraInFilesAndList, AppendSpectraToFiles and AppendNumericalResultsToFiles. Evaluation
 * runs LoadSpectra, CalcRelativePower, CalcResults, CalcMovingDeviation and
 * InterpretDeviationResults in that order, all sharing the SpectraResults in _results, which
 * OnResetData replaces before each attempt. FillResults then writes the warm-up time and
 * per-wavelength drift into the protocol entries created by TryGetProtocolInitialTestData.
 */
using CALREFEN.Referencing;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer.Compensation;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.Math.Compensation;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using RalsaRo.Interface;

namespace Tool.TestCenter.Workflow.SpectralTests
{
    /// <summary>
    /// Class for TC-QV.03 Long-term Stability, QV.03 Result (Drift), QV.03.WUPT Result (Warm-up time Long-term Stability)
    /// </summary>
    [TaskName("TC-QV.03")]
    public class TcTest_QV03_LongTermStability : TcTaskRegistrar
    {
        #region public
        #region ITcTask-Properties

        /// <summary>
        /// Standard or sample-space setting. HandleFilterChanger turns it into filter changer
        /// positions and an operator instruction, and an instruction reading EMPTY in any letter
        /// case skips the preparation prompt.
        /// </summary>
        [TestSpecParam(Name = "qv3_std", Table = "param", DeveloperTestValue = "Weißstandard bzw. Probenraum leer")]
        public string Qv3_std { get; set; }

        /// <summary>
        /// Warm-up phase length in minutes. Any value above zero marks the run as a cold start,
        /// which changes the result file names and adds the qv3_wupt protocol entry.
        /// </summary>
        [TestSpecParam(Name = "qv3_wupt_min", Table = "param", DeveloperTestValue = "0.25")]
        public double Qv3_wuptMinutes { get; set; }

        /// <summary>
        /// Drift phase length in minutes. Together with the warm-up time it sets the total run
        /// length and the cycle count, and a value of 30 or more disables retries.
        /// </summary>
        [TestSpecParam(Name = "qv3_drift_min", Table = "param", DeveloperTestValue = "0.5")]
        public double Qv3_driftMinutes { get; set; }

        /// <summary>
        /// Seconds between the starts of two measurement cycles; the total run time is divided by
        /// it to get the cycle count.
        /// </summary>
        [TestSpecParam(Name = "qv3_cycletime", Table = "param", DeveloperTestValue = "5")]
        public double Qv3_cycletimeSeconds { get; set; }

        /// <summary>
        /// When true, the maximum of a sample read serves as reference and is stored as a synthetic
        /// bypass channel; units that deliver bypass values are rejected in this mode.
        /// </summary>
        [TestSpecParam(Name = "qv3_useMaxRef", Table = "param", DeveloperTestValue = true)]
        public bool Qv3_useMaxRef { get; set; }

        /// <summary>
        /// Averaging value written into every module parameter by PrepareMeasurementPara.
        /// </summary>
        [TestSpecParam(Name = "qv3_acc", Table = "param", DeveloperTestValue = "3")]
        public uint Qv3_average { get; set; }

        /// <summary>
        /// Reference interval in cycles. Zero measures the reference in every cycle, and
        /// InitializeParameters raises negative values to zero.
        /// </summary>
        [TestSpecParam(Name = "qv3_cycleRef", Table = "param", DeveloperTestValue = "2")]
        public int Qv3_cycleRef { get; set; }

        /// <summary>
        /// Limit for the warm-up time result, placed in the protocol entry as its nominal value.
        /// </summary>
        [TestSpecParam(Name = "qv3_wupt", Table = "max", DeveloperTestValue = "0.2")]
        public double? LimitWupt { get; set; }

        /// <summary>
        /// Decimal places of the warm-up result; two are used when the value is unset.
        /// </summary>
        [TestSpecParam(Name = "qv3_wupt", Table = "decpl", DeveloperTestValue = "2")]
        public uint? PrecisionWupt { get; set; }

        /// <summary>
        /// Nominal wavelengths in nm. InitializeParameters cuts the list at the first zero entry
        /// and shortens it to the number of matching limits and precisions.
        /// </summary>
        [TestSpecParam(
            Name = "qv3_wl",
            Table = "param",
            IndexFrom = 1,
            DeveloperTestValue = new double[] { 100, 400, 700, 1000, 1300, 1600, 1900 })]
        public double[] NominalX { get; set; }

        /// <summary>
        /// Drift limit per nominal wavelength. InterpretDeviationResults interpolates these limits
        /// linearly onto every measured wavelength.
        /// </summary>
        [TestSpecParam(
            Name = "qv3_nom",
            Table = "max",
            IndexFrom = 1,
            DeveloperTestValue = new double[] { 0.1, 0.15, 0.15, 0.18, 0.12, 0.14, 0.16 })]
        public double[] NominalY { get; set; }

        /// <summary>
        /// Decimal places per nominal wavelength; a single value is copied to all wavelengths.
        /// </summary>
        [TestSpecParam(Name = "qv3_nom", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
        public uint[] Precision { get; set; }

        /// <summary>
        /// When true, wavelengths strictly inside any exclusion range are skipped by the limit
        /// check and are listed in the parameter text of the warm-up result.
        /// </summary>
        [TestSpecParam(Name = "qv3_swab", Table = "param", DeveloperTestValue = true)]
        public bool Qv3_swab { get; set; }

        /// <summary>
        /// Start wavelengths of the exclusion ranges, paired by index with ExcludeRangeEnd.
        /// </summary>
        [TestSpecParam(
            Name = "wl_min_e",
            Table = "param",
            IndexFrom = 1,
            IndexTo = 2,
            DeveloperTestValue = new double[] { 1340, 1550 })]
        public double[] ExcludeRangeStart { get; set; }

        /// <summary>
        /// End wavelengths of the exclusion ranges; the first zero entry ends both range lists.
        /// </summary>
        [TestSpecParam(
            Name = "wl_max_e",
            Table = "param",
            IndexFrom = 1,
            IndexTo = 2,
            DeveloperTestValue = new double[] { 1450, 1600 })]
        public double[] ExcludeRangeEnd { get; set; }
        #endregion ITcTask-Properties

        #region ITcTask-Member
        /// <summary>
        /// Initializes TcTest_QV03_LongTermStability
        /// </summary>
        public override bool InitializeParameters(string specName)
        {
            // The base class fills the spec-bound properties. The trimming below runs only when
            // that succeeds, while the clamp of Qv3_cycleRef runs either way.
            bool result = base.InitializeParameters(specName);

            if (result == true)
            {
                {
                    // The first 0.0 entry ends the list of used wavelengths; without such an entry
                    // the whole array counts.
                    int index = Array.IndexOf(this.NominalX, 0);

                    if (index < 0) index = this.NominalX.Length;
                    // The count is then limited to the number of limits, so every kept wavelength
                    // has a limit. Example: NominalX {100, 400, 0, 700} with NominalY {0.1, 0.15,
                    // 0.15} gives index 2.
                    if (this.NominalY.Length < index) index = this.NominalY.Length;

                    // A single precision is spread over all wavelengths, so {2} with index 3
                    // becomes {2, 2, 2}. Otherwise a shorter precision list shortens the count
                    // further.
                    if (this.Precision.Length == 1 && index > 1)
                    {
                        // more than one nominal x and an additional precision -> fill array with precision
                        uint p = this.Precision[0];

                        this.Precision = new uint[index];
                        Array.Fill(this.Precision, p);
                    }
                    else if (this.Precision.Length < index)
                    {
                        index = this.Precision.Length;
                    }

                    // All three arrays are cut to the same length, so later loops over NominalX
                    // can index NominalY and Precision with the same i.
                    this.NominalX = this.NominalX[..index];
                    this.NominalY = this.NominalY[..index];
                    this.Precision = this.Precision[..index];

                    // The exclusion ranges end at the first zero end wavelength, and both arrays
                    // are cut to that count so start and end stay paired. Without a zero entry
                    // both arrays stay as loaded.
                    index = Array.IndexOf(this.ExcludeRangeEnd, 0);

                    if (index >=0)
                    {
                        this.ExcludeRangeStart = this.ExcludeRangeStart[..index];
                        this.ExcludeRangeEnd = this.ExcludeRangeEnd[..index];
                    }
                }
            }

            // SingleMeasurement uses this value as a modulus only when it is above zero, so
            // negative values become zero.
            if (Qv3_cycleRef < 0)
                Qv3_cycleRef = 0;
            
            return result;
        }

        /// <summary>
        /// Gets the protocol data
        /// </summary>
        /// <param name="testBlock">Test Block</param>
        /// <returns>Initial test data for protocol</returns>
        override public ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            // Parameters are loaded first because every protocol entry built below depends on
            // NominalX, NominalY and Precision.
            string specName = testBlock.SpecName;
            InitializeParameters(specName);

            var testData = new TestData
            {
                Name = "Long-term Stability",
                Identifier = this.DatabaseIdentifier
            };

            // The warm-up entry exists only for cold-start runs. Its parameter text spans the
            // first to the last nominal wavelength, and FillResults later narrows it to the
            // measured range.
            if (Qv3_wuptMinutes > 0)
            {
                // qv3_wupt
                var testResult = new DoubleTestResult
                {
                    Identifier = "qv3_wupt",
                    Name = "Warm - up time (until drift limits)",
                    ComparisonOperator = ComparisonOperator.DoubleSide,
                    DecimalPlaces = PrecisionWupt ?? 2,
                    Nominal = LimitWupt,
                    Parameter = $"{NominalX.First().ToString("F0", CultureInfo.InvariantCulture)} ... {NominalX.Last().ToString("F0", CultureInfo.InvariantCulture)} nm",
                    Value = (double?)default,
                    Unit = "min",
                };
                testData.TestResultsList.Add(testResult);
            }

            // One drift entry per nominal wavelength, with identifiers qv3_act1, qv3_act2 and so
            // on from _resultIdMask. The name reads 1h for exactly 60 drift minutes and otherwise
            // shows the minutes, e.g. 0.5min. The %R unit is replaced with %T or %R at run time.
            for (int i = 0; i < NominalX.Length; ++i)
            {
                DoubleTestResult TestResult = new DoubleTestResult
                {
                    Identifier = string.Format(this._resultIdMask, 1 + i),
                    Name = (Qv3_driftMinutes == 60 ? "1h" : (this.Qv3_driftMinutes.ToString() + "min")) + "-Drift of 100% signal after nominal warm-up time",
                    ComparisonOperator = ComparisonOperator.DoubleSide,
                    DecimalPlaces = Precision[i],
                    Nominal = NominalY[i],
                    Parameter = "at " + NominalX[i].ToString("F0", CultureInfo.InvariantCulture) + " nm",
                    Value = (double?)default,
                    Unit = "%R",
                };
                testData.TestResultsList.Add(TestResult);
            }

            return testData;
        }

        #endregion ITcTask-Member

        #endregion public

        #region private
        #region Data
        /// <summary>
        /// Numeric channel series keyed by the file-safe channel name. Each entry owns the file
        /// that its whole series is rewritten to in every cycle.
        /// </summary>
        private Dictionary<string, NumericResults> _dictNumericResults = new Dictionary<string, NumericResults>();

        /// <summary>
        /// Open spectra files keyed by the name key from GetFileName, so every cycle of one channel
        /// appends to the same file.
        /// </summary>
        private Dictionary<string, SerialAspectFilePersistence> _dictSpectraFiles = new Dictionary<string, SerialAspectFilePersistence>();

        /// <summary>
        /// Working data of the current attempt; OnResetData replaces it with a fresh instance.
        /// </summary>
        private SpectraResults _results;

        /// <summary>
        /// Format mask for the drift result identifiers, filled with the one-based wavelength
        /// index.
        /// </summary>
        private string _resultIdMask = "qv3_act{0}";

        /// <summary>
        /// Maximum-reference channel from the last reference cycle. Cycles that skip the reference
        /// reuse it when Qv3_useMaxRef is set.
        /// </summary>
        private SpectralChannelData _lastMaxRefChannelData;

        /// <summary>
        /// Result folder set by PrepareExecutionAttributes. All file names are built from it, so it
        /// must be set before any measurement or file search.
        /// </summary>
        private string _dataFolder;

        /// <summary>
        /// Device serial with at least six characters, used in file metadata, file headers and log
        /// texts.
        /// </summary>
        private string _deviceSerial;
        #endregion Data

        #region ITcTask-Member

        /// <summary>
        /// Executes TC-QV03
        /// </summary>
        /// <returns>The task result.</returns>
        override public TcTaskResult ExecuteOperations()
        {
            // Without the device the task ends at the summary page.
            ISpectrometerDevice dev = this.GetDevice<RalsaRo3000Rev11Device>();
            if (dev == null) return TcTaskResult.AbortAndSummaryPage;
            // The starting state is recorded so the finally block can restore it: the task
            // deinitializes only what it initialized itself and reinitializes a device that was
            // initialized before.
            bool wasInitializedWhenStart = IsInitializedWithProfile(dev);

            try
            {
                if (!wasInitializedWhenStart)
                {
                    UILink.ShowStatusMessage("ActionInit", true);
                    InitHardware(dev);
                }

                // Filter changer use is fixed for the whole run and decides both retry handling
                // and the final task result.
                bool useFilterChanger = RequiredFilterChangers > 0;
                ISpectralMeasurementUnit smu = PrepareExecutionAttributes(dev);

                // Each pass of the loop is one complete attempt. SaveResult returns Retry when the
                // user asks to repeat and retries are allowed.
                TcTaskResult taskResult = TcTaskResult.Unknown;
                do
                {
                    string errorText = null;
                    ErrorDisplayType errorType = ErrorDisplayType.Error;
                    // Reset comes first, so files and results of an earlier attempt are not mixed
                    // into this one.
                    OnResetData();

                    // Double beam units, recognized by bypass result values, are not run with the
                    // maximum reference. The error text then goes straight to SaveResult without
                    // any measurement.
                    if (this.Qv3_useMaxRef && smu.SupportResultValuesFor(CALREFEN.Common.Constants.SpectralMeasurementChannelType.Bypass) > 0)
                    {
                        errorText = "Double beam spectrometer not supported for Qv3_useMaxRef = true";
                        LogError(errorText);
                    }
                    else
                    {
                        bool hasOperationSucceeded = false;
                        // Units with transmission values report %T and all others %R. This unit
                        // goes into the protocol entries and into the header of the deviation
                        // file.
                        string yType = smu.SupportResultValuesFor(CALREFEN.Common.Constants.SpectralMeasurementChannelType.Transmission) > 0 ? "%T" : "%R";
                        UpdateInitialProtocolTestData(yType);

                        //---------------------------------------------------------
                        // Read spectra from file if available and appropriate
                        //---------------------------------------------------------
                        TimeSpan searchTimespan = TimeSpan.FromHours(24);
                        double totalTimeInMinutes = this.Qv3_wuptMinutes + this.Qv3_driftMinutes;
                        // The cycle count covers both phases plus the cycle at time zero. Example:
                        // 0.25 + 0.5 minutes with 5 s cycles gives floor(45 / 5) + 1 = 10 cycles.
                        int cycleNumb = (int)(Math.Floor(totalTimeInMinutes * 60 / this.Qv3_cycletimeSeconds)) + 1;
                        // Index of the first drift cycle; with the same values it is floor(15 / 5)
                        // = 3. CalcResults derives the window length from it.
                        _results._firstDriftCycle = (int)Math.Floor(Qv3_wuptMinutes * 60 / Qv3_cycletimeSeconds);

                        // Stored files younger than 24 hours, holding exactly cycleNumb spectra
                        // for each required channel, can replace a new measurement. The user must
                        // confirm, and the question shows the oldest file time.
                        bool doReading = OldResultFilesAvailable(smu, searchTimespan, cycleNumb, out string fileT, out string fileR, out string fileB, out DateTime? oldestDateTime);

                        if (doReading)
                        {
                            string msg = string.Format(StringExtensions.Localize("AskUseOldResults{0}"), oldestDateTime);

                            doReading = UILink.ShowUserMessage(msg, "", UserMessageType.YesNo) == ButtonResult.ButtonOk;
                        }

                        if (!doReading)
                        {
                            //---------------------------------------------------------
                            // Measure spectra to file
                            //---------------------------------------------------------
                            var devForMeas = GetDeviceForMeasurement(dev);
                            // When separate equipment is used for the measurement, the original
                            // device is released first, with a 500 ms wait after DeInit, and then
                            // the replacement is initialized.
                            if (!object.ReferenceEquals(dev, devForMeas))
                            {
                                if (dev.IsInitialized)
                                {
                                    dev.DeInit();
                                    Thread.Sleep(500);
                                }

                                // On an additional profile calibration the original device takes
                                // its address from the spectrometer device in the data context.
                                if (GetWorkflowController().IsAdditionalProfileCalibrationRequested)
                                {
                                    dev.DeviceAddress = DataContext.SpectrometerDevice.DeviceAddress;
                                }

                                InitHardware(devForMeas);
                            }

                            try
                            {
                                //********************************************
                                // Set averaging for para files
                                //********************************************
                                TcHardwareDeviceManager.PushAverages(devForMeas);

                                // An aborted preparation prompt is reported as a warning, not as
                                // an error.
                                hasOperationSucceeded = HandleFilterChanger(useFilterChanger);
                                if (!hasOperationSucceeded)
                                {
                                    errorText = "ActionUserAbort";
                                    errorType = ErrorDisplayType.Warning;
                                }
                                else
                                {
                                    // Integration times are determined automatically before the
                                    // reference step; a failure ends the attempt with an error
                                    // text.
                                    hasOperationSucceeded = DoAutoInteg(devForMeas);

                                    if (hasOperationSucceeded)
                                    {
                                        LogInfo("No or not all required spectra available for loading. Try to measure them.");

                                        string profile = GetWorkflowController().DataContext.ActiveDeviceProfile;
                                        // Makes sure a transmission and reflection reference
                                        // exists for the active profile in _dataFolder, passing
                                        // the current test block when filter changers are used. On
                                        // failure the detailed error of the reference result
                                        // becomes the error text.
                                        hasOperationSucceeded = TcHardwareDeviceManager.EnsureReference(
                                            devForMeas.MeasurementUnits.OfType<ISpectralMeasurementUnit>(),
                                            UILink,
                                            ReferenceMeasurementType.TransmissionAndReflection,
                                            false,
                                            _dataFolder,
                                            profile,
                                            out CALREFEN.Referencing.SpectralReferenceMeasurementResult referenceResult,
                                            useFilterChanger ? DataContext.GetCurrentTestBlock() : null,
                                            null,
                                            false,
                                            out _
                                            );

                                        if (hasOperationSucceeded)
                                        {
                                            // The task's measurement parameters are applied after
                                            // the reference step and before the first cycle.
                                            PrepareMeasurementPara(devForMeas);

                                            //********************************************
                                            // Repeated measurement and save to file
                                            //********************************************
                                            hasOperationSucceeded = CycleMeasurement(devForMeas,
                                                                                     cycleNumb,
                                                                                     totalTimeInMinutes,
                                                                                     _results._firstDriftCycle);
                                            // After a complete run the freshly written files are
                                            // searched the same way as stored ones. This yields
                                            // the paths for loading and confirms that each channel
                                            // file holds all cycles.
                                            if (hasOperationSucceeded)
                                            {
                                                hasOperationSucceeded = OldResultFilesAvailable(smu, searchTimespan, cycleNumb, out fileT, out fileR, out fileB, out oldestDateTime);
                                                if (!hasOperationSucceeded)
                                                {
                                                    LogError("No or not all required spectra available");
                                                }
                                            }
                                            else
                                            {
                                                // A false return from CycleMeasurement means the
                                                // user canceled the progress dialog.
                                                errorText = "ActionUserAbort";
                                                LogWarn(StringExtensions.Localize(errorText));
                                                errorType = ErrorDisplayType.Warning;
                                            }
                                        }
                                        else
                                        {
                                            errorText = referenceResult.DetailedError;
                                            LogError($"Reference not available for SN{this._deviceSerial} ({referenceResult.DetailedError})");
                                        }
                                    }
                                    else
                                    {
                                        errorText = "Automatic Integration Times Determination Failed";
                                    }
                                }
                            }
                            finally
                            {
                                // Always runs, matching the push of the averages above.
                                TcHardwareDeviceManager.PopAverages(devForMeas);

                                if (!object.ReferenceEquals(dev, devForMeas))
                                {
                                    if (devForMeas.IsInitialized)
                                        devForMeas.DeInit();
                                }

                                // Move filter changer back to open 
                                TcFilterChangerManager.MoveToOpenPos();
                            }
                        }
                        else
                        {
                            // Reusing stored files counts as a successful measurement.
                            hasOperationSucceeded = true;

                            LogInfo($"Already measured result files from {oldestDateTime} will be used.");
                        }

                        if (hasOperationSucceeded)
                        {
                            // ********************************************
                            // Load spectra from file
                            // ********************************************
                            LogInfo("Load measured result files");

                            // Starting at -1 lets the first loaded file set the drift start cycle,
                            // and the following files are compared with it, with a warning on a
                            // mismatch. Loading replaces the in-memory sample lists filled during
                            // measurement, so fresh and stored runs are evaluated the same way.
                            int firstDriftCycle = -1;
                            _results._listSamplesT = LoadSpectra(fileT, ref _results._xT, out List<double> cycleTimesT, ref firstDriftCycle, out DateTime? tStartTime);
                            _results._listSamplesR = LoadSpectra(fileR, ref _results._xR, out List<double> cycleTimesR, ref firstDriftCycle, out DateTime? rStartTime);
                            _results._listSamplesB = LoadSpectra(fileB, ref _results._xB, out _, ref firstDriftCycle, out oldestDateTime);
                            // Cycle times and start time come from the transmission file, or from
                            // the reflection file when there is no transmission file.
                            _results._cycleTimesInSec = cycleTimesT ?? cycleTimesR;
                            _results._startTime = tStartTime ?? rStartTime ?? DateTime.MinValue;

                            // Relative power needs transmission or reflection spectra; without
                            // them CalcResults is skipped and no result values are set.
                            hasOperationSucceeded = CalcRelativePower(smu, out string modules);
                            if (hasOperationSucceeded)
                            {
                                CalcResults(yType, modules);
                            }
                        }
                    }

                    // Retries are offered only without filter changers, outside PAR mode and for
                    // drift phases shorter than 30 minutes.
                    bool allowRetry = !useFilterChanger &&
                        DataContext.TestMode != TestCenterTestMode.PAR &&
                        this.Qv3_driftMinutes < 30;

                    taskResult = SaveResult(allowRetry, errorText, errorType);
                }
                while (taskResult == TcTaskResult.Retry);

                // With filter changers the task always continues, whatever SaveResult returned.
                if (useFilterChanger)
                {
                    taskResult = TcTaskResult.Continue;
                }

                return taskResult;
            }
            catch (Exception ex)
            {
                // Any exception ends the task with AbortAndNext after its message has been logged
                // and shown to the user.
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message, string.Empty);
                return TcTaskResult.AbortAndNext;
            }
            finally
            {
                // Restores the initialization state the device had when the task started.
                if (dev.IsInitialized)
                {
                    if (!wasInitializedWhenStart)
                        dev.DeInit();
                }
                else
                {
                    if (wasInitializedWhenStart)
                        InitHardware(dev);
                }
            }
        }

        /// <summary>
        /// Called on reset control
        /// </summary>
        public override void OnResetData()
        {
            // Clears the cached spectra files and numeric series, gives _results a fresh
            // SpectraResults with a minimum start time, drops the saved maximum reference, and
            // then resets this task's protocol results.
            base.OnResetData();
            this._dictSpectraFiles.Clear();
            this._dictNumericResults.Clear();
            this._results = new SpectraResults { _startTime = DateTime.MinValue };
            this._lastMaxRefChannelData = null;

            ResetTestResults(TcQualityDataStore?.GetTestDataByIdentifier(this.DatabaseIdentifier));
        }
        #endregion ITcTask-Member

        #region task specific
        /// <summary>
        /// Gets the device used for the measurement. If an all-inclusive equipment is configured, it is created and used instead of the original device.
        /// </summary>
        /// <param name="originalDev">The original device.</param>
        /// <returns>The device to measure with.</returns>
        private ISpectrometerDevice GetDeviceForMeasurement(ISpectrometerDevice originalDev)
        {
            ISpectrometerDevice devForMeas = null;
            // The alternative equipment comes from the ConfigPreTest setup value. It is used only
            // if its path differs, ignoring case, from the test block's equipment path, the file
            // exists and the equipment can be created; each failure logs and falls back to the
            // original device.
            string allInclusivePath = GetEquipmentPathForAllInclusive();
            string testblockPath = GetEquipmentPathFromTestblock();

            if (allInclusivePath != null && string.Compare(allInclusivePath, testblockPath, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                if (!File.Exists(allInclusivePath))
                {
                    LogError("File '" + allInclusivePath + "' not found");
                }
                else if (!TcHardwareDeviceManager.CreateEquipment(allInclusivePath, UILink, null, out IEquipmentControl equipment, out devForMeas, out string errorFormat, out string[] errorParams))
                {
                    LogError((string)new LocalizableText(errorFormat, errorParams));
                    devForMeas = null;
                }
                else
                {
                    LogInfo($"Measurements will be done with '{Path.GetFileName(allInclusivePath)}' instead of '{Path.GetFileName(testblockPath)}'");
                }
            }

            if (devForMeas == null)
            {
                devForMeas = originalDev;
            }

            return devForMeas;
        }

        /// <summary>
        /// Gets the path of the all-inclusive equipment configuration, if set up.
        /// </summary>
        /// <returns>The path or <c>null</c>.</returns>
        private string GetEquipmentPathForAllInclusive()
        {
            // An empty setup value means there is no alternative equipment; otherwise the name is
            // resolved inside the local config directory.
            string configFile = GetSetupValueAsString("ConfigPreTest");

            if (string.IsNullOrEmpty(configFile))
                return null;

            return Path.Combine(TestCenterTestManager.Instance.GetConfigDirLocal(), configFile);
        }

        /// <summary>
        /// Moves the filter changers to the standard position or asks the user to prepare the measurement.
        /// </summary>
        /// <param name="useFilterChanger">Whether filter changers are used.</param>
        /// <returns><c>false</c> if the user aborted.</returns>
        private bool HandleFilterChanger(bool useFilterChanger)
        {
            useFilterChanger = RequiredFilterChangers > 0;
            bool isPrepared = false;
            // Converts Qv3_std into filter changer positions and an instruction text.
            List<FilterChangerUsage> usages = FilterChangerUsageExtensions.FilterChangerPosToUsages(Qv3_std, out string instruction);

            // With filter changers and at least one position, the changers move and the
            // instruction appears as a status message, so no prompt follows.
            if (useFilterChanger)
            {
                TcFilterChangerManager.MoveFilterChangerTo(TestCenterApplicationController.FilterChangers, usages);

                if (usages.Count > 0)
                {
                    string message = string.IsNullOrWhiteSpace(instruction) ? "PrepareMeasurement" : instruction;
                    UILink.ShowStatusMessage(message, false);
                    isPrepared = true;
                }
            }

            // Otherwise the user is asked to prepare the measurement with the instruction, unless
            // it reads EMPTY in any letter case. Any answer other than OK counts as an abort.
            if (!isPrepared &&
                !"EMPTY".Equals(instruction.ToUpper()) &&
                UILink.ShowUserMessage("PrepareMeasurement", instruction, UserMessageType.Ok) != ButtonResult.ButtonOk)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches the newest file matching the given path pattern.
        /// </summary>
        /// <param name="oldestValidTime">Only files newer than this time are accepted.</param>
        /// <param name="pathToCheck">The path to derive the search pattern from. Returns the search pattern.</param>
        /// <param name="destType">The spectral type searched for.</param>
        /// <param name="findTypeExactly">Whether the spectral type must match exactly.</param>
        /// <param name="resultDateTime">The time stamp of the found file.</param>
        /// <returns>The full path of the newest file or <c>null</c>.</returns>
        private string GetNewestMatchingFile(DateTime oldestValidTime, ref string pathToCheck, SpectralType destType, bool findTypeExactly, out DateTime? resultDateTime)
        {
            resultDateTime = null;

            // A null path means there is nothing to search for.
            if (pathToCheck == null)
                return null;

            string newestFile = null;
            // Matches result file names that hold a yyyyMMdd-HHmmss time stamp with a year from
            // 2020 to 2099, then _Drift, then a spectral type word between underscores.
            var regex = new Regex(@"^.*(?'DateTime'20[2-9]\d[0-1]\d[0-3]\d-[0-2]\d[0-6]\d[0-6]\d)_Drift.*_(?'SpectralType'Bypass|Reflection|Transmission|Sample)_.*");
            string directory = Path.GetDirectoryName(pathToCheck);
            string searchPattern = Path.GetFileName(pathToCheck);
            Match match = regex.Match(searchPattern);

            if (match.Success)
            {
                string dateTimeText = match.Groups["DateTime"].Value;
                // Both the time stamp and the type word become wildcards. The expected name thus
                // turns into a pattern for the same run kind and modules at any time and of any
                // type, and pathToCheck returns that pattern for logging.
                searchPattern = searchPattern.Replace(dateTimeText, "*");
                string typeText = match.Groups["SpectralType"].Value;
                searchPattern = searchPattern.Replace(typeText, "*");
                pathToCheck = Path.Combine(directory, searchPattern);

                var dirInfo = new DirectoryInfo(directory);

                // Only the top directory is searched. Dark files are skipped, and the time parsed
                // from the name must be later than the threshold.
                foreach (FileInfo file in dirInfo.EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly))
                {
                    Match fileMatch = regex.Match(file.Name);

                    if (fileMatch.Success &&
                        !file.Name.Contains("_dark", StringComparison.InvariantCultureIgnoreCase) &&
                        DateTime.TryParseExact(fileMatch.Groups["DateTime"].Value, "yyyyMMdd-HHmmss", null, DateTimeStyles.None, out DateTime fileTime) &&
                        fileTime > oldestValidTime)
                    {
                        string fileType = fileMatch.Groups["SpectralType"].Value;
                        bool isMatching = false;

                        // In exact mode the type word must fit the requested type, where Sample
                        // counts for both transmission and reflection. The wildcard pattern also
                        // matches bypass files of the same modules, and this check keeps them
                        // apart.
                        if (findTypeExactly)
                        {
                            if (destType == SpectralType.Bypass && fileType.Contains("Bypass", StringComparison.InvariantCultureIgnoreCase))
                            {
                                isMatching = true;
                            }
                            else if (destType == SpectralType.Reflection && fileType.Contains("Reflection", StringComparison.InvariantCultureIgnoreCase))
                            {
                                isMatching = true;
                            }
                            else if (destType == SpectralType.Transmission && fileType.Contains("Transmission", StringComparison.InvariantCultureIgnoreCase))
                            {
                                isMatching = true;
                            }
                            else if ((destType == SpectralType.Transmission || destType == SpectralType.Reflection) && fileType.Contains("Sample", StringComparison.InvariantCultureIgnoreCase))
                            {
                                isMatching = true;
                            }
                        }
                        else
                        {
                            isMatching = true;
                        }

                        // The threshold rises to each accepted file's time, so later candidates
                        // must be newer still. The file left at the end is therefore the newest
                        // match, whatever the enumeration order.
                        if (isMatching)
                        {
                            newestFile = file.FullName;
                            resultDateTime = fileTime;
                            oldestValidTime = resultDateTime.Value;
                        }
                    }
                }
            }
            else
            {
                // A name outside the pattern yields no file.
                LogWarn($"{searchPattern} does not match {regex}");
            }

            return newestFile;
        }

        /// <summary>
        /// Checks whether a result file with the required number of spectra is available.
        /// </summary>
        /// <param name="oldestValidTime">Only files newer than this time are accepted.</param>
        /// <param name="spectralType">The spectral type of the file.</param>
        /// <param name="listModuleSerial">The module serials.</param>
        /// <param name="isColdStart">Whether cold start is configured.</param>
        /// <param name="requiredCycleNumb">The required number of spectra.</param>
        /// <param name="findTypeExactly">Whether the spectral type must match exactly.</param>
        /// <param name="oldestDateTime">The oldest time stamp of all found files.</param>
        /// <param name="foundFilePath">The found file.</param>
        /// <returns><c>true</c> if no file is required or a valid file was found.</returns>
        private bool CheckResultFile(DateTime oldestValidTime, SpectralType spectralType, List<string> listModuleSerial, bool isColdStart, int requiredCycleNumb, bool findTypeExactly, ref DateTime? oldestDateTime, out string foundFilePath)
        {
            foundFilePath = null;
            // The expected name is built only to get a search pattern; its time part is replaced
            // by a wildcard afterwards.
            string filePath = GetFileName(oldestValidTime, false, spectralType, false, isColdStart, listModuleSerial, out _);

            // No modules of this type means no file is needed, which counts as valid and leaves
            // the path null.
            if (filePath == null)
                return true;

            bool isValid = true;
            foundFilePath = GetNewestMatchingFile(oldestValidTime, ref filePath, spectralType, findTypeExactly, out DateTime? fileDateTime);

            if (foundFilePath == null)
            {
                isValid = false;
                LogWarn($"Did not find any {spectralType} file newer than {oldestValidTime} in '{filePath}'");
            }
            else
            {
                // The file is loaded completely to count its spectra. A local drift cycle of 0
                // makes LoadSpectra adopt the file's own value without a warning.
                int firstDriftCycle = 0;
                double[] xSample = null;
                List<Spectrum> spectra = LoadSpectra(foundFilePath, ref xSample, out _, ref firstDriftCycle, out DateTime? startTime);
                LogInfo($"'{Path.GetFileName(foundFilePath)}' contains start time {startTime}");
                int count = spectra?.Count ?? 0;

                // The count must match exactly, so a run that was cut short or has extra cycles is
                // not reused.
                if (count != requiredCycleNumb)
                {
                    isValid = false;
                    LogWarn($"{spectralType} file '{Path.GetFileName(foundFilePath)}' contains only {count} spectra, but {requiredCycleNumb} are required");
                }
                else if (!oldestDateTime.HasValue || (fileDateTime.HasValue && fileDateTime.Value < oldestDateTime.Value))
                {
                    // The earliest time stamp of the checked types is kept for the question to the
                    // user.
                    oldestDateTime = fileDateTime;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Checks whether result files of a former measurement are available.
        /// </summary>
        /// <param name="smu">The measurement unit.</param>
        /// <param name="allowedAgeSpan">The allowed age of the files.</param>
        /// <param name="cycleNumb">The required number of cycles.</param>
        /// <param name="fileT">The transmission file.</param>
        /// <param name="fileR">The reflection file.</param>
        /// <param name="fileB">The bypass file.</param>
        /// <param name="oldestDateTime">The oldest time stamp of the found files.</param>
        /// <returns><c>true</c> if all required files are available.</returns>
        private bool OldResultFilesAvailable(ISpectralMeasurementUnit smu, TimeSpan allowedAgeSpan, int cycleNumb, out string fileT, out string fileR, out string fileB, out DateTime? oldestDateTime)
        {
            // Cold or warm start goes into the file name, so files from a warm start are not found
            // for a cold start, and the other way round.
            bool isColdStart = Qv3_wuptMinutes > 0;
            DateTime now = DateTime.Now;
            // Files must be newer than the current time minus the allowed age.
            DateTime oldestValidTime = now.Subtract(allowedAgeSpan);
            oldestDateTime = null;
            GetModuleSerial(smu, out List<string> listModuleSerialT, out List<string> listModuleSerialR, out List<string> listModuleSerialB);
            // Sequential units need the exact type check.
            bool findTypeExactly = TcHardwareDeviceManager.IsSequential(smu);

            if (Qv3_useMaxRef)
            {
                // With the maximum reference the bypass channel is saved under the sample modules,
                // so missing bypass modules are replaced by those of reflection, or else
                // transmission. The file patterns of sample and bypass then coincide, and only the
                // exact type check tells them apart.
                findTypeExactly = true;

                if (listModuleSerialB == null || listModuleSerialB.Count == 0)
                {
                    listModuleSerialB = (listModuleSerialR?.Count ?? 0) > 0 ? listModuleSerialR : listModuleSerialT;
                }
            }

            // All three checks always run, so every out path is set and every missing file is
            // logged.
            bool result = CheckResultFile(oldestValidTime, SpectralType.Transmission, listModuleSerialT, isColdStart, cycleNumb, findTypeExactly, ref oldestDateTime, out fileT);

            if (!CheckResultFile(oldestValidTime, SpectralType.Reflection, listModuleSerialR, isColdStart, cycleNumb, findTypeExactly, ref oldestDateTime, out fileR))
            {
                result = false;
            }

            if (!CheckResultFile(oldestValidTime, SpectralType.Bypass, listModuleSerialB, isColdStart, cycleNumb, findTypeExactly, ref oldestDateTime, out fileB))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Loads the spectra from file.
        /// </summary>
        /// <param name="filename">The file to load.</param>
        /// <param name="xSample">The wavelengths of the first spectrum.</param>
        /// <param name="cycleTimesInSec">The times of the spectra relative to the first one.</param>
        /// <param name="firstDriftCycle">The first cycle of the drift phase.</param>
        /// <param name="startTime">The time of the first spectrum.</param>
        /// <returns>The loaded spectra or <c>null</c>.</returns>
        private List<Spectrum> LoadSpectra(string filename, ref double[] xSample, out List<double> cycleTimesInSec, ref int firstDriftCycle, out DateTime? startTime)
        {
            cycleTimesInSec = null;
            xSample = null;
            startTime = null;

            // No file name, or a file without spectra, returns null and leaves all outputs null.
            if (string.IsNullOrWhiteSpace(filename))
                return null;

            List<Spectrum> spectra;

            using (var asp = new SerialAspectFilePersistence())
            {
                ISpectralFilePersistence persistence = asp;
                persistence.Filename = filename;
                persistence.Read();
                spectra = persistence.Spectra.ToList();
            }

            if (spectra.Count == 0)
                return null;

            // The wavelengths come from the first spectrum. The times are seconds after the first
            // spectrum's time stamp, with both converted to local time.
            xSample = (double[])spectra[0].WavelengthArray;
            DateTime start = spectra[0].TimeStamp.ToLocalTime();
            cycleTimesInSec = spectra.Select(s => s.TimeStamp.ToLocalTime().Subtract(start).TotalMilliseconds / 1000).ToList();

            double warmUpSeconds = Qv3_wuptMinutes * 60;
            int driftCycle = -1;

            // The drift phase starts at the first spectrum at or after the warm-up time. Example:
            // times 0, 5, 10, 15 s with 0.25 warm-up minutes give cycle 3; if no spectrum reaches
            // that time the value stays -1.
            for (int i = 0; i < cycleTimesInSec.Count; i++)
            {
                if (cycleTimesInSec[i] >= warmUpSeconds)
                {
                    driftCycle = i;
                    break;
                }
            }

            // Values below 1 count as unknown and are replaced by the file's value; a known value
            // is kept, and a mismatch is only logged.
            if (firstDriftCycle < 1)
            {
                firstDriftCycle = driftCycle;
            }
            else if (firstDriftCycle != driftCycle)
            {
                LogWarn($"First drift cycle in file '{Path.GetFileName(filename)}' ({driftCycle}) differs from known value ({firstDriftCycle})");
            }

            startTime = start;
            return spectra;
        }

        /// <summary>
        /// Fills, shows and saves the results.
        /// </summary>
        /// <param name="allowRetry">Whether a retry is allowed.</param>
        /// <param name="errorLocString">The error text.</param>
        /// <param name="errorDisplayType">The display type of the error.</param>
        /// <returns>The task result.</returns>
        private TcTaskResult SaveResult(bool allowRetry, string errorLocString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            var qds = TcQualityDataStore;
            ITestData testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);
            // The protocol is filled before it is shown and saved, and the pass flag comes from
            // the filled data.
            bool isPassed = FillResults(qds, testData);

            return ShowAndSaveResult(qds, testData, isPassed, UILink, false, allowRetry, errorLocString, errorDisplayType);
        }

        /// <summary>
        /// Updates the unit of the protocol results.
        /// </summary>
        /// <param name="yType">Type of y-axis</param>
        private void UpdateInitialProtocolTestData(string yType)
        {
            var qds = TcQualityDataStore;
            ITestData testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);

            // Only entries for the current NominalX exist, identified by the same mask as in
            // TryGetProtocolInitialTestData.
            for (int i = 0; i < NominalX.Length; i++)
            {
                string identifier = string.Format(_resultIdMask, i + 1);

                if (qds.GetTestResultByIdentifier(identifier, testData) is DoubleTestResult testResult)
                {
                    testResult.Unit = yType;
                }
            }
        }

        /// <summary>
        /// Fills the calculated results into the protocol.
        /// </summary>
        /// <param name="qds">The quality data store.</param>
        /// <param name="testData">The test data.</param>
        /// <returns>Whether the test passed.</returns>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            // Without a store or test data there is nothing to fill, and the task counts as
            // passed.
            if (qds == null || testData == null)
                return true;

            // The warm-up entry is set only when InterpretDeviationResults produced a time.
            if (_results?._resultWuptMinutes.HasValue == true)
            {
                double[] xValues = _results._xRelativePower;

                if (qds.GetTestResultByIdentifier("qv3_wupt", testData) is DoubleTestResult wuptResult)
                {
                    // The parameter range is the overlap of nominal and measured wavelengths. With
                    // Qv3_swab each exclusion range splits it, e.g. 100 ... 1340 / 1450 ... 1550 /
                    // 1600 ... 1900 nm for the developer values.
                    double fromX = Math.Max(NominalX.First(), xValues.First());
                    double toX = Math.Min(NominalX.Last(), xValues.Last());
                    var parameter = new StringBuilder($"{fromX:F0} ... ");

                    if (Qv3_swab)
                    {
                        for (int i = 0; i < ExcludeRangeStart.Length; i++)
                        {
                            parameter.Append($"{ExcludeRangeStart[i]:F0} / {ExcludeRangeEnd[i]:F0} ... ");
                        }
                    }

                    parameter.Append($"{toX:F0} nm");
                    wuptResult.Parameter = parameter.ToString();
                    wuptResult.Value = _results._resultWuptMinutes;
                }
            }

            // Drift entries get the interpolated deviation of the last window; wavelengths outside
            // the measured range receive null.
            int count = _results?._resultDeviationForNominalWavelengths?.Length ?? 0;

            for (int i = 0; i < count; i++)
            {
                string identifier = string.Format(_resultIdMask, i + 1);

                if (qds.GetTestResultByIdentifier(identifier, testData) is DoubleTestResult testResult)
                {
                    testResult.Value = _results._resultDeviationForNominalWavelengths[i];
                }
            }

            // A warning status still counts as passed.
            return testData.Status == TestStatus.Passed || testData.Status == TestStatus.Warning;
        }

        private ISpectralMeasurementUnit PrepareExecutionAttributes(
            ISpectrometerDevice dev
            )
        {
            // The device's first measurement unit is used as the spectral unit. Its serial, padded
            // to at least six characters, goes into file metadata and logs, and into the result
            // folder path only for developer tasks.
            ISpectralMeasurementUnit smu = (dev?.MeasurementUnits.FirstOrDefault()) as ISpectralMeasurementUnit;
            _deviceSerial = SerialNumberModel.GetValueMinLength6(smu.DeviceSerial);
            _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);
            return smu;
        }

        /// <summary>
        /// Calculation of results from spectra
        /// </summary>
        private void CalcResults(string yType, string modules)
        {
            List<double[]> srcSb = _results._relativePowerSb;
            List<double[]> srcDb = _results._relativePowerDb;
            double[] xSample = _results._xRelativePower;
            int firstDriftCycle = _results._firstDriftCycle;
            // The moving window is as long as the run minus the warm-up cycles, and it starts at
            // every cycle up to the first drift cycle. Example: 10 cycles with drift from cycle 3
            // give windows of 7 cycles starting at cycles 0 to 3, so 4 deviation rows.
            int evaluationCycles = srcSb.Count - firstDriftCycle;
            string txtFmt = "ActionResultCalculation{0}";
            string[] txtParaSb = { "SB" };
            string[] txtParaDb = { "DB" };

            UILink.ShowStatusMessage(txtFmt, true, txtParaSb);
            // Single and double beam are computed the same way; the double beam list stays empty
            // when no bypass spectra were paired.
            CalcMovingDeviation(srcSb, _results._deviationSb, 0, evaluationCycles);

            UILink.ShowStatusMessage(txtFmt, true, txtParaDb);
            CalcMovingDeviation(srcDb, _results._deviationDb, 0, evaluationCycles);

            // Double beam results take priority whenever they exist; only the chosen set is saved
            // and evaluated.
            bool bDoUseDbResults = _results._deviationDb.Count > 0;

            txtFmt = "ActionResultSaveAsFile";
            string infoLong = $"RSD for drift over {evaluationCycles} cycles of SN{_deviceSerial} ({(bDoUseDbResults ? "DB" : "SB")})";
            // For the file header the exclusion ranges are listed as start - end pairs, only when
            // Qv3_swab is set and ranges exist.
            string infoRange = !Qv3_swab || ExcludeRangeStart.Length == 0 ? "" : "Range(s) to exclude: " + string.Join(" / ", ExcludeRangeStart.Select((t, i) => $"{t:F0} - {ExcludeRangeEnd[i]:F0}"));

            // save results
            if (bDoUseDbResults)
            {
                UILink.ShowStatusMessage(txtFmt, true, txtParaDb);
                SaveCyclesInFile(_results._deviationDb, xSample, "DB_" + modules + "_rsd", infoLong, infoRange, yType);
            }
            else
            {
                UILink.ShowStatusMessage(txtFmt, true, txtParaSb);
                SaveCyclesInFile(_results._deviationSb, xSample, "SB_" + modules + "_rsd", infoLong, infoRange, yType);
            }

            txtFmt = "ActionResultCalculation{0}";
            UILink.ShowStatusMessage(txtFmt, true, new string[] { "" });

            // Cycle times are indexed like the deviation rows, because row k is the window that
            // starts at cycle k.
            InterpretDeviationResults(bDoUseDbResults ? _results._deviationDb : _results._deviationSb, xSample, _results._cycleTimesInSec.ToArray());
            UILink.ShowStatusMessage("");
        }

        private void InterpretDeviationResults(List<double[]> srcValues, double[] xSample, double[] cycleTimesInSec)
        {
            // Without deviation rows neither result is set, so the protocol values stay empty.
            if ((srcValues == null) || (srcValues.Count == 0))
                return;

            var nominalX = this.NominalX;
            // Limits are interpolated linearly from the nominal points onto every measured
            // wavelength.
            double[] limit = AdaptSpectrumToTargetLambdas.CalculateLinear(NominalY, nominalX, xSample, true);

            // Only wavelengths between the first and the last nominal wavelength are checked; if
            // none lie there, no result is set.
            int xStart = Array.FindIndex(xSample, x => x >= nominalX.First());
            int xEnd = Array.FindLastIndex(xSample, x => x <= nominalX.Last());

            if (xStart < 0 || xEnd < xStart)
                return;

            int cycleToLastValid = -1;

            // Rows are scanned from the last window backwards, and the scan stops at the first row
            // with any checked value above its limit. The result is the earliest window from which
            // every later window stays within the limits.
            for (int cycle = srcValues.Count - 1; cycle >= 0; --cycle)
            {
                double[] dev = srcValues[cycle];
                int col = xStart;

                for (; col <= xEnd; ++col)
                {
                    // With Qv3_swab, wavelengths strictly between the bounds of any exclusion
                    // range are skipped.
                    if (Qv3_swab &&
                        ExcludeRangeStart
                            .Where((t, i) => t < xSample[col] && xSample[col] < ExcludeRangeEnd[i])
                            .Any())
                        continue;

                    if (dev[col] > limit[col])
                    {
                        string logStr = $"Cycle {cycle} exceeds limit at {xSample[col].ToString("F3", CultureInfo.InvariantCulture)} " +
                                               $"nm: {dev[col].ToString("F5", CultureInfo.InvariantCulture)} " +
                                               $"> {limit[col].ToString("F5", CultureInfo.InvariantCulture)}";
                        LogInfo(logStr);
                        break;
                    }
                }

                // col ending at or before xEnd means the inner loop broke on an exceeded limit.
                if (col <= xEnd)
                    break;

                cycleToLastValid = cycle;
            }

            if (cycleToLastValid >= 0)
            {
                LogInfo($"Last valid cycle of standard deviation: {cycleToLastValid} (zero indexed)");
            }

            // The warm-up time is the start time of that window in minutes, so row 2 at 10 s gives
            // about 0.17 min. If even the last window fails, the full run time is reported.
            _results._resultWuptMinutes =
                cycleToLastValid < 0 ?
                this.Qv3_driftMinutes + this.Qv3_wuptMinutes :
                cycleTimesInSec[cycleToLastValid] / 60;

            // Adapt by closest lambda
            double[] limitLast = AdaptSpectrumToTargetLambdas.CalculateLinear(srcValues.Last(), xSample, nominalX, true);
            // Drift values come from the last window, interpolated onto the nominal wavelengths;
            // wavelengths outside the measured range stay null.
            var result = new double?[NominalX.Length];
            double fromX = xSample.First();
            double toX = xSample.Last();

            for (int i = 0; i < limitLast.Length; ++i)
            {
                if (nominalX[i] < fromX ||
                    nominalX[i] > toX)
                    continue;

                result[i] = limitLast[i];
            }

            _results._resultDeviationForNominalWavelengths = result;
        }

        /// <summary>
        /// Saves the values into into one file
        /// </summary>
        /// <param name="values">List of cycle values.</param>
        /// <param name="valuesX">Common X to corresponding values</param>
        /// <param name="appendix">Filename appendix</param>
        /// <param name="infoShort">Info short</param>
        /// <param name="infoLong">Info long</param>
        /// <param name="yType">Type of y-axis</param>
        private void SaveCyclesInFile(List<double[]> values, double[] valuesX, string appendix, string infoShort, string infoLong, string yType)
        {
            // A null or empty list writes nothing.
            if (!(values?.Count > 0)) return;

            SpectralMetaDataBase meta = new SpectralMetaDataBase();
            meta.SerialNumber = _deviceSerial;
            meta.Origin = "TestCenter V" + App.ApplicationInfo.FullVersion;
            meta.XType = "nm";
            meta.YType = yType;
            meta.ZType = "sec";
            meta.TimeStamp = _results._startTime;
            meta.InfoShort = infoShort;
            meta.InfoLong = infoLong;

            AspectFilePersistence asp = new AspectFilePersistence();
            MetaDataSpectrumCollection m = new MetaDataSpectrumCollection();

            // Each row becomes one spectrum whose z value is the cycle time of the same index, in
            // seconds.
            for (int i = 0; i < values.Count; ++i)
            {
                var s = new MetaDataSpectrum(new Spectrum(values[i], valuesX, _results._startTime), meta, _results._cycleTimesInSec[i], true);
                m.Add(s);
            }

            // The warm-up minutes are written without decimals, so 0.25 appears as 0.
            string warmUp = Qv3_wuptMinutes > 0 ? $"ColdStart_wupt{Qv3_wuptMinutes:F0}min" : "WarmStart";
            string fileId = GetResultFilenameNamePrefix(_results._startTime);

            asp.Filename = $"{_dataFolder}\\{fileId}_Drift_{warmUp}_{appendix}.dat";
            asp.Write(m, false);
        }

        /// <summary>
        /// Calculates the moving relative standard deviation over the given number of cycles.
        /// </summary>
        /// <param name="src">The source values per cycle.</param>
        /// <param name="dest">The resulting relative deviations.</param>
        /// <param name="startCycle">The first cycle to evaluate.</param>
        /// <param name="evaluationCycles">The number of cycles of the moving window.</param>
        /// <returns><c>false</c> if there are not enough values.</returns>
        public static bool CalcMovingDeviation(List<double[]> src, List<double[]> dest, int startCycle, int evaluationCycles)
        {
            // dest is cleared even when false is returned, so callers see an empty list on
            // failure.
            dest.Clear();

            // A window needs at least two cycles for the n - 1 divisor, and it must fit into src
            // from startCycle onward.
            if (evaluationCycles <= 1)
                return false;

            if (evaluationCycles + startCycle > (src?.Count ?? 0))
                return false;

            // Every row is taken to be as long as the first one.
            int maxIdx = src[0].Length;
            if (maxIdx <= 0)
                return false;

            int lastCycle = startCycle + evaluationCycles - 1;
            double[] sum = new double[maxIdx];
            double[] squareSum = new double[maxIdx];

            // Sums and squared sums of the first window are built once; each later window removes
            // the oldest cycle and adds the next one.
            for (int idx = 0; idx < maxIdx; ++idx)
            {
                for (int cycle = startCycle; cycle <= lastCycle; ++cycle)
                {
                    double v = src[cycle][idx];
                    sum[idx] += v;
                    squareSum[idx] += v * v;
                }
            }

            while (lastCycle < src.Count)
            {
                double[] values = new double[maxIdx];

                for (int idx = 0; idx < maxIdx; ++idx)
                {
                    // RMSE = Sqrt[ (1/(n-1)) * (SUM[i=1..n](x_i^2) - (SUM[i=1..n](x_i))^2 / n) ]
                    double value = Math.Abs(squareSum[idx] - sum[idx] * sum[idx] / evaluationCycles);
                    // The absolute value keeps a small negative difference caused by rounding from
                    // producing an invalid square root. Example: values 100, 102, 98 give sums 300
                    // and 30008; 30008 - 300² / 3 = 8, divided by 2 gives 4, and the square root 2
                    // is 2 % of the window's first value 100.
                    value /= (evaluationCycles - 1);

                    // Variances at or below 1e-20 give zero instead of a square root.
                    values[idx] = value > 1e-20 ? Math.Sqrt(value) : 0.0;

                    values[idx] *= 100;
                    // The deviation is expressed in percent of the value at the window's first
                    // cycle.
                    values[idx] /= src[startCycle][idx];
                }

                dest.Add(values);
                ++lastCycle;

                // The window slides only while a further cycle exists. The rows produced number
                // src.Count - evaluationCycles + 1.
                if (lastCycle < src.Count)
                {
                    for (int idx = 0; idx < maxIdx; ++idx)
                    {
                        double v = src[startCycle][idx];
                        sum[idx] -= v;
                        squareSum[idx] -= v * v;

                        v = src[lastCycle][idx];
                        sum[idx] += v;
                        squareSum[idx] += v * v;
                    }

                    ++startCycle;
                }
            }

            return true;
        }

        /// <summary>
        /// Performs the measurement cycle
        /// </summary>
        private bool CycleMeasurement(ISpectrometerDevice dev, int cycleNumb, double cycleMinutes, int firstDriftCycle)
        {
            int cycle = 0;
            // Warm-up duration; a cycle that starts earlier than this elapsed time actually falls
            // in the warm-up.
            TimeSpan TimeUntilCycleEndsInMinutes = TimeSpan.FromMinutes(Qv3_wuptMinutes);
            TimeSpan TotalTimeInMinutes = TimeSpan.FromMinutes(cycleMinutes);
            TimeSpan CyclePeriodInSec = TimeSpan.FromSeconds(Qv3_cycletimeSeconds);
            string sPhase = StringExtensions.Localize("WarmUpTime");
            bool bCanceled = false;
            bool isFirstCycle = true;

            // The stopwatch sets the schedule, so changes of the clock do not shift cycle times;
            // the wall clock is used only for the displayed end time.
            var wt = new Stopwatch();		// to be sure, especially when somebody will change the clock time (e.g. by summer time / winter time)
            wt.Start();
            // nextStepAt starts at the current elapsed time, so the first cycle is measured at
            // once.
            TimeSpan nextStepAt = wt.Elapsed;
            DateTime endTime = DateTime.Now + TotalTimeInMinutes; 
            string sRemainingTimeTitle = "RemainingTimeTitle{0}";
            string sRemainingTimeMask = "RemainingTimeDisplay{0}{1}{2}{3}{4}";

            do
            {
                // Progress counts the cycle about to be measured, so cycle 0 of 10 shows 10 %.
                double percent = 100 * (cycle + 1);
                percent /= cycleNumb;
                TimeSpan currentTime = wt.Elapsed;
                // Lag behind the schedule moves the estimated end. The remaining time is the total
                // minus the next due time, plus any wait still left before that due time.
                TimeSpan passedTime = currentTime > nextStepAt ? currentTime - nextStepAt : TimeSpan.FromSeconds(0);
                string[] sEstimatedTimeArray = new string[] { (endTime + passedTime).ToString(@"HH:mm") };
                TimeSpan spanToNextStep = TotalTimeInMinutes - nextStepAt;

                if (nextStepAt > currentTime)
                {
                    spanToNextStep += nextStepAt - currentTime;
                }

                string[] sRemainingTimeArray = new string[]
                {
                    $"{(spanToNextStep.Hours * 60 + spanToNextStep.Minutes):D2}",
                    $"{spanToNextStep.Seconds:D2}",
                    cycle.ToString(),
                    cycleNumb.ToString(),
                    sPhase
                };
                // Progress is shown on every pass, including while waiting, so the user can cancel
                // at any time; a false return ends the loop.
                bCanceled = !UILink.ShowProgressMessage(
                   sRemainingTimeMask,
                   percent,
                   isFirstCycle,
                   sRemainingTimeTitle,
                   30,
                   true,
                   sRemainingTimeArray,
                   sEstimatedTimeArray
                );
                isFirstCycle = false;

                if (!bCanceled)
                {
                    if (currentTime >= nextStepAt)
                    {
                        // A mismatch between the phase by elapsed time and the phase by cycle
                        // number is only logged; the cycle number decides the phase label.
                        bool actualIsWarmUp = currentTime < TimeUntilCycleEndsInMinutes;
                        bool isCurrentWarmUp = cycle < firstDriftCycle;
                        
                        if (isCurrentWarmUp != actualIsWarmUp)
                        {
                            // Show warning if actually warmup phase but user has manually specified fewer cycles
                            //  in active workflow profile than is calculated from step times of the TestSpec:
                            LogWarn($"Cycle {cycle} will be used as {(isCurrentWarmUp ? "warmup" : "drift")} instead of {(actualIsWarmUp ? "warmup" : "drift")}");
                        }

                        sPhase = StringExtensions.Localize(isCurrentWarmUp ? "WarmUpTime" : "DriftTime");
                        // The next due time advances by one period from the previous due time, not
                        // from the actual start, so delays do not add up over the run.
                        SingleMeasurement(dev, cycle, out DateTime cycleTime);
                        cycle++;
                        nextStepAt += CyclePeriodInSec;
                    }
                    else
                    {
                        // Polls every 200 ms until the next cycle is due.
                        Thread.Sleep(200);
                    }
                }
            } while (!bCanceled && cycle < cycleNumb);

            wt.Stop();

            // True means every cycle was measured.
            return !bCanceled;
        }

        private void GetModuleSerial(ISpectralMeasurementUnit smu, out List<string> listModuleSerialT, out List<string> listModuleSerialR, out List<string> listModuleSerialB)
        {
            // Collects each spectrum source's module serial by channel type. The lists can be
            // empty, but never null.
            listModuleSerialT = smu.SpectrumSources.Where(x => x.SpectralType == SpectralMeasurementChannelType.Transmission).Select(y => y.Module.ModuleSerial).ToList();
            listModuleSerialR = smu.SpectrumSources.Where(x => x.SpectralType == SpectralMeasurementChannelType.Reflection).Select(y => y.Module.ModuleSerial).ToList();
            listModuleSerialB = smu.SpectrumSources.Where(x => x.SpectralType == SpectralMeasurementChannelType.Bypass).Select(y => y.Module.ModuleSerial).ToList();
        }

        /// <summary>
        /// Performs single measurement and stores the results in files.
        /// </summary>
        /// <param name="dev">The device to measure.</param>
        /// <param name="cycle">The cycle to measure.</param>
        private int SingleMeasurement(ISpectrometerDevice dev, int cycle, out DateTime cycleTime)
        {
            var smu = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();

            bool isColdStart = Qv3_wuptMinutes > 0;
            GetModuleSerial(smu, out List<string> listModuleSerialT, out List<string> listModuleSerialR, out List<string> listModuleSerialB);
            // References are taken in every cycle when Qv3_cycleRef is 0, and otherwise in each
            // cycle divisible by it, e.g. 0, 2, 4 for 2.
            bool logReference = Qv3_cycleRef > 0;
            bool measureRef = !logReference || (logReference && cycle % Qv3_cycleRef == 0);
            cycleTime = DateTime.Now;
            string noteInitial = $"WarmUpTime in seconds: {Qv3_wuptMinutes * 60}";

            // Without the maximum reference, a reference cycle first updates the internal
            // reference. Its first scan goes to the dark files and not to the evaluation lists,
            // and the cycle time is taken again afterwards.
            if (!Qv3_useMaxRef && measureRef)
            {
                // measurement of dark current
                UpdateInternalRef(smu, logReference, out ChannelScan spec0, out ChannelScan spec1, out bool darkFromReference, true);
                SaveSpectraInFilesAndList(cycle, spec0, cycleTime, true, false, isColdStart, listModuleSerialT, listModuleSerialR, listModuleSerialB, noteInitial);
                cycleTime = DateTime.Now;
            }

            // Get and save spectrum
            smu.OperationBehaviour = SpectralOperationBehavior.COMPENSATED;
            // The unit is switched to compensated mode, and the lamp stabilization time is ensured
            // before the sample read.
            smu.ApplyParameter();
            int compId = TcHardwareDeviceManager.EnsureRequiredLampStabilizationTime(smu, UILink, false);
            var spec = smu.Read();

            if (Qv3_useMaxRef)
            {
                // On reference cycles a second read uses the sample maximum as reference, and then
                // the mode is set back to plain compensated.
                if (measureRef)
                {
                    smu.OperationBehaviour = SpectralOperationBehavior.COMPENSATED | SpectralOperationBehavior.USE_SAMPLE_MAX_AS_REF;
                    smu.ApplyParameter();
                    var sample = smu.Read();
                    smu.OperationBehaviour = SpectralOperationBehavior.COMPENSATED;
                    smu.ApplyParameter();

                    // add new max. reference
                    var sources = sample.GetSpectralChannelDataArray();

                    if (sources != null && sources.Length > 0)
                    {
                        if (sources.Length > 1)
                        {
                            LogWarn("Maximum with more than 1 sample channel");
                        }

                        // The first channel is relabeled as bypass, so the file and relative power
                        // code treat it as the reference spectrum. Cycles without a reference
                        // reuse it through _lastMaxRefChannelData.
                        var maxcd = sources[0];
                        maxcd.Data.ExtendedInfo.SourceType = CALREFEN.Common.Constants.SpectralMeasurementChannelType.Bypass;
                        spec.Add(maxcd);
                        _lastMaxRefChannelData = maxcd;
                    }
                }
                else if (_lastMaxRefChannelData != null)
                {
                    spec.Add(_lastMaxRefChannelData);
                }
            }

            // The sample read, including any added reference channel, goes to the files and to the
            // evaluation lists.
            SaveSpectraInFilesAndList(cycle, spec, cycleTime, false, false, isColdStart, listModuleSerialT, listModuleSerialR, listModuleSerialB, noteInitial);

            // Get numerical data
            var dData = spec?.GetNumericalChannelDataArray();

            // save ALL values into file:
            AppendNumericalResultsToFiles(cycle, dData, cycleTime);

            // Returns the compensation id from the stabilization step.
            return compId;
        }

        private void SaveSpectraInFilesAndList(int cycle, ChannelScan ch, DateTime cycleTime, bool isDark, bool isRaw, bool isColdStart, List<string> listModuleSerialSampleT, List<string> listModuleSerialSampleR, List<string> listModuleSerialBypass, string noteForCycle0)
        {
            var spectra = ch?.GetSpectralChannelDataArray().Select(x => x.Data).ToArray();
            // Only the first channel of each type is stored.
            var sT =
                (spectra != null) ?
                Array.Find(spectra, x => x.ExtendedInfo.SourceType == CALREFEN.Common.Constants.SpectralMeasurementChannelType.Transmission) :
                null;

            var sR =
                (spectra != null) ?
                Array.Find(spectra, x => x.ExtendedInfo.SourceType == CALREFEN.Common.Constants.SpectralMeasurementChannelType.Reflection) :
                null;

            var sB =
                (spectra != null) ?
                Array.Find(spectra, x => x.ExtendedInfo.SourceType == CALREFEN.Common.Constants.SpectralMeasurementChannelType.Bypass) :
                null;

            if (sT != null)
            {
                string fileName = GetFileName(cycleTime, isDark, SpectralType.Transmission, isRaw, isColdStart, listModuleSerialSampleT, out string key);
                AppendSpectraToFiles(cycle, sT, fileName, key, noteForCycle0);
            }

            if (sR != null)
            {
                string fileName = GetFileName(cycleTime, isDark, SpectralType.Reflection, isRaw, isColdStart, listModuleSerialSampleR, out string key);
                AppendSpectraToFiles(cycle, sR, fileName, key, noteForCycle0);
            }

            if (sB != null)
            {
                // Under the maximum reference the synthetic bypass channel is filed under the
                // transmission modules, or under the reflection modules when there are none.
                var ms = listModuleSerialBypass;
                if (this.Qv3_useMaxRef)
                {
                    if (listModuleSerialSampleT != null && listModuleSerialSampleT.Count > 0)
                    {
                        ms = listModuleSerialSampleT;
                    }
                    else if (listModuleSerialSampleR != null && listModuleSerialSampleR.Count > 0)
                    {
                        ms = listModuleSerialSampleR;
                    }
                }

                string fileName = GetFileName(cycleTime, isDark, SpectralType.Bypass, isRaw, isColdStart, ms, out string key);
                AppendSpectraToFiles(cycle, sB, fileName, key, noteForCycle0);
            }

            // Dark spectra stop here: they go to files only, not into the lists or the times.
            if (isDark)
            {
                return;
            }

            // Cycle 0 sets the wavelengths where they are not yet set, records the start time and
            // clears the time list, so all times are seconds after cycle 0.
            if (cycle == 0)
            {
                this._results._xT ??= sT?.WavelengthArray.GetLine(0);
                this._results._xR ??= sR?.WavelengthArray.GetLine(0);
                this._results._xB ??= sB?.WavelengthArray.GetLine(0);
                this._results._startTime = cycleTime;
                this._results._cycleTimesInSec.Clear();
            }

            // add sample to spectra list
            if (sT != null)
            {
                this._results._listSamplesT.Add(sT);
            }

            if (sR != null)
            {
                this._results._listSamplesR.Add(sR);
            }

            if (sB != null)
            {
                this._results._listSamplesB.Add(sB);
            }

            this._results._cycleTimesInSec.Add((cycleTime - this._results._startTime).TotalSeconds);
        }

        /// <summary>
        /// Computes relative power from sample and bypass spectra.
        /// </summary>
        /// <param name="smu">The single measurement unit to evaluate.</param>
        /// <param name="modules">The serial numbers of the measured spectrometer modules.</param>
        /// <returns><c>false</c> if no Transmission spectra available nor Reflection spectra,
        /// <c>true</c> anyway (might possibly be none for Bypass in case of single beam hardware).</returns>
        private bool CalcRelativePower(ISpectralMeasurementUnit smu, out string modules)
        {
            // ********************************************
            // Calculate relative power
            // ********************************************
            GetModuleSerial(smu, out List<string> listModuleSerialT, out List<string> listModuleSerialR, out List<string> listModuleSerialB);
            modules = null;
            List<string> sampleModules = null;
            var samples = this._results._listSamplesT;
            double[] x = this._results._xT;
            // Transmission spectra are preferred and reflection is used only when there are none;
            // having neither is a failure.
            int count = samples?.Count ?? 0;

            if (count == 0)
            {
                samples = this._results._listSamplesR;
                x = this._results._xR;
                count = samples?.Count ?? 0;

                if (count == 0)
                {
                    LogError(" No result spectra available");
                    return false;
                }

                sampleModules = listModuleSerialR;
                LogInfo($"Usage of reflection values");
            }
            else
            {
                sampleModules = listModuleSerialT;
                LogInfo($"Usage of transmission values");
            }

            // modules joins the sample module serials, e.g. M1_M2, and later becomes part of the
            // deviation file name.
            modules = string.Join("_", sampleModules);
            int bypassCount = this._results._listSamplesB?.Count ?? 0;
            bool useBypass = bypassCount > 0;

            if (useBypass)
            {
                // Bypass spectra are paired by index, so a count mismatch drops the double beam
                // evaluation entirely.
                if (bypassCount != count)
                {
                    LogWarn($"Number of sample spectra ({count}) does not match number of bypass spectra ({bypassCount})");
                    useBypass = false;
                }
            }

            if (useBypass)
            {
                if ((listModuleSerialB?.Count ?? 0) > 0)
                {
                    modules += "_" + string.Join("_", listModuleSerialB);
                }
            }

            // Each sample is paired with the bypass of the same cycle, and the results are
            // appended to the single and double beam lists in _results.
            for (int i = 0; i < count; i++)
            {
                var spec = samples[i];
                var bypass = useBypass ? this._results._listSamplesB[i] : null;

                CalcAndAppendRelativePower(spec, bypass, x, this._results._xB, this._results._relativePowerSb, this._results._relativePowerDb);
            }

            this._results._xRelativePower = x;
            return true;
        }

        /// <summary>
        /// Calculates the relative values. Given list with absolute values is set up with sample signals.
        /// </summary>
        /// <param name="sample">The sample spectrum.</param>
        /// <param name="bypass">The bypass spectrum.</param>
        /// <param name="valuesX">Wavelengths of sample spectrum.</param>
        /// <param name="bypassX">Wavelengths of bypass spectrum.</param>
        /// <param name="listSb">Single beam power file.</param>
        /// <param name="listDb">Double beam power file.</param>
        private static void CalcAndAppendRelativePower(
            Spectrum sample,
            Spectrum bypass,
            double[] valuesX,
            double[] bypassX,
            List<double[]> listSb,
            List<double[]> listDb)
        {
            if (sample == null)
                return;

            // Spectra from a module-specific execution step add nothing to either list.
            if (sample.ExtendedInfo.ExecutionStep.IsModuleSpecific())
                return;

            double[] sampleValues = sample?.GetLine(0);
            double[] bypassValues = bypass?.GetLine(0);
            // The single beam result is the raw sample line.
            listSb.Add(sampleValues);

            if (bypassValues != null)
            {
                // Set up additional double beam result:
                // #cubic because of probably different x values among bypass and sample
                double[] newBypassValues = AdaptSpectrumToTargetLambdas.CalculateCubic(bypassValues, bypassX, valuesX, true);
                // The double beam value is the sample divided by the bypass, after cubic
                // interpolation of the bypass onto the sample wavelengths.
                double[] dbResults = new double[sampleValues.Length];

                for (int i = 0; i < sampleValues.Length; i++)
                {
                    dbResults[i] = sampleValues[i] / newBypassValues[i];
                }

                listDb.Add(dbResults);
            }
        }

        /// <summary>
        /// Append values into files.
        /// </summary>
        /// <param name="cycle">The processed cycle.</param>
        /// <param name="numericalData">The numerical data.</param>
        /// <param name="cycleTime">The time of measurement.</param>
        private void AppendNumericalResultsToFiles(int cycle, NumericalChannelData[] numericalData, DateTime cycleTime)
        {
            if (numericalData == null || numericalData.Length == 0)
                return;

            foreach (NumericalChannelData numData in numericalData)
            {
                // Localized channel names become file-safe keys, and each key gets one file and
                // one series.
                var numDataName = numData.SourceName.IsEncodedLocalizableText() ? numData.SourceName.Localize() : numData.SourceName;
                string key = FileSystemUtility.RemoveInvalidFilePathCharacters(numDataName);
                NumericResults NR;

                if (this._dictNumericResults.ContainsKey(key))
                {
                    NR = this._dictNumericResults[key];
                }
                else
                {
                    // A new key fixes its file name and time origin from the cycle time at which
                    // it is first seen.
                    string fileId = this.GetResultFilenameNamePrefix(cycleTime);
                    string file = $"{this._dataFolder}\\{fileId}_Drift_{key}.dat";
                    NR = new NumericResults
                    {
                        _asp = new AspectFilePersistence { Filename = file }
                    };
                    NR._metaInfo.TimeStamp = cycleTime;
                    NR._metaInfo.SerialNumber = this._deviceSerial;
                    NR._metaInfo.Origin = "TestCenter V" + App.ApplicationInfo.FullVersion;
                    NR._metaInfo.InfoShort = key;
                    NR._metaInfo.XType = "sec";

                    // The unit follows the measurement type; any other type gets an empty unit.
                    switch (numData.NumericalMeasurementType)
                    {
                        case NumericalMeasurementType.Temperature:
                            {
                                NR._metaInfo.YType = "°C";
                            }
                            break;

                        case NumericalMeasurementType.Voltage:
                            {
                                NR._metaInfo.YType = "mV";
                            }
                            break;

                        case NumericalMeasurementType.Current:
                            {
                                NR._metaInfo.YType = "mA";
                            }
                            break;

                        case NumericalMeasurementType.Distance:
                            {
                                NR._metaInfo.YType = "mm";
                            }
                            break;

                        default:
                            {
                                NR._metaInfo.YType = "";
                            }
                            break;
                    }

                    this._dictNumericResults.Add(key, NR);
                }

                // Times are seconds since the key's first entry. The whole series so far is
                // rewritten every cycle, so the file always holds all values.
                NR._x.Add((cycleTime - NR._metaInfo.TimeStamp).TotalSeconds);
                NR._y.Add(numData.Data);
                var spectrum = new Spectrum(NR._y.ToArray(), NR._x.ToArray());
                MetaDataSpectrum metaSpectrum = new MetaDataSpectrum(spectrum, NR._metaInfo, null, false);
                NR._asp.Write(metaSpectrum, true);
            }
        }

        /// <summary>
        /// Updates the note for spectra files.
        /// </summary>
        /// <param name="key">The file-key used at creation.</param>
        /// <param name="note">The note to append.</param>
        private void UpdateNoteOfSpectraFile(string key, string note)
        {
            if (_dictSpectraFiles.ContainsKey(key))
            {
                var aspFile = _dictSpectraFiles[key];
                aspFile.Read();
                var spec = aspFile.MetaSpectra;
                spec[0].MetaDataBase.InfoShort = note;
                aspFile.WriteAtOnce(spec, true);
            }
        }

        /// <summary>
        /// Saves the spectrum into specific file.
        /// </summary>
        /// <param name="cycle">The processed cycle.</param>
        /// <param name="spectrum">The spectrum to store.</param>
        /// <param name="fileName">The target file's name.</param>
        /// <param name="key">The key used for storage.</param>
        private void AppendSpectraToFiles(int cycle, Spectrum spectrum, string fileName, string key, string note)
        {
            // Nothing is written when the spectrum or the file name is null; the name is null when
            // the type has no modules.
            if (spectrum == null || fileName == null)
                return;

            SerialAspectFilePersistence asp = null;

            // The first call for a key creates and caches the writer with that call's file name;
            // later cycles reuse it, so the first cycle fixes the file name.
            if (this._dictSpectraFiles.TryGetValue(key, out SerialAspectFilePersistence aspTarget))
            {
                asp = aspTarget;
            }
            else
            {
                asp = new SerialAspectFilePersistence
                {
                    Filename = fileName,
                };
                asp.UseMetaDataForWriting = true;
                this._dictSpectraFiles.Add(key, asp);
            }

            var target = new MetaDataSpectrum(spectrum);

            // The note goes only into the spectrum of cycle 0.
            if (cycle == 0 && !string.IsNullOrEmpty(note))
            {
                target.MetaDataBase.InfoShort = note;
            }

            // The flag passed to Append is false only for cycle 0.
            asp.Append(target, cycle != 0);
        }

        /// <summary>
        /// Gets the filename for storage and output
        /// </summary>
        /// <param name="cycleTime">The cycle time.</param>
        /// <param name="isDark">Whether it is dark current.</param>
        /// <param name="spectralType">The spectral type of evaluated module.</param>
        /// <param name="isRaw">Whether raw spectral measurement unit behavior is configured.</param>
        /// <param name="isColdStart">Whether cold start is configured.</param>
        /// <param name="listModuleSerial">Serial number combinations/grid of modules to the evaluated measurement unit.</param>
        /// <param name="key">Output. The unique tag to distinguish spectral output files by content.</param>
        /// <returns>The file name for storage and output.</returns>
        private string GetFileName(DateTime cycleTime, bool isDark, SpectralType spectralType, bool isRaw, bool isColdStart, List<string> listModuleSerial, out string key)
        {
            // No modules of the type means no file; callers then skip writing or treat the file as
            // not required.
            if (listModuleSerial == null || listModuleSerial.Count == 0)
            {
                key = null;
                return null;
            }

            string fileId = GetResultFilenameNamePrefix(cycleTime);
            string suff1 = isColdStart ? "ColdStart" : "WarmStart";
            string suff3 = string.Join("_", listModuleSerial);
            string suff5 = isRaw ? "_raw" : "";
            string suff4 = isDark ? "_dark" : "";
            string suff2 =
                spectralType == SpectralType.Bypass ?
                "Bypass" :
                "Sample";

            // Example: cold start, dark, sample, modules M1 and M2 give the key
            // ColdStart_dark_Sample_M1_M2 and a .sdat file of that name after the prefix and
            // _Drift_ in _dataFolder. Transmission and reflection both map to Sample.
            key = $"{suff1}{suff4}_{suff2}{suff5}_{suff3}";
            return $"{_dataFolder}\\{fileId}_Drift_{key}.sdat";
        }

        /// <summary>
        /// Configures spectrometer devices' measurement units to measure spectra necessary for task.
        /// </summary>
        /// <param name="dev">The device to handle.</param>
        private void PrepareMeasurementPara(ISpectrometerDevice dev)
        {
            // Every spectral unit of the device is configured, not only the first.
            foreach (var smu in dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                PrepareMeasurementPara(smu);
            }
        }

        /// <summary>
        /// Configures spectrometer measurement unit to measure spectra necessary for task.
        /// </summary>
        /// <param name="smu">The measurement unit to handle.</param>
        private void PrepareMeasurementPara(ISpectralMeasurementUnit smu)
        {
            if ((smu.GetUnitParameter() is SpectralUnitParameter bgPara))
            {
                // Sets compensated operation with no result mode for samples or references, the
                // listed compensations and Qv3_average for every module, then applies the
                // parameters and shows them as a status message.
                bgPara.OperationBehaviour = SpectralOperationBehavior.COMPENSATED;
                bgPara.ResultMode = ModuleResultFlags.NoResult;
                bgPara.ResultModeForReferences = ModuleResultFlags.NoResult;
                bgPara.Compensations = ModuleCompensationFlags.Matrix | ModuleCompensationFlags.SpectralSensitivity | ModuleCompensationFlags.Nonlinearity | ModuleCompensationFlags.None;

                for (int module = 0; module < bgPara.ModuleParameters.Count; module++)
                {
                    bgPara.ModuleParameters[module].Average.Value = this.Qv3_average;
                }

                smu.SetUnitParameter(bgPara);
                smu.ApplyParameter();

                // Append new para as status message
                ShowMeasParaAsStatusMessage(smu, true);
            }
        }
        #endregion task specific

        #region private classes

        #region NumericResults
        /// <summary>
        /// Writer, metadata and x/y series of one numeric channel, kept from cycle to cycle.
        /// </summary>
        private class NumericResults
        {
            public AspectFilePersistence _asp;

            public SpectralMetaDataBase _metaInfo = new SpectralMetaDataBase();

            public List<double> _x = new List<double>(), _y = new List<double>();
        }
        #endregion NumericResults

        #region SpectraResults

        /// <summary>
        /// Wrapper for calculated spectra
        /// </summary>
        private class SpectraResults
        {
            public double[] _xT, _xR, _xB, _xRelativePower;                 // the x values of the evaluated spectra / pixel
            public List<double[]> _relativePowerSb, _relativePowerDb;          // the Single- and Double-beam relative power of the evaluated spectra

            public List<double> _cycleTimesInSec;                        // the time linked to the spectra
            /// <summary>
            /// Time of cycle 0; SaveCyclesInFile uses it for the metadata and the file prefix.
            /// </summary>
            public DateTime _startTime;
            public int _firstDriftCycle;
            public List<double[]> _deviationSb, _deviationDb;          // the Single- and Double-beam result of the evaluated spectra (RMSE of drift)

            public List<Spectrum> _listSamplesT, _listSamplesR, _listSamplesB;        // the spectra in the evaluation cycles

            /// <summary>
            /// Drift per nominal wavelength, null where the wavelength lies outside the measured
            /// range.
            /// </summary>
            public double?[] _resultDeviationForNominalWavelengths;
            /// <summary>
            /// Warm-up time in minutes as found by InterpretDeviationResults.
            /// </summary>
            public double? _resultWuptMinutes;

            public SpectraResults()
            {
                // Starts with empty lists and _firstDriftCycle at -1; the x arrays stay null until
                // cycle 0 or loading sets them.
                this._xT = null;
                this._xR = null;
                this._xB = null;
                this._xRelativePower = null;
                this._relativePowerSb = new List<double[]>();
                this._relativePowerDb = new List<double[]>();
                this._cycleTimesInSec = new List<double>();
                this._firstDriftCycle = -1;

                this._deviationSb = new List<double[]>();
                this._deviationDb = new List<double[]>();

                this._listSamplesT = new List<Spectrum>();
                this._listSamplesR = new List<Spectrum>();
                this._listSamplesB = new List<Spectrum>();

                this._resultDeviationForNominalWavelengths = null;
                this._resultWuptMinutes = null;
            }
        }
        #endregion SpectraResults        
        #endregion private classes
        #endregion private
    }
}
