/*
 * Runs a wavelength-accuracy test on a spectrometer against up to three wavelength standards and
 * records the peak offsets in protocol test data. InitializeParameters trims the per-standard spec
 * arrays to a common count and builds nominal and tolerance limits for each standard.
 * TryGetProtocolInitialTestData uses those limits to build one protocol entry: a text result per
 * standard, a deviation result per nominal wavelength, and optionally a mean result.
 * ExecuteOperations ensures a reference, then for each standard it positions the filter changer or
 * asks the user, reads and normalizes a spectrum, saves it, checks plausibility and locates peaks.
 * CalcResults stores the deviations in _results, and FillResults copies them into the protocol
 * results by identifier. The measurement loop repeats while the saved result asks for a retry, may
 * switch WaveTrace compensation on for the later passes, and restores the earlier setting
 * afterwards.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.Math.Film.FFT;
using CALREFEN.Referencing;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.Tests.ProtocolCheck;
using static CALREFEN.Driver.Constants.FilterChangerUsageExtensions;

namespace Tool.TestCenter.Workflow.SpectralTests
{
    /// <summary>
    /// Each test index i (0..2) pairs Qv7_std[i], Precision[i], NominalMean[i] and the optional
    /// CheckMin, CheckLeft and CheckRight entries with the limits built from T{i+1}NominalX and
    /// T{i+1}ToleranceX. These arrays are indexed together throughout, which is why CheckMeasPara
    /// trims them to a common length first.
    /// </summary>
    [TaskName("TC-QV.07")]
    public class TcTest_QV07_WavelengthAccuracy : TcTaskRegistrar
    {
        #region TestSpec

        /// <summary>
        /// Number of averages
        /// </summary>
        [TestSpecParam(
            Name = "Average", Table = "param", DeveloperTestValue = "10")]
        public uint Average { get; set; }

        /// <summary>
        /// Metric unit string
        /// </summary>
        [TestSpecParam(Name = "Unit", Table = "param")]
        public string Unit { get; set; }

        /// <summary>
        /// STD 1..3 with Filter Changer 1..3 position
        /// </summary>
        [TestSpecParam(Name = "qv7_t{0}_std", Table = "param", IndexFrom = 1,
            DeveloperTestValue = new string[] { "Wellenlängenstandard 1", "Wellenlängenstandard 2" })]
        public string[] Qv7_std { get; set; }

        /// <summary>
        /// decimal places for test 1 .. 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t{0}_nom", Table = "decpl", IndexFrom = 1,
            DeveloperTestValue = "2")]
        public uint[] Precision { get; set; }

        /// <summary>
        /// Mean wavelength offset for (if >= 950nm) for test 1 .. 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t{0}_mean", Table = "max", IndexFrom = 1,
            DeveloperTestValue = "0.22")]
        public double[] NominalMean { get; set; }

        /// <summary>
        /// Checkvalues Min (ymin) for test 1 .. 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t{0}_check", Table = "min", IndexFrom = 1,
            DeveloperTestValue = "41")]
        public double[] CheckMin { get; set; }

        /// <summary>
        /// Checkvalue XLeft for test 1 .. 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t{0}_wlchl", Table = "param", IndexFrom = 1,
            DeveloperTestValue = "701")]
        public double[] CheckLeft { get; set; }

        /// <summary>
        /// Checkvalue XRight for test 1 .. 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t{0}_wlchu", Table = "param", IndexFrom = 1,
            DeveloperTestValue = "1001")]
        public double[] CheckRight { get; set; }

        /// <summary>
        /// nominal X values for standard 1
        /// </summary>
        [TestSpecParam(Name = "qv7_t1_wl", Table = "param", IndexFrom = 1,
                DeveloperTestValue = new double[] { 100d, 400d, 700d, 1000d, 1300d, 1600d, 1900d })]
        public double[] T1NominalX { get; set; }

        /// <summary>
        /// Tolerance X values for standard 1
        /// </summary>
        [TestSpecParam(Name = "qv7_t1_nom", Table = "max", IndexFrom = 1,
            DeveloperTestValue = new double[] { 0.1, 0.15, 0.15, 0.18, 0.12, 0.14, 0.16 })]
        public double[] T1ToleranceX { get; set; }

        /// <summary>
        /// nominal X values for standard 2
        /// </summary>
        [TestSpecParam(Name = "qv7_t2_wl", Table = "param", IndexFrom = 1,
                DeveloperTestValue = new double[] { 100d, 400d, 700d, 1000d, 1300d, 1600d, 1900d })]
        public double[] T2NominalX { get; set; }

        /// <summary>
        /// Tolerance X values for standard 2
        /// </summary>
        [TestSpecParam(Name = "qv7_t2_nom", Table = "max", IndexFrom = 1,
            DeveloperTestValue = new double[] { 0.1, 0.15, 0.15, 0.18, 0.12, 0.14, 0.16 })]
        public double[] T2ToleranceX { get; set; }

        /// <summary>
        /// nominal X values for standard 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t3_wl", Table = "param", IndexFrom = 1,
                DeveloperTestValue = new double[] { 100d, 400d, 700d, 1000d, 1300d, 1600d, 1900d })]
        public double[] T3NominalX { get; set; }

        /// <summary>
        /// Tolerance X values for standard 3
        /// </summary>
        [TestSpecParam(Name = "qv7_t3_nom", Table = "max", IndexFrom = 1,
            DeveloperTestValue = new double[] { 0.1, 0.15, 0.15, 0.18, 0.12, 0.14, 0.16 })]
        public double[] T3ToleranceX { get; set; }

        #endregion TestSpec

        #region Public methods

        /// <summary>
        /// Returns false when the base initialisation fails, when no standard can be configured, or
        /// when a configured standard lacks valid wavelength limits. On success, _testCounter and
        /// _testLimits are ready for protocol setup and measurement.
        /// </summary>
        public override bool InitializeParameters(string specName)
        {
            // Cleared first, so a failing base call leaves no limits from an earlier spec behind.
            _testLimits = null;
            var result = base.InitializeParameters(specName);
            if (result)
            {
                // CheckMeasPara also shortens the spec arrays, so it must run before anything
                // indexes them by test index.
                _testCounter = CheckMeasPara();
                if (_testCounter <= 0)
                {
                    LogError(nameof(InitializeParameters) + ": inconsistent or missing measurement parameter");
                    return false;
                }

                _testLimits = new TestLimit[_testCounter];
                // CheckTestLimits returns true without doing anything for indexes at or beyond
                // _testCounter. With two standards, only the first two calls check data.
                if (!CheckTestLimits(_testLimits, 0, T1NominalX, T1ToleranceX))
                {
                    LogError(nameof(InitializeParameters) +
                            ": inconsistent or missing values for wavelength limits standard 1");
                    return false;
                }

                if (!CheckTestLimits(_testLimits, 1, T2NominalX, T2ToleranceX))
                {
                    LogError(nameof(InitializeParameters) +
                            ": inconsistent or missing values for wavelength limits standard 2");
                    return false;
                }

                if (!CheckTestLimits(_testLimits, 2, T3NominalX, T3ToleranceX))
                {
                    LogError(nameof(InitializeParameters) +
                            ": inconsistent or missing values for wavelength limits standard 3");
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns Continue once the retry loop ends, whatever the measured status. Only a missing
        /// device or an exception gives AbortAndSummaryPage.
        /// </summary>
        public override TcTaskResult ExecuteOperations()
        {
            var dev = GetDevice<CALREFEN.Driver.Spectrometer.Centaurus.Devices.RalsaRo3000Rev11Device>();
            if (dev == null)
            {
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Remembered so that the finally block de-initialises only a device that this task
            // initialised itself.
            var initializedBefore = IsInitializedWithProfile(dev);

            CALREFEN.Driver.ISpectralMeasurementUnit smu = null;
            try
            {
                // Only initialize if not already initialized
                if (!initializedBefore)
                {
                    UILink.ShowStatusMessage("ActionInitializingHwDevice");
                    InitHardware(dev);
                }

                // Sets _deviceSerial and _dataFolder and clears _results; the serial and folder
                // are used later for saved spectra and log text.
                smu = PrepareExecutionAttributes(dev);
                // Parameters are applied once before the loop, so every retry measures with the
                // same averaging and flags.
                PrepareMeasurementPara(smu);

                // canControlWaveTrace decides whether a failed pass may offer switching
                // compensation on. The out flag, together with the meas-para flag, tells whether
                // compensation was already in effect before this task.
                var canControlWaveTrace = TcHardwareDeviceManager.IsSwitchToWaveTracePossible(smu, out bool hasWaveTraceCompensation);

                var waveTraceCompensationInMeasPara = TcHardwareDeviceManager.UseWaveTraceCompensationInMeasPara(smu);
                var useWaveTraceCompensation = waveTraceCompensationInMeasPara && hasWaveTraceCompensation;

                var orderType = DataContext?.ProductionOrder?.Value;

                // Only an order of type ProductionOrder suppresses the WaveTrace offer after a
                // failed pass.
                var orderTypeAsPO =
                    ProductionOrderModel.OrderType.ProductionOrder ==
                    ProductionOrderModel.TryGetOrderType(ref orderType);

                var productConfig = TcCenterTaskBase.GetWorkflowController().DataContext.ActiveDeviceProfile;

                var taskResult = TcTaskResult.Unknown;
                // Each pass measures all configured standards from scratch and repeats while
                // SaveResult returns Retry.
                do
                {
                    string errorLocString = null;
                    ErrorDisplayType errorDisplayType = ErrorDisplayType.Error;

                    // Clears _results and the values in _testData, so a retry never mixes values
                    // with the previous pass.
                    OnResetData();
                    // Filter changer moves and status messages are used only when at least one
                    // filter changer is required; otherwise the user is asked to place each
                    // standard.
                    bool showFilterChangerMessages = (RequiredFilterChangers > 0);
                    var forceRecordReference = false;
                    // When no reference is available, the standards loop is skipped and the error
                    // text from the else branch goes to SaveResult.
                    if (TcHardwareDeviceManager.EnsureReference(
                        smu,
                        UILink,
                        ReferenceMeasurementType.ReferenceBasic,
                        forceRecordReference,
                        _dataFolder,
                        productConfig,
                        out SpectralReferenceMeasurementResult rslt,
                        showFilterChangerMessages ? DataContext.GetCurrentTestBlock() : null,
                        null,
                        true,
                        out var referenceStored))
                    {
                        AddWaveTraceComment(smu);
                        // Unit "mAU" (compared case-insensitively) means absorbance data, where
                        // standards show maxima; any other unit treats them as minima. This flag
                        // sets the peak direction for both the plausibility check and the peak
                        // search.
                        var inAbsorbance = string.Compare(Unit, "mAU", StringComparison.InvariantCultureIgnoreCase) == 0;
                        for (var i = 0; i < _testCounter; i++)
                        {
                            // The entry is added before any check, so _results[i] matches test
                            // index i even when this standard is later skipped with continue.
                            _results.Add(new SpectraResults());

                            var usedFcPosition = false;

                            // Returns the filter changer usages for this standard and, through the
                            // out parameter, its position name, which is used in messages and in
                            // the plausibility text.
                            var filterChangerPositionUsages = Qv7_std[i].FilterChangerPosToUsages(out var filterChangerPos);
                            var chName = GetStandardBezeichner(i);

                            string resultId = GetTestId(i);
                            // Renames the text result that InitProtocolTestData created for this
                            // index to the label resolved at run time.
                            _testData[0].TestResultsList.Find(x => x.Identifier == resultId).Name = chName;

                            if (showFilterChangerMessages)
                            {
                                TcFilterChangerManager.MoveFilterChangerTo(TestCenterApplicationController.FilterChangers, filterChangerPositionUsages);
                                if (filterChangerPositionUsages.Count > 0)
                                {
                                    if (filterChangerPos.CompareTo(chName) == 0)
                                    {
                                        chName = string.Empty;
                                    }

                                    // A blank position name falls back to the generic
                                    // PrepareMeasurement message id.
                                    string msgId = string.IsNullOrWhiteSpace(filterChangerPos) ? "PrepareMeasurement" : filterChangerPos;
                                    UILink.ShowStatusMessage(msgId);
                                    usedFcPosition = true;
                                }
                            }

                            // if filter changer is used, no OK/Cancel message required
                            if (!usedFcPosition)
                            {
                                // When the position name equals the label, the label is blanked so
                                // the user message does not show the same text twice.
                                if (filterChangerPos.CompareTo(chName) == 0)
                                {
                                    chName = string.Empty;
                                }

                                // Any button other than OK stops the remaining standards. The
                                // break leaves only the for loop, so SaveResult still runs with a
                                // warning-level user-abort text.
                                if (UILink.ShowUserMessage("PrepareMeasurement", filterChangerPos, chName,
                                    UserMessageType.Ok) != ButtonResult.ButtonOk)
                                {
                                    errorLocString = "ActionUserAbort";
                                    errorDisplayType = ErrorDisplayType.Warning;
                                    break;
                                }
                            }

                            // get the required time of the lamp module stable from spec and
                            // make sure that the moment of the current measurement is greater than this time
                            TcHardwareDeviceManager.EnsureRequiredLampStabilizationTime(smu, UILink);

                            // Now read the sample
                            var result = smu.Read();
                            // The serial numbers of all modules in the spectrum metadata, joined
                            // with "_", become the appendix of the saved file name.
                            var smpl = GetNormalizedSpectrum(result, inAbsorbance);
                            var prefix = string.Join("_", smpl.ExtendedInfo.ListMetaInfoModule.Select(x => x.SerialNumber));
                            // In simulation with the interactive UI link, a stored standard
                            // spectrum may replace the read one; cancelling the dialog keeps the
                            // simulated read.
                            if (smu.IsSimulated && UILink is Tasks.UILink)
                            {
                                var filename = UILink.ShowFileSelector("SelectNormalizedSample", "Wavelength standards|*.dat");
                                if (!string.IsNullOrEmpty(filename))
                                {
                                    // The read timestamp is kept and put back on the loaded
                                    // spectrum, so the saved file name uses the time of this
                                    // measurement.
                                    var timestamp = smpl.TimeStamp;
                                    var metaData = default(AspectMetaData);
                                    smpl = SpectrumExtensions.LoadFromAspectFile(filename, ref metaData);

                                    // If the loaded file cannot be normalized, this standard is
                                    // skipped and its _results entry keeps no deviations.
                                    smpl = GetNormalizedSpectrum(smpl, inAbsorbance);
                                    if (smpl == null)
                                    {
                                        continue;
                                    }

                                    smpl.TimeStamp = timestamp;
                                }
                            }

                            // Saved before the plausibility check, so rejected spectra are also
                            // kept on disk; a null spectrum is ignored inside.
                            SaveSpectrumInFile(smpl, prefix, i);

                            // A failure sets a warning-level text and skips peak evaluation for
                            // this standard only; later standards are still measured. If several
                            // standards fail, SaveResult sees only the last text.
                            if (!PlausibilityCheck(i, smpl, filterChangerPos, inAbsorbance, out var sErrorMessage, out var sErrorParameters))
                            {
                                errorLocString = string.Format(sErrorMessage.Localize(), sErrorParameters);
                                errorDisplayType = ErrorDisplayType.Warning;

                                LogError(errorLocString);
                                continue;
                            }

                            // MergeWavelength is the lower bound for wavelengths that count toward
                            // the mean deviation; CalcResults replaces values below 800 with 950.
                            CalcResults(i, smpl, smu.MergeWavelength, inAbsorbance);
                        }
                    }
                    else
                    {
                        // Without a detailed error from the reference attempt, the localized
                        // user-abort text is used.
                        errorLocString = rslt?.DetailedError ?? "ActionUserAbort".Localize();
                        LogError($"Reference not available for SN{_deviceSerial} ({errorLocString})");
                    }

                    // Fills the measured values, shows and stores them, and its return value alone
                    // decides whether the loop repeats.
                    taskResult = SaveResult(errorLocString, errorDisplayType);

                    // in case of unsuccessful measurement, check if result could be improved by enabling WaveTrace compensation
                    if ((taskResult == TcTaskResult.Retry) && !useWaveTraceCompensation && !orderTypeAsPO && canControlWaveTrace)
                    {
                        // Ask user, if WaveTrace compensation should be activated for current measurements.
                        // It is not permitted to modify the task definition in the profile!
                        if (UILink.ShowUserMessage("WavelengthAccuracyCheckMsg", "", UserMessageType.YesNo, imageFullPath: null, 1) == ButtonResult.ButtonOk)
                        {
                            // Both the meas-para flag and the unit's ApplyWaveTrace are switched
                            // on, so the next pass measures with compensation. Setting
                            // useWaveTraceCompensation afterwards prevents the question from being
                            // asked again.
                            TcHardwareDeviceManager.UseWaveTraceCompensationInMeasPara(smu, true);
                            (smu as SpectralMeasurementUnitBase).ApplyWaveTrace = true;
                            useWaveTraceCompensation = true;
                            LogInfo("Activate WaveTrace compensation for current measurements.");
                        }
                    }
                }
                while (taskResult == TcTaskResult.Retry);

                // Restoring happens only when compensation was switched on during this task; each
                // setting that was off before is turned off again.
                if (useWaveTraceCompensation)
                {
                    if (!(waveTraceCompensationInMeasPara && hasWaveTraceCompensation))
                    {
                        // restore last configuration
                        if (!hasWaveTraceCompensation)
                        {
                            (smu as SpectralMeasurementUnitBase).ApplyWaveTrace = false;
                        }

                        // Only the meas-para flag that was originally off is reset, leaving an
                        // originally enabled flag untouched.
                        if (!waveTraceCompensationInMeasPara)
                        {
                            TcHardwareDeviceManager.UseWaveTraceCompensationInMeasPara(smu, false);
                        }

                        LogInfo("Deactivate WaveTrace compensation for current measurements.");
                    }
                }

                // The pass or fail outcome is carried by the saved result, not by this return
                // value.
                taskResult = TcTaskResult.Continue;
                return taskResult;
            }
            catch (Exception ex)
            {
                // The exception text is logged and shown; the finally block still de-initialises
                // the device and moves the filter changer.
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                if (!initializedBefore && dev.IsInitialized)
                {
                    // Deinit only if device was not initialized before this task was executed
                    dev.DeInit();
                }

                // Device may have been reinitialized; it should not matter, because it is guaranteed, that
                // a new move to open position is appended in all other test cases
                TcFilterChangerManager.MoveToOpenPos();
            }
        }

        /// <summary>
        /// Builds fresh protocol test data from the spec. It replaces the entry in listTestData
        /// whose name and identifier match case-insensitively, or appends it when none matches.
        /// </summary>
        public override void TryGetProtocolInitialTestData(TestBlockInfo testBlock, List<ITestData> listTestData)
        {
            // With invalid parameters the counters are reset, so InitProtocolTestData creates only
            // the bare entry without results.
            if (!InitializeParameters(testBlock.SpecName))
            {
                _testLimits = null;
                _testCounter = 0;
            }

            var dataName = TestDescription;
            var testData = InitProtocolTestData(dataName);
            // Afterwards _testData holds exactly this one entry; SaveResult uses its first element
            // and ExecuteOperations uses element 0.
            _testData.Clear();
            _testData.Add(testData);
            if (listTestData != null)
            {
                var index = listTestData.FindIndex(x =>
                    string.Compare(x.Name, dataName, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                    string.Compare(x.Identifier, DatabaseIdentifier, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (index >= 0)
                {
                    listTestData.RemoveAt(index);
                    // Replacing at the same index keeps the order of the caller's list.
                    listTestData.Insert(index, testData);
                }
                else
                {
                    listTestData.Add(testData);
                }
            }
        }

        /// <summary>
        /// Clears the per-standard spectra results and resets the result values in every protocol
        /// entry after the base reset.
        /// </summary>
        public override void OnResetData()
        {
            base.OnResetData();
            _results.Clear();
            foreach (var data in _testData)
            {
                TcCenterTaskBase.ResetTestResults(data);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Checks, in order: a missing spectrum, missing or unequal wavelength and data arrays,
        /// invalid flags, unsafe flags, and finally the level inside the check window. The first
        /// failing check sets the message key and its format parameters; prefix is the filter
        /// changer position name shown in the message.
        /// </summary>
        private bool PlausibilityCheck(int testIndex, Spectrum sample, string prefix, bool inAbsorbance, out string msg, out string[] msgParameters)
        {
            var result = true;
            msg = string.Empty;
            msgParameters = null;
            if (sample == null)
            {
                msgParameters = new string[] { prefix };
                msg = "NoSpectrumAvailable";
                result = false;
            }
            else if (sample.WavelengthArray == null || sample.Data == null ||
                     sample.WavelengthArray.Data[0].Length != sample.Data[0].Length)
            {
                msgParameters = new string[] { prefix, "WavelengthArray or Data is null or has different length" };
                msg = "InvalidSpectrumParameter";
                result = false;
            }
            else if (sample.ExtendedInfo.IsInvalid)
            {
                msgParameters = new[] { prefix, sample.ExtendedInfo.InvalidFlags.BuildValidityInfoMetaDataView() };
                msg = "InvalidSpectrumParameter";
                result = false;
            }
            else if (sample.ExtendedInfo.IsUnsafe)
            {
                msgParameters = new string[] { prefix, sample.ExtendedInfo.UnsafeFlags.BuildValidityInfoMetaDataView() };
                msg = "InvalidSpectrumParameter";
                result = false;
            }
            else if (CheckMin?.Length > testIndex)
            {
                var plausibilityYLimit = CheckMin[testIndex];
                var yValues = ShrinkPlausibiltyY(sample, testIndex);
                // The chosen extreme must be strictly above CheckMin: absorbance uses the maximum,
                // other units the minimum. For example, with limit 41 a minimum of 38.5 fails, and
                // so does exactly 41.00.
                var yValue = inAbsorbance ? yValues.Max() : yValues.Min();
                if (yValue <= plausibilityYLimit)
                {
                    var sType = inAbsorbance ? "Maximum" : "Minimum";
                    msgParameters = new[] { sType, $"{yValue:F2}", prefix, $"{plausibilityYLimit:F2}", sample.Type.ToString() };
                    msg = "CheckLimitForType";
                    result = false;
                }
            }
            else
            {
                LogWarn("Missing limit value for plausibility check.");
            }

            return result;
        }

        /// <summary>
        /// The window defaults to the full wavelength range when CheckLeft or CheckRight has no
        /// entry for this index. With 701 and 1001, the wavelengths, the bounds and the first data
        /// row go to TcCenterTaskBase.ShrinkY.
        /// </summary>
        private double[] ShrinkPlausibiltyY(Spectrum src, int testIndex)
        {
            var xLeft = CheckLeft?.Length > testIndex ? CheckLeft[testIndex] : src.WavelengthArray.GetMinValue();
            var xRight = CheckRight?.Length > testIndex ? CheckRight[testIndex] : src.WavelengthArray.GetMaxValue();
            return src != null ? TcCenterTaskBase.ShrinkY((double[])src.WavelengthArray, xLeft, xRight, src.Data[0]) : null;
        }


        /// <summary>
        /// Writes the measured values into the first protocol entry. ShowAndSaveResult then
        /// displays and stores them together with the error text and display type, and its return
        /// value drives the retry decision.
        /// </summary>
        private TcTaskResult SaveResult(string errorLocString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            var testData = _testData.FirstOrDefault();
            var qds = TcQualityDataStore;
            var result = FillResults(qds, testData);
            return ShowAndSaveResult(qds, testData, result, UILink, false, true, errorLocString, errorDisplayType);
        }

        /// <summary>
        /// Per standard, this adds one text result with id GetTestId(i), one DoubleTestResult per
        /// nominal wavelength, and a mean result when more than one nominal wavelength is at or
        /// above 950 nm. For the nominal list 100..1900 in steps of 300, four values qualify, so
        /// the mean is added.
        /// </summary>
        private ITestData InitProtocolTestData(string key)
        {
            var data = new TestData()
            {
                Name = key,
                Identifier = DatabaseIdentifier,
            };
            for (int i = 0; i < _testLimits?.Length; i++)
            {
                var std = GetStandardBezeichner(i);
                var identifierResult = new StringTestResult()
                {
                    Identifier = GetTestId(i),
                    Name = std,
                    ComparisonOperator = ComparisonOperator.TextResults
                };
                data.TestResultsList.Add(identifierResult);
                var usages = Qv7_std[i].FilterChangerPosToUsages(out var tmp);
                var limit = _testLimits[i];
                for (int k = 0; k < limit._nominalX.Length; k++)
                {
                    // Standard 1 gives qv7_act1, qv7_act2 and so on; standard 2 gives qv7_t2_act1,
                    // qv7_t2_act2 and so on. FillResults rebuilds these identifiers the same way
                    // to write values.
                    var resultId = i == 0 ? string.Format(_resultIdMask_0, k + 1) : string.Format(_resultIdMask_n, i + 1, k + 1);
                    var testResult = new DoubleTestResult
                    {
                        Identifier = resultId,
                        Name = tmp,
                        ComparisonOperator = ComparisonOperator.AbsLessOrEqual,
                        DecimalPlaces = Precision[i],
                        Nominal = limit._toleranceX[k],
                        Parameter = "|Δλ| at " + limit._nominalX[k].ToString($"F{Precision[i]}", CultureInfo.InvariantCulture) + " nm",
                        Value = null,
                        Unit = "nm"
                    };
                    data.TestResultsList.Add(testResult);
                }

                // Only nominal wavelengths at or above 950 nm are counted here; with one or none,
                // no mean result is created for this standard.
                const double nirGrenze = 950.0;
                if (limit._nominalX.Count(x => x >= nirGrenze) > 1)
                {
                    var resultId = i == 0 ? _resultIdMean_0 : string.Format(_resultIdMean_n, i + 1);
                    var meanResult = new DoubleTestResult()
                    {
                        Identifier = resultId,
                        Name = tmp,
                        ComparisonOperator = ComparisonOperator.AbsLessOrEqual,
                        DecimalPlaces = Precision[i],
                        Nominal = NominalMean[i],
                        Parameter = "Δλ mean",
                        Value = null,
                        Unit = "nm"
                    };
                    data.TestResultsList.Add(meanResult);
                }
            }

            return data;
        }

        /// <summary>
        /// Adds a text result with the WaveTrace offset only when all of these hold: the unit
        /// supports and applies WaveTrace, the meas-para flag is set, the full-range sample source
        /// has a spectral module, and both the current and the original check wavelengths are
        /// known.
        /// </summary>
        private void AddWaveTraceComment(ISpectralMeasurementUnit smu)
        {
            if (smu is SpectralMeasurementUnitBase smub)
            {
                if (!smub.SupportsWaveTrace || !smub.ApplyWaveTrace)
                {
                    return;
                }

                if (!TcHardwareDeviceManager.UseWaveTraceCompensationInMeasPara(smu))
                {
                    return;
                }

                // Only the sample channel covering the full spectral range is considered.
                if (smu.SpectrumSources.FirstOrDefault(x =>
                        x.SpectralType == SpectralMeasurementChannelType.Sample &&
                        x.SpectralRange == SpectralRange.All)?.Module is not SpectralModuleBase smb)
                {
                    return;
                }

                if (!smb.CheckWavelengthCurrent.HasValue)
                {
                    LogWarn("Current WaveTrace value not available");
                    return;
                }

                if (smb.CheckWavelengthCurrent.HasValue)
                {
                    if (smb.CheckWavelengthOrig.HasValue)
                    {
                        // For example, current 500.30 and original 500.05 give "0.25", formatted
                        // with invariant culture.
                        var diff = (smb.CheckWavelengthCurrent.Value - smb.CheckWavelengthOrig.Value).ToString("F2", CultureInfo.InvariantCulture);
                        var testResult = new StringTestResult
                        {
                            Identifier = GetTestId(0) + "_wavetrace",
                            Name = "Wavelength accuracy check done with activated WaveTrave compensation (" + diff + " nm)",
                            ComparisonOperator = ComparisonOperator.TextResults,
                            Value = null,
                        };

                        // The note is added to every protocol entry in _testData.
                        foreach (var data in _testData)
                        {
                            if (!data.TestResultsList.Any(x => x.Name == "WaveTrace"))
                            {
                                data.TestResultsList.Add(testResult);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when there is no data or no store. Otherwise it writes deviations and means
        /// only for standards that have a _results entry, then reports success when the entry
        /// status is Passed or Warning.
        /// </summary>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            if (testData == null || qds == null)
            {
                return true;
            }

            for (int i = 0; i < _testCounter; i++)
            {
                if (i >= _results.Count)
                {
                    break;
                }

                var spRslt = _results[i];
                // Nominal wavelengths without a found peak hold null, and null is written as the
                // value.
                for (int k = 0; k < (spRslt?._resultDeviation?.Length ?? 0); k++)
                {
                    var resultId = i == 0
                        ? string.Format(_resultIdMask_0, k + 1)
                        : string.Format(_resultIdMask_n, i + 1, k + 1);
                    // Only deviations with a matching DoubleTestResult identifier are written; all
                    // others are skipped.
                    if (qds.GetTestResultByIdentifier(resultId, testData) is DoubleTestResult
                        testResult)
                    {
                        testResult.Value = spRslt._resultDeviation[k];
                    }
                }

                // The mean stays null when no peak at or above the NIR bound was found, so the
                // mean result is left unset.
                if (spRslt._resultMeanDeviation.HasValue)
                {
                    var resultId = i == 0 ? _resultIdMean_0 : string.Format(_resultIdMean_n, i + 1);
                    if (qds.GetTestResultByIdentifier(resultId, testData) is DoubleTestResult
                        testResult)
                    {
                        testResult.Value = spRslt._resultMeanDeviation;
                    }
                }
            }

            return testData.Status == TestStatus.Passed || testData.Status == TestStatus.Warning;
        }

        /// <summary>
        /// Index 0 gives "qv7_id", index 1 gives "qv7_id_t2", and index 2 gives "qv7_id_t3".
        /// </summary>
        private static string GetTestId(int testIndex)
        {
            return testIndex == 0 ? "qv7_id" : $"qv7_id_t{testIndex + 1}";
        }

        /// <summary>
        /// Uses the label that DataContext holds for the identifier, or else the position name
        /// parsed from Qv7_std for this index.
        /// </summary>
        private string GetStandardBezeichner(int testIndex)
        {
            var resultId = GetTestId(testIndex);
            var result = DataContext?.GetBezeichnerByIdentifier(resultId);
            if (result == null)
            {
                Qv7_std[testIndex].FilterChangerPosToUsages(out result);
            }

            return result;
        }

        private const string TestDescription = "Wavelength Accuracy";

        /// <summary>
        /// One limit per configured standard, filled by CheckTestLimits; null when initialisation
        /// failed before the limits were built.
        /// </summary>
        private TestLimit[] _testLimits;
        /// <summary>
        /// Number of configured standards, from 0 to 3, as returned by CheckMeasPara.
        /// </summary>
        private int _testCounter;
        private string _dataFolder;
        private string _deviceSerial;
        /// <summary>
        /// One entry per standard measured in the current pass, indexed by test index.
        /// </summary>
        private List<SpectraResults> _results = new List<SpectraResults>();
        /// <summary>
        /// Holds the single protocol entry built by TryGetProtocolInitialTestData.
        /// </summary>
        private List<ITestData> _testData = new List<ITestData>();

        /// <summary>
        /// {0} is the one-based wavelength index for standard 1; in the second mask, {0} is the
        /// one-based standard number and {1} the wavelength index.
        /// </summary>
        private string _resultIdMask_0 = "qv7_act{0}";
        private string _resultIdMask_n = "qv7_t{0}_act{1}";

        private string _resultIdMean_0 = "qv7_act_mean";

        private string _resultIdMean_n = "qv7_t{0}_act_mean";

        /// <summary>
        /// After CheckTestLimits, both arrays have the same length, ending before the first 0.0
        /// nominal entry.
        /// </summary>
        private class TestLimit
        {
            public double[] _nominalX;
            public double[] _toleranceX;
        }

        /// <summary>
        /// One deviation slot per spectrum sample, of which the first nominal-count slots are used;
        /// slots without a found peak stay null.
        /// </summary>
        private class SpectraResults
        {
            public double?[] _resultDeviation;
            public double? _resultMeanDeviation;
        }

        /// <summary>
        /// n starts as the count of leading non-empty Qv7_std entries, is limited by the length of
        /// NominalMean, and is capped at 3. A single Precision value is copied to every standard;
        /// otherwise n is limited by the length of Precision. Example: Qv7_std {"A","B",""}, three
        /// NominalMean values and Precision {2} give n = 2, and Precision becomes {2,2}.
        /// </summary>
        private int CheckMeasPara()
        {
            var n = 0;
            for (n = 0; n < Qv7_std.Length; n++)
            {
                if (string.IsNullOrEmpty(Qv7_std[n]))
                {
                    break;
                }
            }

            if (NominalMean.Length < n)
            {
                n = NominalMean.Length;
            }

            if (n > 3)
            {
                n = 3;
            }

            if (Precision.Length == 1 && n > 1)
            {
                var precision = Precision[0];
                Precision = new uint[n];
                Array.Fill(Precision, precision);
            }
            else if (Precision.Length < n)
            {
                n = Precision.Length;
            }

            // Range slices create new arrays of length n. CheckMin, CheckLeft and CheckRight are
            // only shortened; shorter ones stay as they are and are handled by the length checks
            // in PlausibilityCheck and ShrinkPlausibiltyY.
            Qv7_std = Qv7_std[..n];
            Precision = Precision[..n];
            NominalMean = NominalMean[..n];
            if (CheckMin?.Length > n)
            {
                CheckMin = CheckMin[..n];
            }

            if (CheckLeft?.Length > n)
            {
                CheckLeft = CheckLeft[..n];
            }

            if (CheckRight?.Length > n)
            {
                CheckRight = CheckRight[..n];
            }

            return n;
        }

        private const int _maxTestNumber = 3;

        /// <summary>
        /// The nominal list ends at its first 0.0 entry, so {400,700,0,1000} becomes {400,700}. The
        /// check fails when nothing is left or when there are fewer tolerances than nominal values;
        /// an index beyond the configured count is accepted without change.
        /// </summary>
        private static bool CheckTestLimits(TestLimit[] limits, int index, double[] nominalX, double[] toleranceX)
        {
            if (index >= limits.Length)
            {
                return true;
            }

            var n = Array.IndexOf(nominalX, 0.0);
            if (n < 0)
            {
                n = nominalX != null ? nominalX.Length : 0;
            }

            if (n == 0)
            {
                return false;
            }

            nominalX = nominalX[..n];
            if (toleranceX.Length < n)
            {
                return false;
            }

            var limit = limits[index] ?? new TestLimit();
            limit._nominalX = nominalX;
            limit._toleranceX = toleranceX[..n];
            limits[index] = limit;

            return true;
        }

        /// <summary>
        /// Uses the first measurement unit of the device. The data folder depends on the serial
        /// only when the task is used as a developer task.
        /// </summary>
        private CALREFEN.Driver.ISpectralMeasurementUnit PrepareExecutionAttributes(ISpectrometerDevice dev)
        {
            var smu = dev?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
            _deviceSerial = SerialNumberModel.GetValueMinLength6(smu.DeviceSerial);
            _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);
            _results.Clear();

            return smu;
        }

        /// <summary>
        /// Sets the behaviour and result-mode flags to zero, sets a fixed compensation mask, and
        /// applies Average to every module. It then applies the parameters, shows them as a status
        /// message and blocks for two seconds.
        /// </summary>
        private void PrepareMeasurementPara(ISpectralMeasurementUnit smu)
        {
            if (smu.GetUnitParameter() is SpectralUnitParameter unitParameter)
            {
                unitParameter.OperationBehaviour = 0x00000000;
                unitParameter.ResultMode = 0x00000000;
                unitParameter.ResultModeForReferences = 0x00000000;
                unitParameter.Compensations = (ModuleCompensationFlags)0b_01011101_01010000_11101110_10101010;
                foreach (var moduleParameter in unitParameter.ModuleParameters)
                {
                    moduleParameter.Average.Value = Average;
                }

                smu.SetUnitParameter(unitParameter);
                smu.ApplyParameter();
                ShowMeasParaAsStatusMessage(smu, true);
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// For index 1 the file name is "{_dataFolder}\{timestamp prefix}_WLacc_T2_{appendix}.dat",
        /// where the prefix comes from the spectrum time in local time.
        /// </summary>
        private void SaveSpectrumInFile(Spectrum spectrum, string appendix, int index)
        {
            if (spectrum == null)
            {
                return;
            }

            var prefix = this.GetResultFilenameNamePrefix(spectrum.TimeStamp.ToLocalTime());
            var filename = $"{_dataFolder}\\{prefix}_WLacc_T{index + 1}_{appendix}.dat";
            TcHardwareDeviceManager.SaveCyclesInFile(filename, spectrum, null, null, null, _deviceSerial, GetStandardBezeichner(index), null, null);
        }

        /// <summary>
        /// Searches a window of 1.5 sample spacings around each nominal wavelength for local peaks,
        /// using maxima when isMax is set and minima otherwise. It refines the best one with
        /// CorrectPeakWithParabel, stores refined minus nominal, and averages the deviations at or
        /// above nirWave.
        /// </summary>
        private void CalcResults(int testIndex, Spectrum sample, double nirWave, bool isMax)
        {
            var wavelengths = (double[])sample?.WavelengthArray;
            var len = wavelengths?.Length ?? 0;
            if (len <= 0)
            {
                return;
            }

            // Min and max of the end points work for both ascending and descending wavelength
            // arrays.
            var wlMin = Math.Min(wavelengths[len - 1], wavelengths[0]);
            var wlMax = Math.Max(wavelengths[len - 1], wavelengths[0]);
            // For example, 1024 points from 400 to 1423 nm give a spacing of 1 nm and tol 1.5, so
            // nominal 700 searches 698.5 to 701.5.
            var tol = (wlMax - wlMin) * 1.5 / (len - 1);
            // A merge wavelength below 800 is replaced by 950 as the lower bound for the mean.
            if (nirWave < 800)
            {
                nirWave = 950;
            }

            var spRslt = _results[testIndex];
            spRslt._resultDeviation = new double?[len];
            var limit = _testLimits[testIndex];
            var deviation = 0.0;
            var nDeviation = 0;
            var data = sample.Data[0];
            var peakWave = 0.0;
            var peakValue = 0.0;
            for (var i = 0; i < limit._nominalX.Length; i++)
            {
                var nominalWave = limit._nominalX[i];
                var xLeft = nominalWave - tol;
                var xRight = nominalWave + tol;
                var imax = -1;
                var limitValue = isMax ? double.MinValue : double.MaxValue;
                for (var j = 0; j < len; j++)
                {
                    if (wavelengths[j] < xLeft || wavelengths[j] > xRight)
                    {
                        continue;
                    }

                    if (!CalrefenFft.IsLocalPeak(data, len, j, isMax))
                    {
                        continue;
                    }

                    if ((isMax && data[j] > limitValue) || (!isMax && data[j] < limitValue))
                    {
                        limitValue = data[j];
                        imax = j;
                    }
                }

                if (imax < 0)
                {
                    LogWarn($"Standard {testIndex + 1}: Did not find any peak in search range {xLeft:F2} - {xRight:F2} nm.");
                }
                else
                {
                    // The parabola refinement uses the wavelengths and data around the selected
                    // sample and returns the refined peak wavelength.
                    CalrefenFft.CorrectPeakWithParabel(out peakWave, out peakValue, wavelengths, data, imax - 1, false);
                    spRslt._resultDeviation[i] = peakWave - nominalWave;
                    // For example, with nirWave 950 and deviations 0.1, -0.05, 0.02 and 0.03 at
                    // 1000, 1300, 1600 and 1900 nm, the mean is 0.10 / 4 = 0.025.
                    if (nominalWave >= nirWave)
                    {
                        deviation += spRslt._resultDeviation[i].Value;
                        nDeviation++;
                    }
                }
            }

            if (nDeviation > 0)
            {
                spRslt._resultMeanDeviation = deviation / nDeviation;
            }
            else
            {
                // The mean stays null in this case, so FillResults leaves the mean result without
                // a value.
                LogError($"Standard {testIndex + 1}: Did not find any peaks with wavelength >= {nirWave:F2} nm.");
            }
        }
        #endregion Private methods
    }
}
