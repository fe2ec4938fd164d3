/*
 * Runs a stray-light quality test on a spectrometer for up to two stray-light standards and turns
 * the measured spectra into protocol results. Parameters loaded by the test spec are checked and
 * copied into one TestLimit per standard during InitializeParameters.
 * TryGetProtocolInitialTestData builds the protocol entry that SaveResult later fills.
 * ExecuteOperations ensures a spectral reference, then for each standard positions the filter
 * changer or asks the user, reads and normalizes a spectrum, saves it, runs a plausibility check
 * and extracts per-band extreme values. Results live in _results, indexed by standard, and are
 * written into the protocol entry once all standards are done; the whole pass repeats while the
 * result dialog answers Retry.
 */
namespace Tool.TestCenter.Workflow.SpectralTests
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;

    using MathNet.Numerics.Statistics;

    using CALREFEN.Babel;
    using CALREFEN.Common;
    using CALREFEN.Common.Constants;
    using CALREFEN.Common.Data;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Driver;
    using CALREFEN.Driver.Constants;
    using CALREFEN.Driver.Data;
    using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
    using CALREFEN.Referencing;

    using Tool.TestCenter.Core.ConfigData;
    using Tool.TestCenter.Core.ConfigData.Attributes;
    using Tool.TestCenter.Core.HardwareDevice;
    using Tool.TestCenter.Core.Protocol;
    using Tool.TestCenter.Core.SerialNumber; // SerialNumberModel
    using Tool.TestCenter.Tests.ProtocolCheck;
    using Tool.TestCenter.ViewModel.Component;
    using Tool.TestCenter.ViewModel.Generic;
    using Tool.TestCenter.Workflow.Tasks;


    /// <summary>
    /// Test task registered as TC-QV.06; its spec parameters are injected through the TestSpecParam
    /// properties before InitializeParameters validates them.
    /// </summary>
    [TaskName("TC-QV.06")]
    public class TcTest_QV06_StrayLight : TcTaskRegistrar
    {
        /// <summary>
        /// Validated limits for one standard; every array is cut to the same length, one entry per
        /// evaluation band, so index k refers to the same band in each of them.
        /// </summary>
        private class TestLimit
        {
            /// <summary>
            /// Wavelength edges in nm of the bands whose extreme value becomes a stray-light
            /// result.
            /// </summary>
            public double[] _filterLeft, _filterRight;
            /// <summary>
            /// Wavelength edges of the bands whose mean must stay above _nominalMin in transmission
            /// mode.
            /// </summary>
            public double[] _overCompensationLeft, _overCompensationRight;
            /// <summary>
            /// _nominalMax is written to the protocol as the nominal; _nominalMin is the lower
            /// bound for the over-compensation mean.
            /// </summary>
            public double[] _nominalMax, _nominalMin;
            /// <summary>
            /// Decimal places shown in the protocol for each band's result.
            /// </summary>
            public uint[] _precision;
            /// <summary>
            /// Single wavelength window whose extreme value decides whether the standard is
            /// plausibly in the light path.
            /// </summary>
            public double _passageLeft, _passageRight;
        }

        /// <summary>
        /// Measured values for one standard, stored in _results at the same index as the standard.
        /// </summary>
        private class SpectraResults
        {
            /// <summary>
            /// One value per band in the order of _filterLeft; stays null when CalcResults is
            /// skipped for this standard.
            /// </summary>
            public double?[] _resultStraylight;
        }

        /// <summary>
        /// Lower bound used in transmission mode: the minimum inside the passage window must exceed
        /// it, e.g. a minimum of 79.5 fails against 80.0.
        /// </summary>
        public double MinTraRefPassage = 80.0;
        /// <summary>
        /// Upper bound used in absorbance mode: the maximum inside the passage window must stay
        /// below it.
        /// </summary>
        public double MaxAbsPassage = 0.1;

        private const string TestDescription = "Stray Light";
        /// <summary>
        /// Null until InitializeParameters succeeds; its length equals _testCounter.
        /// </summary>
        private TestLimit[] _testLimits;
        private string _dataFolder, _deviceSerial;
        /// <summary>
        /// Upper cap on the number of standards CheckMeasPara accepts, matching the T1 and T2
        /// parameter sets.
        /// </summary>
        private const int _maxTestNumber = 2;
        /// <summary>
        /// Number of standards to measure, as returned by CheckMeasPara.
        /// </summary>
        private int _testCounter = 0;

        /// <summary>
        /// Filled by ExecuteOperations with one entry per standard in order, so CalcResults and
        /// FillResults can index it by standard number.
        /// </summary>
        private List<SpectraResults> _results = new List<SpectraResults>();
        /// <summary>
        /// Only TryGetProtocolInitialTestData adds to this list; SaveResult reads its first entry,
        /// so without that call no protocol entry gets values.
        /// </summary>
        private List<EvraFen.QualityData.ITestData> _testData = new List<EvraFen.QualityData.ITestData>();
        /// <summary>
        /// Result identifier pattern: standard number then band number, both one-based, e.g.
        /// standard 1 band 2 gives qv6_t1_StrayLight2.
        /// </summary>
        private string _resultIdMask = "qv6_t{0}_StrayLight{1}";

        /// <summary>
        /// Copied into the averaging value of every spectrum module by PrepareMeasurementPara.
        /// </summary>
        [TestSpecParam(Name = "Average", Table = "param", DeveloperTestValue = "10")]
        public uint Average { get; set; }
        [TestSpecParam(Name = "Unit", Table = "param")]
        public string Unit { get; set; }
        /// <summary>
        /// Descriptions of the standards; CheckMeasPara keeps only the leading non-empty entries,
        /// and each entry is converted to filter changer usages and a position text.
        /// </summary>
        [TestSpecParam(Name = "qv6_t{0}_std", Table = "param", IndexFrom = 1, DeveloperTestValue = new string[] { "Streulichtstandard 1", "Streulichtstandard 2" })]
        public string[] Qv6_std { get; set; }

        /// <summary>
        /// Band edges for standard 1; the length of T1FilterLeft sets how many bands and results
        /// standard 1 has.
        /// </summary>
        [TestSpecParam(Name = "qv6_t1_lwl{0}", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 381 })]
        public double[] T1FilterLeft { get; set; }
        [TestSpecParam(Name = "qv6_t1_uwl{0}", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 451 })]
        public double[] T1FilterRight { get; set; }
        [TestSpecParam(Name = "qv6_t2_lwl{0}", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 501 })]
        public double[] T2FilterLeft { get; set; }
        [TestSpecParam(Name = "qv6_t2_uwl{0}", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 601 })]
        public double[] T2FilterRight { get; set; }

        /// <summary>
        /// Nominal min and max share one parameter name and differ only by table; the min drives
        /// the over-compensation check and the max becomes the protocol nominal.
        /// </summary>
        [TestSpecParam(Name = "qv6_t1_nom{0}", Table = "min", IndexFrom = 1, DeveloperTestValue = new double[] { -0.011 })]
        public double[] T1NominalMin { get; set; }
        [TestSpecParam(Name = "qv6_t1_nom{0}", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 1.61 })]
        public double[] T1NominalMax { get; set; }

        [TestSpecParam(Name = "qv6_t2_nom{0}", Table = "min", IndexFrom = 1, DeveloperTestValue = new double[] { -0.0051 })]
        public double[] T2NominalMin { get; set; }
        [TestSpecParam(Name = "qv6_t2_nom{0}", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 0.21 })]
        public double[] T2NominalMax { get; set; }

        /// <summary>
        /// A single configured value is spread over all bands by CheckTestLimits.
        /// </summary>
        [TestSpecParam(Name = "qv6_t1_nom{0}", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
        public uint[] T1Precision { get; set; }
        [TestSpecParam(Name = "qv6_t2_nom{0}", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
        public uint[] T2Precision { get; set; }

        /// <summary>
        /// Over-compensation band edges; CheckTestLimits slices them to the same length as the
        /// filter bands.
        /// </summary>
        [TestSpecParam(Name = "qv6_t1_lwl{0}_min", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 421 })]
        public double[] T1OverCompensationLeft { get; set; }
        [TestSpecParam(Name = "qv6_t1_uwl{0}_min", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 441 })]
        public double[] T1OverCompensationRight { get; set; }
        [TestSpecParam(Name = "qv6_t2_lwl{0}_min", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 501 })]
        public double[] T2OverCompensationLeft { get; set; }
        [TestSpecParam(Name = "qv6_t2_uwl{0}_min", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 551 })]
        public double[] T2OverCompensationRight { get; set; }

        /// <summary>
        /// Passage window edges for each standard, used by ShrinkPassageY in the plausibility
        /// check.
        /// </summary>
        [TestSpecParam(Name = "qv6_t1_wlchl", Table = "param", DeveloperTestValue = 581d)]
        public double T1PassageLeft { get; set; }
        [TestSpecParam(Name = "qv6_t1_wlchu", Table = "param", DeveloperTestValue = 651d)]
        public double T1PassageRight { get; set; }
        [TestSpecParam(Name = "qv6_t2_wlchl", Table = "param", DeveloperTestValue = 721d)]
        public double T2PassageLeft { get; set; }
        [TestSpecParam(Name = "qv6_t2_wlchu", Table = "param", DeveloperTestValue = 1051d)]
        public double T2PassageRight { get; set; }

        /// <summary>
        /// Returns false and leaves _testLimits null or incomplete whenever the base spec load, the
        /// standard count or a limit set fails.
        /// </summary>
        public override bool InitializeParameters(string specName)
        {
            // Cleared first so a failed call never leaves limits from an earlier spec behind.
            _testLimits = null;
            if (!base.InitializeParameters(specName))
            {
                return false;
            }

            // Also trims Qv6_std, so every later loop over standards can index Qv6_std safely up
            // to _testCounter.
            _testCounter = CheckMeasPara();
            if (_testCounter <= 0)
            {
                LogError("InitializeParameters: inconsistent or missing measurement parameter");
                return false;
            }
            // Sized to the standard count; CheckTestLimits fills slot 0 and, for two standards,
            // slot 1.
            _testLimits = new TestLimit[_testCounter];

            // Standard 1 limits are always required, since at least one standard exists here.
            if (!CheckTestLimits(_testLimits, 0, T1FilterLeft, T1FilterRight, T1NominalMax, T1NominalMin, T1Precision, T1PassageLeft, T1PassageRight, T1OverCompensationLeft, T1OverCompensationRight))
            {
                LogError("InitializeParameters: inconsistent or missing values for straylight limits standard 1");
                return false;
            }

            // Standard 2 limits are only checked when a second standard is configured, so missing
            // T2 values are tolerated for a single-standard run.
            if (_testCounter > 1 && !CheckTestLimits(_testLimits, 1, T2FilterLeft, T2FilterRight, T2NominalMax, T2NominalMin, T2Precision, T2PassageLeft, T2PassageRight, T2OverCompensationLeft, T2OverCompensationRight))
            {
                LogError("InitializeParameters: inconsistent or missing values for straylight limits standard 2");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns Continue when filter changers are used, otherwise the result chosen in the
        /// result dialog; any exception aborts to the summary page.
        /// </summary>
        public override TcTaskResult ExecuteOperations()
        {
            ISpectrometerDevice hwDevice;
            // Only this device type is accepted; without it the task aborts before touching the
            // hardware.
            if ((hwDevice = GetDevice<RalsaRo3000Rev11Device>()) == null)
                return TcTaskResult.AbortAndSummaryPage;

            ISpectralMeasurementUnit sample;
            TcTaskResult result;
            bool multiple, retry;
            string errorMsg, prefix;
            ReferenceMeasurementType refTypeRequired;
            SpectralReferenceMeasurementResult refResult;
            ErrorDisplayType errorDisplayType;
            // Remembered so the finally block only de-initializes a device that this method
            // initialized itself.
            bool simTest, isInitialized = IsInitializedWithProfile(hwDevice);
            try
            {
                if (!isInitialized)
                {
                    UILink.ShowStatusMessage("ActionInitializingHwDevice".Localize());
                    InitHardware(hwDevice);
                }

                // Also clears _results and sets the serial and data folder used later for file
                // names and log messages.
                sample = PrepareExecutionAttributes(hwDevice);
                PrepareMeasurementPara(sample);

                prefix = TcCenterTaskBase.GetWorkflowController().DataContext.ActiveDeviceProfile;
                result = TcTaskResult.Unknown;
                // With filter changers the standards are positioned automatically and retry is
                // disabled; without them the user inserts each standard and may retry.
                multiple = RequiredFilterChangers > 0;
                do
                {
                    errorMsg = null;
                    errorDisplayType = ErrorDisplayType.Error;
                    OnResetData();

                    refTypeRequired = ReferenceMeasurementType.Spectral;

                    simTest = false;
                    // Takes a valid spectral reference or measures one; with filter changers the
                    // current test block is passed, otherwise null.
                    if (TcHardwareDeviceManager.EnsureReference(
                        sample!, UILink!, refTypeRequired, simTest, _dataFolder, prefix, out refResult, multiple ? DataContext.GetCurrentTestBlock() : null, null, true, out _))
                    {
                        // The unit string selects the mode: mAU means absorbance checks and
                        // minimum values, anything else transmission checks and maximum values.
                        bool inAbsorbance = string.Compare(Unit, "mAU", StringComparison.InvariantCultureIgnoreCase) == 0;
                        for (int i = 0; i < _testCounter; i++)
                        {
                            // Added before any check so _results[i] exists for standard i even
                            // when later steps skip the calculation.
                            _results.Add(new SpectraResults());
                            bool filterChangerDone = false;
                            // The standard description yields both the filter changer positions
                            // and a text shown to the user and written into file metadata.
                            List<FilterChangerUsage> usages = Qv6_std[i].FilterChangerPosToUsages(out string filterChangerUsage);
                            // With no matching usages the filter changer is not counted as done,
                            // so the user is still asked to prepare the measurement.
                            if (multiple)
                            {
                                TcFilterChangerManager.MoveFilterChangerTo(TestCenterApplicationController.FilterChangers, usages);
                                if (usages.Count > 0)
                                {
                                    string message = string.IsNullOrWhiteSpace(filterChangerUsage) ? "PrepareMeasurement".Localize() : filterChangerUsage;
                                    UILink.ShowStatusMessage(message, false);
                                    filterChangerDone = true;
                                }
                            }

                            // An answer other than OK stops all remaining standards and is
                            // reported as a user abort with warning level.
                            if (!filterChangerDone && UILink.ShowUserMessage(string.Format("PrepareMeasurement".Localize()), filterChangerUsage, null!) != ButtonResult.ButtonOk) // ask user
                            {
                                errorMsg = "ActionUserAbort";
                                errorDisplayType = ErrorDisplayType.Warning;
                                break;
                            }

                            TcHardwareDeviceManager.EnsureRequiredLampStabilizationTime(sample!, UILink!, false);
                            // Raw channel scan of the measurement unit, read after waiting for
                            // lamp stabilization.
                            ChannelScan cyclesPerChannel = ((IMeasurementUnit)sample)!.Read();

                            // Normalize
                            Spectrum sampleSpectrum = GetNormalizedSpectrum(cyclesPerChannel, inAbsorbance)!;

                            // File name suffix made of the serial numbers of all spectrum modules
                            // joined by underscores.
                            string fn = String.Join("_", sampleSpectrum.ExtendedInfo.ListMetaInfoModule.Select(x => x.SerialNumber));
                            // Only for a simulated unit with the interactive UI: a stored spectrum
                            // file may replace the simulated one for testing.
                            if (sample!.IsSimulated && UILink is UILink) // simulation -> only for testing
                            {
                                string result1 = UILink.ShowFileSelector("Select normalized sample spectrum for straylight standard", "Straylight standards|*.dat", false, "c:\\temp");
                                if (!string.IsNullOrEmpty(result1))
                                {
                                    DateTime measuredAt = sampleSpectrum.TimeStamp;
                                    AspectMetaData measurementMetaData = default;
                                    sampleSpectrum = SpectrumExtensions.LoadFromAspectFile(result1, ref measurementMetaData);
                                    sampleSpectrum = GetNormalizedSpectrum(sampleSpectrum, inAbsorbance);
                                    if (sampleSpectrum == null)
                                    {
                                        // A loaded file that cannot be normalized skips this
                                        // standard entirely: nothing is saved, checked or
                                        // calculated, and its result stays null.
                                        continue;
                                    }
                                    // Keeps the acquisition time of the actual read instead of the
                                    // time stored in the loaded file, so the saved file name
                                    // follows the current run.
                                    sampleSpectrum.TimeStamp = measuredAt;  // set current measurement time
                                }
                            }

                            // Saved before the plausibility check, so even rejected spectra end up
                            // in the data folder.
                            SaveSpectrumInFile(sampleSpectrum, fn, i);
                            // A failed check records the message as a warning, but the loop
                            // continues with the next standard; the last failure message wins.
                            if (!PlausibilityCheck(i, sampleSpectrum, filterChangerUsage, inAbsorbance, out string emsg))
                            {
                                LogError(emsg);
                                errorMsg = emsg;
                                errorDisplayType = ErrorDisplayType.Warning;
                            }
                            else
                            {
                                // Transmission takes the maximum inside each band and absorbance
                                // the minimum, matching the comparison operators set in
                                // InitProtocolTestData.
                                CalcResults(i, sampleSpectrum, !inAbsorbance);
                            }
                        }
                    }
                    else
                    {
                        // Without a reference no standard is measured; the detailed error of the
                        // reference run is preferred over a generic user-abort text.
                        errorMsg = refResult?.DetailedError ?? "ActionUserAbort".Localize();
                        LogError($"Reference not available for SN{_deviceSerial} ({errorMsg})");
                    }

                    // Runs after every pass, so a failed reference or an aborted pass still shows
                    // and stores whatever results exist.
                    result = SaveResult(!multiple, errorMsg, errorDisplayType);
                } while (result == TcTaskResult.Retry);

                // With filter changers the workflow always continues, whatever the result dialog
                // returned.
                if (multiple)
                {
                    result = TcTaskResult.Continue;
                }

                return result;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Only a device initialized by this method is released; a device that was already
                // set up with a profile stays initialized.
                if (!isInitialized && hwDevice.IsInitialized)
                {
                    hwDevice.DeInit();
                }

                // Filter changers return to the open position after success, abort or exception
                // alike.
                TcFilterChangerManager.MoveToOpenPos();
            }
        }

        /// <summary>
        /// Called at the start of every pass, so values from a retried pass never mix with the new
        /// one.
        /// </summary>
        public override void OnResetData()
        {
            base.OnResetData();
            _results.Clear();
            ResetTestResults(TcQualityDataStore?.GetTestDataByIdentifier(DatabaseIdentifier));
        }

        /// <summary>
        /// Prepares the protocol entry before the measurement; it replaces an entry with the same
        /// name and identifier in place so its position in the list is kept.
        /// </summary>
        public override void TryGetProtocolInitialTestData(TestBlockInfo testBlock, List<EvraFen.QualityData.ITestData> listTestData)
        {
            _testData.Clear();
            // A spec that fails validation leaves _testData empty and the list unchanged.
            if (!InitializeParameters(testBlock.SpecName))
            {
                return;
            }

            string key = TestDescription;
            EvraFen.QualityData.ITestData testData = InitProtocolTestData(key);
            _testData.Add(testData);
            if (listTestData != null)
            {
                // Name and identifier are both compared case-insensitively.
                int index = listTestData.FindIndex(x => string.Compare(x.Name, key, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(x.Identifier, DatabaseIdentifier, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (index >= 0)
                {
                    listTestData.RemoveAt(index);
                    listTestData.Insert(index, testData);
                }
                else
                {
                    listTestData.Add(testData);
                }
            }
        }

        #region All about calc results

        /// <summary>
        /// Returns false with a message for the first failing condition, in this order: no
        /// spectrum, mismatched wavelength and data lengths, invalid flags, unsafe flags, passage
        /// window, over-compensation bands.
        /// </summary>
        private bool PlausibilityCheck(int testIndex, Spectrum sample, string prefix, bool inAbsorbance, out string msg)
        {
            // Absorbance must stay below the limit, transmission must stay above it; equality
            // fails in both modes.
            bool PassageOk(double checkValue, double limitValue) => inAbsorbance ? checkValue < limitValue : checkValue > limitValue;

            bool result = true;
            msg = string.Empty;
            if (sample == null)
            {
                msg = "No spectrum for '" + prefix + "' available. Results will not be calculated.";
                result = false;
            }
            else if (sample.WavelengthArray == null || sample.Data == null || sample.WavelengthArray.Data[0].Length != sample.Data[0].Length)
            {
                msg = "Invalid spectrum for '" + prefix + "' (WavelengthArray or Data is null or has different length). Results will not be calculated.";
                result = false;
            }
            else if (sample.ExtendedInfo.IsInvalid)
            {
                msg = $"Invalid spectrum for '{prefix}' ({sample.ExtendedInfo.InvalidFlags.BuildValidityInfoMetaDataView()}). Results will not be calculated.";
                result = false;
            }
            else if (sample.ExtendedInfo.IsUnsafe)
            {
                msg = $"Unsafe spectrum for '{prefix}' ({sample.ExtendedInfo.UnsafeFlags.BuildValidityInfoMetaDataView()}). Results will not be calculated.";
                result = false;
            }
            else
            {
                // Reached only for a spectrum with data whose wavelength and first data row
                // lengths match.
                TestLimit limit = _testLimits[testIndex];
                // Values inside the passage window of this standard.
                double[] ys = ShrinkPassageY(sample, testIndex);
                // Absorbance uses the maximum against MaxAbsPassage, transmission the minimum
                // against MinTraRefPassage.
                double passageRef = inAbsorbance ? MaxAbsPassage : MinTraRefPassage;
                double passageCheck = inAbsorbance ? ys.Max() : ys.Min();
                // Example: in absorbance mode a maximum of 0.150 is not below 0.100, so the
                // message reads Maximum 0.150 … is > 0.100.
                if (!PassageOk(passageCheck, passageRef))
                {
                    string ll = limit._passageLeft.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    string ul = limit._passageRight.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    string cmp = inAbsorbance ? ">" : "<";
                    string mem = inAbsorbance ? "Maximum" : "Minimum";
                    string cv = passageCheck.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                    string lv = passageRef.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                    // The comparison sign in the text is the one that failed, e.g. < for a
                    // transmission minimum not above the limit.
                    msg = $"{mem} {cv} of '{prefix}' is {cmp} {lv} {sample.Type} ({ll} - {ul} nm). Results will not be calculated.";
                    result = false;
                }
                else if (!inAbsorbance)
                {
                    // Transmission mode only: the mean of every over-compensation band must exceed
                    // that band's nominal minimum.
                    for (int k = 0; k < limit._nominalMin.Length; k++)
                    {
                        ys = ShrinkOverCompensationY(sample, testIndex, k);
                        double limitValue = limit._nominalMin[k];
                        // Mean over the band values, e.g. a mean of -0.020 against a limit of
                        // -0.011 fails because it is not greater.
                        double checkValue = ys!.Mean();
                        string cv = checkValue.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        string lv = limitValue.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        // The first failing band ends the check; later bands are not evaluated.
                        if (checkValue <= limitValue)
                        {
                            string ll = limit._overCompensationLeft[k].ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                            string ul = limit._overCompensationRight[k].ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                            msg = $"Mean value {cv} of '{prefix}' is <= {lv} {sample.Type} ({ll} - {ul} nm). Results will not be calculated.";
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retry is offered in the dialog only when allowRetry is true; the error text and display
        /// type are passed through unchanged.
        /// </summary>
        private TcTaskResult SaveResult(bool allowRetry, string errorLocString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            var testData = _testData.FirstOrDefault();
            TcQualityDataStore qds = TcQualityDataStore;
            // The pass flag comes from the status of the protocol entry after the values have been
            // written.
            bool ok = FillResults(qds, testData);
            return ShowAndSaveResult(qds!, testData!, ok, UILink!, false, allowRetry, errorLocString, errorDisplayType);
        }

        /// <summary>
        /// Writes each computed value into the matching DoubleTestResult of the protocol entry and
        /// reports success when its status is Passed or Warning.
        /// </summary>
        private bool FillResults(TcQualityDataStore qds, EvraFen.QualityData.ITestData testData)
        {
            // With no protocol entry or store there is nothing to fill, and the call counts as
            // successful.
            if (testData == null || qds == null)
            {
                return true;
            }

            // Stops at the number of entries in _results, which is smaller when the pass was
            // aborted before all standards were reached.
            for (int j = 0; j < _testCounter; j++)
            {
                // Guards the index because a user abort breaks the loop before the remaining
                // standards get a _results entry.
                if (j >= _results.Count)
                {
                    break;
                }

                string resultIdentifier;
                SpectraResults results = _results[j];
                // A standard without computed values contributes nothing and its protocol results
                // keep their previous values.
                for (int i = 0; i < (results._resultStraylight?.Length ?? 0); i++)
                {
                    // Same pattern as in InitProtocolTestData, so each value lands on the result
                    // created for that standard and band.
                    resultIdentifier = string.Format(_resultIdMask, j + 1, i + 1);
                    if (qds.GetTestResultByIdentifier(resultIdentifier, testData) is EvraFen.QualityData.Data.DoubleTestResult testResult)
                    {
                        testResult.Value = results._resultStraylight![i];
                    }
                }
            }

            // Read after all values are set; any other status, including not yet evaluated, counts
            // as failed.
            return testData.Status == EvraFen.QualityData.TestStatus.Passed || testData.Status == EvraFen.QualityData.TestStatus.Warning;
        }

        /// <summary>
        /// Uses the first measurement unit of the device as the spectral unit and prepares per-run
        /// state.
        /// </summary>
        private ISpectralMeasurementUnit PrepareExecutionAttributes(ISpectrometerDevice dev)
        {
            // The cast gives null when the first unit is not spectral; the following serial lookup
            // then throws and the caller aborts.
            ISpectralMeasurementUnit retval = dev?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
            _deviceSerial = SerialNumberModel.GetValueMinLength6(retval!.DeviceSerial);
            // A developer run stores results under the device serial; otherwise null is passed for
            // the folder selection.
            _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);
            _results.Clear();

            return retval;
        }

        /// <summary>
        /// Applies the fixed stray-light measurement settings to the unit; nothing changes when the
        /// unit parameter is not spectral.
        /// </summary>
        private void PrepareMeasurementPara(ISpectralMeasurementUnit smu)
        {
            if (((IMeasurementUnit)smu).GetUnitParameter() is SpectralUnitParameter sp)
            {
                // set the measurement parameters following master configuration
                sp.OperationBehaviour = SpectralOperationBehavior.COMPENSATED;
                // No extra result flags for either sample or reference measurements.
                sp.ResultMode = ModuleResultFlags.None;
                sp.ResultModeForReferences = ModuleResultFlags.None;
                sp.Compensations = ModuleCompensationFlags.BasicCompensations;

                foreach (SpectrumSourceParameter ms in sp.ModuleParameters)
                {
                    // Same averaging value for every module.
                    ms.Average.Value = Average;
                }

                ((IMeasurementUnit)smu).SetUnitParameter(sp);
                smu.ApplyParameter();
                ShowMeasParaAsStatusMessage(smu);
                // Blocks the calling thread for two seconds after the parameters are applied and
                // shown, before the measurement continues.
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Writes the spectrum into the data folder; a null spectrum is silently skipped.
        /// </summary>
        private void SaveSpectrumInFile(Spectrum spectrum, string appendix, int index)
        {
            if (spectrum == null)
                return;

            // The time prefix uses the spectrum's local timestamp, so a loaded simulation file
            // keeps the current run time restored above.
            string resultFilenameNamePrefix = GetResultFilenameNamePrefix(spectrum.TimeStamp.ToLocalTime());
            // naming convention as it would be provided via Cystal: 20210414120102_StrayLight_T1_1045-0101-0058-0000.dat
            // appendix = 1045-0101-0058-0000
            string filename = _dataFolder + "\\" + resultFilenameNamePrefix + "_StrayLight_T" + (index + 1) + "_" + appendix + ".dat";
            // The position text of the standard is stored with the spectrum in the file.
            Qv6_std[index].FilterChangerPosToUsages(out string posText);
            TcHardwareDeviceManager.SaveCyclesInFile(filename, spectrum, null, null, null, _deviceSerial, posText!, null, null);
        }

        /// <summary>
        /// Hands ShrinkY the wavelength axis, the edges of the given result band and the first data
        /// row; returns null for a null spectrum.
        /// </summary>
        private double[] ShrinkFilterY(Spectrum src, int testIndex, int filterIndex)
        {
            return src == null ? null : ShrinkY((double[])src.WavelengthArray, _testLimits[testIndex]._filterLeft[filterIndex], _testLimits[testIndex]._filterRight[filterIndex], src.Data[0]);
        }

        /// <summary>
        /// Same as ShrinkFilterY but for the single passage window of the standard.
        /// </summary>
        private double[] ShrinkPassageY(Spectrum src, int testIndex)
        {
            return src == null ? null : ShrinkY((double[])src.WavelengthArray, _testLimits[testIndex]._passageLeft, _testLimits[testIndex]._passageRight, src.Data[0]);
        }

        /// <summary>
        /// Same as ShrinkFilterY but for the given over-compensation band.
        /// </summary>
        private double[] ShrinkOverCompensationY(Spectrum src, int testIndex, int bereichsIndex)
        {
            return src == null ? null : ShrinkY((double[])src.WavelengthArray, _testLimits[testIndex]._overCompensationLeft[bereichsIndex], _testLimits[testIndex]._overCompensationRight[bereichsIndex], src.Data[0]);
        }

        /// <summary>
        /// Stores one value per band for the standard: the maximum of the band when isMax is true,
        /// otherwise the minimum.
        /// </summary>
        private void CalcResults(int testIndex, Spectrum sample, bool isMax)
        {
            // The band count is taken from _nominalMax, which CheckTestLimits cut to the same
            // length as the filter band edges.
            int lastIndex = _testLimits[testIndex]._nominalMax?.Length ?? 0;
            if (lastIndex <= 0)
            {
                return;
            }
            SpectraResults results = _results[testIndex];
            // Replaces any earlier values of this standard in the current pass.
            results._resultStraylight = new double?[lastIndex];
            for (int i = 0; i < lastIndex; i++)
            {
                double[] ys = ShrinkFilterY(sample, testIndex, i);
                // Example: transmission values 0.4, 1.2, 0.9 inside a band give 1.2 as the
                // stray-light result for that band.
                results._resultStraylight[i] = isMax ? ys.Max() : ys.Min();
            }
        }
        #endregion

        /// <summary>
        /// Counts the leading non-empty standard descriptions, caps the count at _maxTestNumber and
        /// trims Qv6_std to it.
        /// </summary>
        private int CheckMeasPara()
        {
            int i = 0;
            // Counting stops at the first empty entry, so {"A", "", "C"} gives 1 and the third
            // entry is ignored.
            for (; i < Qv6_std.Length; i++)
            {
                if (string.IsNullOrEmpty(Qv6_std[i]))
                    break;
            }

            // Three non-empty entries give 3 here, which is capped to 2.
            if (i > _maxTestNumber)
            {
                i = _maxTestNumber;
            }

            // After trimming, Qv6_std.Length equals the returned count; an empty first entry gives
            // 0 and an empty array.
            Qv6_std = Qv6_std[..i];

            return i;
        }

        /// <summary>
        /// Creates the protocol entry with one empty DoubleTestResult per standard and band, whose
        /// identifiers FillResults later looks up.
        /// </summary>
        private EvraFen.QualityData.ITestData InitProtocolTestData(string key)
        {
            EvraFen.QualityData.ITestData testData = new EvraFen.QualityData.Data.TestData() { Name = key, Identifier = DatabaseIdentifier };
            // Same mode decision as in ExecuteOperations, so operators and units match the values
            // computed there.
            bool inAbsorbance = string.Compare(Unit, "mAU", StringComparison.InvariantCultureIgnoreCase) == 0;
            // Requires InitializeParameters to have succeeded, since _testLimits is read here.
            for (int i = 0; i < _testLimits.Length; i++)
            {
                TestLimit tl = _testLimits[i];
                Qv6_std[i].FilterChangerPosToUsages(out string fname);

                // The number of results per standard follows the nominal maximum count, the same
                // count CalcResults uses.
                for (int k = 0; k < tl._nominalMax.Length; k++)
                {
                    // Example: second standard, first band gives qv6_t2_StrayLight1.
                    string ri = string.Format(_resultIdMask, i + 1, k + 1);

                    // Absorbance results are compared as an absolute minimum and transmission
                    // results as an absolute maximum against the nominal; the parameter text shows
                    // the band, e.g. max (381 nm ... 451 nm).
                    var resultDoubleOrdinal = new EvraFen.QualityData.Data.DoubleTestResult
                    {
                        Identifier = ri,
                        Name = fname ?? "",
                        ComparisonOperator = inAbsorbance ? EvraFen.QualityData.ComparisonOperator.AbsoluteMinimum : EvraFen.QualityData.ComparisonOperator.AbsoluteMaximum,
                        DecimalPlaces = tl._precision[k],
                        Nominal = tl._nominalMax[k],
                        // Limit1 not used because no 'nominal + tolerance' present...
                        Parameter = (inAbsorbance ? "min" : "max") + " (" + tl._filterLeft[k].ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + " nm ... " +
                                                                            tl._filterRight[k].ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + " nm)",
                        Value = null,
                        Unit = (inAbsorbance ? "Abs" : "%T")
                    };

                    testData!.TestResultsList.Add(resultDoubleOrdinal);
                }
            }

            return testData;
        }

        /// <summary>
        /// Validates one standard's limits and stores copies cut to the band count in
        /// limits[index]; an index beyond the array is accepted without work.
        /// </summary>
        private static bool CheckTestLimits(TestLimit[] limits, int index, double[] filterLeft, double[] filterRight, double[] nominalMax, double[] nominalMin, uint[] precision, double passageLeft, double passageRight, double[] overCompensationLeft, double[] overCompensationRight)
        {
            // Lets the caller pass the second limit set unconditionally when only one standard is
            // configured.
            if (index >= limits.Length)
            {
                return true;
            }

            // The band count comes from the left filter edges; a missing array gives zero bands.
            int ln = filterLeft?.Length ?? 0;

            // Right edges and both nominal arrays must have at least as many entries as the left
            // edges; extra entries are dropped below.
            if (filterRight.Length < ln || nominalMax.Length < ln || nominalMin.Length < ln)
            {
                return false;
            }

            // A single precision value is repeated for all bands, e.g. {2} with three bands
            // becomes {2, 2, 2}.
            if (precision.Length == 1 && ln > 1)
            {
                uint tmp = precision[0];
                precision = new uint[ln];
                Array.Fill(precision, tmp);
            }
            else if (precision.Length < ln)
            {
                return false;
            }

            // Reuses an existing entry in the slot, otherwise creates one; the slot is always
            // assigned below.
            TestLimit result = limits[index] ?? new TestLimit();
            // Slicing copies the first ln entries, so all arrays of the limit share the same
            // length.
            result._filterLeft = filterLeft[..ln];
            result._filterRight = filterRight[..ln];
            result._nominalMax = nominalMax[..ln];
            result._nominalMin = nominalMin[..ln];
            result._precision = precision[..ln];
            result._passageLeft = passageLeft;
            result._passageRight = passageRight;
            // The over-compensation edges are cut to the same band count as the filter bands;
            // PlausibilityCheck indexes them with the band indexes of _nominalMin.
            result._overCompensationLeft = overCompensationLeft[..ln];
            result._overCompensationRight = overCompensationRight[..ln];
            limits[index] = result;
            return true;
        }
    }
}
