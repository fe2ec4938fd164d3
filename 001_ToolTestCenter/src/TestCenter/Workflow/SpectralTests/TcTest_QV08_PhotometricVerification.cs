/*
 * Runs a photometric accuracy check on a spectrometer: it measures one or more reflectance
 * standards and compares each measured spectrum with a certified spectrum for that standard.
 * InitializeParameters reads the test specification and loads the certificate files. It turns the
 * configured cycle lists into TestsForId/TestForStd entries and assigns each entry its wavelength
 * ranges and nominal limits. ExecuteOperations then runs a dark reference and, per standard, an
 * internal reference and a read. CalcResults stores the signed largest deviation per range.
 * FillResults and SaveResult copy those values into the protocol entries that InitProtocolTestData
 * created, and SaveSpectrumInFile writes the raw and difference spectra.
 */
using Tool.TestCenter;
using CALREFEN.IO.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow.Tasks;
using Window = System.Windows.Window;

namespace TestCenter.Workflow.SpectralTests
{
    /// <summary>
    /// Spectral Photometric Measurement (QV08)
    /// </summary>
    [TaskName("TC-QV.08")]
    public class TcTest_QV08_PhotometricVerification : TcTaskRegistrar
    {
        /// <summary>
        /// Used as the Name of the protocol TestData, and as the key that
        /// UpdateInitialProtocolTestData uses, together with DatabaseIdentifier, to find an
        /// existing entry to replace.
        /// </summary>
        private const string TestDescription = "Photometric Accuracy";

        #region paras

        /// <summary>
        /// Compared case-insensitively with "mAU" to choose the flag passed to
        /// GetNormalizedSpectrum. It is also written as the Unit of every M1 and M2 result.
        /// </summary>
        [TestSpecParam(Name = "Unit", Table = "param")]
        public string Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Copied into the Average value of every module parameter set in PrepareMeasurementPara.
        /// </summary>
        [TestSpecParam(Name = "Average", Table = "param", DeveloperTestValue = "10")]
        public uint Average
        {
            get;
            set;
        }

        /// <summary>
        /// Together with EndWavelength this forms the total range, swapped into ascending order by
        /// InitializeParameters. Every certificate cycle must cover this range, and the range also
        /// decides whether the M1/M2 split is used. The developer values 1650 and 950 therefore
        /// become 950..1650.
        /// </summary>
        [TestSpecParam(Name = "wl_min", Table = "param", DeveloperTestValue = "1650")]
        public double StartWavelength
        {
            get;
            set;
        }

        [TestSpecParam(Name = "wl_max", Table = "param", DeveloperTestValue = "950")]
        public double EndWavelength
        {
            get;
            set;
        }

        /// <summary>
        /// A value of zero (below 1e-5) is replaced by StartWavelength. The restricted range is
        /// then ordered and clamped into the total range. Only device wavelengths inside it are
        /// compared with the certificate.
        /// </summary>
        [TestSpecParam(Name = "qv8_wl_min", Table = "param")]
        public double QV8_StartWavelength
        {
            get;
            set;
        }

        [TestSpecParam(Name = "qv8_wl_max", Table = "param", DeveloperTestValue = "1600")]
        public double QV8_EndWavelength
        {
            get;
            set;
        }

        /// <summary>
        /// Paired by index with ExcludeRangeEnd. Wavelengths strictly between a pair's start and
        /// end are skipped in CalcResults. Both arrays are cut at the first end value of 0.
        /// </summary>
        [TestSpecParam(Name = "wl_min_e", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 1340, 1550 })]
        public double[] ExcludeRangeStart
        {
            get;
            set;
        }

        [TestSpecParam(Name = "wl_max_e", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 1450, 1600 })]
        public double[] ExcludeRangeEnd
        {
            get;
            set;
        }

        /// <summary>
        /// Decimal places set on every M1 and M2 DoubleTestResult in the protocol.
        /// </summary>
        [TestSpecParam(Name = "qv8_nom", Table = "decpl", DeveloperTestValue = "2")]
        public uint Precision
        {
            get;
            set;
        }

        /// <summary>
        /// array of standard names, whose specified cycles are to be analyzed
        /// </summary>
        [TestSpecParam(Name = "qv8_std", Table = "param", IndexFrom = 1, DeveloperTestValue = new[] { "qv8_id", "ID_MaxRef" })]
        public string[] Qv8_id
        {
            get;
            set;
        }

        /// <summary>
        /// arrays of number chains eg.: 1;2;3;4
        /// </summary>
        [TestSpecParam(Name = "qv8_std{0}_cycles", Table = "param", IndexFrom = 1, DeveloperTestValue = new[] { "1;3;5;7", "1" })]
        public string[] Qv8_id_cycles
        {
            get;
            set;
        }

        /// <summary>
        /// arrays of additional info such as: 'Abstand 3 mm'
        /// </summary>
        [TestSpecParam(Name = "qv8_std{0}_facts", Table = "param", IndexFrom = 1, DeveloperTestValue = new[] { "", "Abstand 3 mm" })]
        public string[] Qv8_id_facts
        {
            get;
            set;
        }

        /// <summary>
        /// Fallback limit for any standard whose entry in Qv8_M1_nom or Qv8_M2_nom has no value.
        /// </summary>
        [TestSpecParam(Name = "qv8_nom", Table = "max", DeveloperTestValue = 2)]
        public double Qv8_nomDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Indexed over one flat list of all standards of all sets, in set order and then cycle
        /// order, not per set. InitializeParameters cuts it to that total count.
        /// </summary>
        [TestSpecParam(Name = "qv8_M1_nom", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 0.1, 0.15, 0.15, 0.18, 0.12, 0.14, 0.16 })]
        public double?[] Qv8_M1_nom
        {
            get;
            set;
        }

        [TestSpecParam(Name = "qv8_M2_nom", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 0.1, 0.15, 0.15, 0.18, 0.12, 0.14, 0.16 })]
        public double?[] Qv8_M2_nom
        {
            get;
            set;
        }

        #endregion paras

        #region attributes

        /// <summary>
        /// Holds the single TestData built by UpdateInitialProtocolTestData; SaveResult reads only
        /// its first entry.
        /// </summary>
        private List<ITestData> _testData = new List<ITestData>();

        /// <summary>
        /// One entry per Qv8_id entry, built by InitializeParameters. OnResetData,
        /// InitProtocolTestData, FillResults and ExecuteOperations all walk it in the same order.
        /// </summary>
        private List<TestsForId>? _listTestsForId;

        /// <summary>
        /// Filled with the 1-based set index and the 1-based position of the standard within the
        /// set. For example, the second standard of the first set becomes "qv8_actM1_1_2".
        /// InitProtocolTestData and FillResults must build the same string for a value to reach its
        /// protocol entry.
        /// </summary>
        private string _resultIdMask_M1 = "qv8_actM1_{0}_{1}";
        private string _resultIdMask_M2 = "qv8_actM2_{0}_{1}";

        private string? _dataFolder;

        private string? _deviceSerial;

        /// <summary>
        /// Set by InitializeParameters when a certificate or cycle entry is invalid.
        /// ExecuteOperations shows it and aborts before touching the hardware.
        /// </summary>
        private string? _errorMessageInitializeParameters;

        /// <summary>
        /// Split point between the M1 and M2 ranges. With 950 nm, the split is used only when
        /// StartWavelength is below 700 and EndWavelength is above 1400.
        /// </summary>
        private double _mergeWavelength = 950;

        #endregion attributes

        #region ctor and methods

        public TcTest_QV08_PhotometricVerification()
        {
        }

        /// <summary>
        /// Validates the device and parameters, and initializes hardware if needed. It then repeats
        /// a full measurement pass until SaveResult returns something other than Retry, and
        /// de-initializes only hardware it initialized itself.
        /// </summary>
        public override TcTaskResult ExecuteOperations()
        {
            // Only a RalsaRo3000Rev11Device is accepted; without one the task aborts to the
            // summary page.
            var dev = GetDevice<RalsaRo3000Rev11Device>();
            if (dev is null)
                return TcTaskResult.AbortAndSummaryPage;

            if (!string.IsNullOrEmpty(_errorMessageInitializeParameters))
            {
                UILink.ShowErrorMessage(UserMessageType.Ok, "QV08OnInitError", "", new[] { _errorMessageInitializeParameters });
                return TcTaskResult.AbortAndSummaryPage;
            }

            // Remembered so the finally block de-initializes the device only when this method
            // initialized it.
            var prevIsInit = IsInitializedWithProfile(dev);

            try
            {
                if (!prevIsInit)
                {
                    UILink?.ShowStatusMessage("ActionInitializingHwDevice", true);
                    InitHardware(dev);
                }

                // Selects the first measurement unit and sets _deviceSerial and _dataFolder. The
                // measurement parameters are applied afterwards, before any reference is taken.
                var smu = PrepareExecutionAttributes(dev);
                PrepareMeasurementPara(smu);

                var currentProfileName = TcCenterTaskBase.GetWorkflowController().DataContext.ActiveDeviceProfile;
                var result = TcTaskResult.Unknown;

                var currentTestBlock = DataContext.GetCurrentTestBlock();
                // Each pass resets all values and spectra and starts from a fresh dark reference,
                // so a retry never mixes data from an earlier pass.
                do
                {
                    string? errorLocString = null;
                    var errorDisplayType = ErrorDisplayType.Error;

                    OnResetData();

                    // When the dark reference fails, no standard is measured. The pass still
                    // reaches SaveResult with the error text, or with the localized user-abort
                    // text when there is no detail.
                    if (!TcHardwareDeviceManager.EnsureReference(smu, UILink, ReferenceMeasurementType.Dark, false,
                            _dataFolder, currentProfileName, out var refResult, currentTestBlock, null, true, out _))
                    {
                        errorLocString = refResult?.DetailedError ?? "ActionUserAbort".Localize();
                        LogError($"Reference not available for SN{_deviceSerial} ({errorLocString})");
                    }
                    else
                    {
                        //auswertung
                        UpdateInitialProtocolTestData();

                        string? fileBeforLoad = null;
                        // True only when Unit equals "mAU", ignoring case.
                        var useChannel = string.Compare(Unit, "mAU", StringComparison.InvariantCultureIgnoreCase) == 0;

                        // Device wavelengths inside the restricted QV8 range. This comparison axis
                        // is shared by all sets and becomes each set's _xDiff.
                        double[] x_Diff = smu.WavelengthArray.Where(x => x >= QV8_StartWavelength && x <= QV8_EndWavelength).ToArray();

                        bool isCanceled = false;
                        // isCanceled ends the loop over sets after a user cancel or a failed
                        // internal reference in the inner loop.
                        for (int testForIdIndex = 0; !isCanceled && testForIdIndex < _listTestsForId.Count; testForIdIndex++)
                        {
                            var testForStd = _listTestsForId[testForIdIndex];
                            if (testForStd == null)
                            {
                                LogWarn($"Unknown testForId ({testForIdIndex}/{_listTestsForId.Count} -> measurement will be omitted");
                                continue;
                            }

                            if (testForStd == null || testForStd._certificateFile == null)
                            {
                                LogError($"Certificate file for {testForStd._id} not specified");
                                continue;
                            }

                            // The full device wavelength axis is the axis of the stored raw
                            // spectra (_y); interpolation for the comparison starts from it.
                            double[] x_Diff_Base = smu.WavelengthArray;
                            testForStd._x = x_Diff_Base;
                            testForStd._isInterpolated = smu.UseInterpolatedResultWavelengths;

                            testForStd._xDiff = x_Diff;

                            var bezeichner = GetStandardBezeichner(testForIdIndex);
                            var fact = Qv8_id_facts[testForIdIndex];
                            string? sampleFile = null;
                            // InitializeParameters leaves this list empty when the cycle string
                            // has no numbers and no certificate is configured. Such a set is
                            // skipped and its protocol values stay empty.
                            if (testForStd._listTestsForStd == null || testForStd._listTestsForStd.Count == 0)
                            {
                                LogWarn($"No standards for test {testForIdIndex}/{_listTestsForId.Count} specified -> measurement will be omitted");
                                continue;
                            }

                            for (int std = 0; std < testForStd._listTestsForStd.Count; std++)
                            {
                                TestForStd testForSubStd = testForStd._listTestsForStd[std];

                                // Label shown to the operator and offered as the file name in
                                // simulation, e.g. "Standard 1_3 (Abstand 3 mm)" when a fact is
                                // configured.
                                sampleFile = string.IsNullOrEmpty(fact)
                                    ? $"{testForSubStd._stdName}"
                                    : $"{testForSubStd._stdName} ({fact})";

                                // Without a UI the standards are measured one after another with
                                // no prompt. With a UI, any answer other than Ok cancels the rest
                                // of the run and is reported as a warning.
                                if (UILink != null)
                                {
                                    var res = UILink.ShowUserMessage(
                                        "PrepareMeasurement",
                                        sampleFile,
                                        bezeichner,
                                        UserMessageType.OkCancel);
                                    if (res != ButtonResult.ButtonOk)
                                    {
                                        errorLocString = "ActionUserAbort";
                                        errorDisplayType = ErrorDisplayType.Warning;
                                        LogWarn($"{errorLocString.Localize()}({testForStd._bezeichner}): {res}");
                                        isCanceled = true;
                                        break;
                                    }
                                }

                                // On real hardware an internal reference precedes every standard.
                                // In simulation it is taken only before the first standard of each
                                // set.
                                if (!smu.IsSimulated || std == 0)
                                {
                                    UILink?.ShowStatusMessage("ExecInternalRef");
                                    if (!TcHardwareDeviceManager.EnsureReference(smu, UILink, ReferenceMeasurementType.Internal,
                                        true, _dataFolder, currentProfileName, out var referenceResult, currentTestBlock, null, true, out _))
                                    {
                                        errorLocString = referenceResult?.DetailedError ?? "ActionUserAbort".Localize();
                                        LogError($"Reference not available for SN{_deviceSerial} ({errorLocString})");
                                        isCanceled = true;
                                        break;
                                    }
                                }

                                UILink?.ShowStatusMessage("ActionExecuteMeasurementPhotometricStandard");
                                var spectralCollection = smu.Read();

                                var spectrum = GetNormalizedSpectrum(spectralCollection, useChannel);
                                // The first standard's timestamp and joined module serial numbers
                                // identify the whole set. They become the file timestamp and the
                                // file name suffix in SaveSpectrumInFile.
                                if (std == 0)
                                {
                                    testForStd._startTime = spectrum.TimeStamp;
                                    testForStd._modules = string.Join("_", spectrum.ExtendedInfo.ListMetaInfoModule.Select(x => x.SerialNumber));
                                }

                                // In simulation with the interactive UI, a stored spectrum can
                                // replace the simulated read. The last chosen path is offered as
                                // the start of the next selection, and the loaded data is
                                // cubic-interpolated onto the device wavelength axis. This keeps
                                // its length equal to _x.
                                if (smu.IsSimulated && UILink is Tool.TestCenter.Workflow.Tasks.UILink)
                                {
                                    fileBeforLoad = UILink.ShowFileSelector("SelectNormalizedSampleWithParam",
                                        "Standards|*.dat", false, fileBeforLoad ?? @"c:\temp", sampleFile);

                                    if (!string.IsNullOrEmpty(fileBeforLoad))
                                    {
                                        var param = fileBeforLoad;
                                        UILink.ShowStatusMessage("LoadingStdFile{0}", true, param);
                                        AspectMetaData aspectMetaData = default;
                                        spectrum = param.LoadFromAspectFile(ref aspectMetaData);
                                        spectrum = new Spectrum(
                                            AdaptSpectrumToTargetLambdas.CalculateCubic(
                                                spectrum.Data[0], spectrum.WavelengthArray, smu.WavelengthArray, false), smu.WavelengthArray, spectrum.TimeStamp);
                                    }
                                }

                                UILink?.ShowStatusMessage("ActionResultCalculation{0}", true, (std + 1).ToString());
                                // Writes _y, _yDiff and the M1/M2 results into testForSubStd. The
                                // next iteration can overwrite the status text.
                                CalcResults(testForStd, testForSubStd, spectrum);
                                UILink?.ShowStatusMessage("", false);
                            }

                            // Runs after the inner loop ends, including after a cancel break, so a
                            // partially measured set is also written. Standards not measured in
                            // this pass still have null spectra and are skipped by
                            // SaveCyclesInFile.
                            SaveSpectrumInFile(testForStd, testForIdIndex, fact);
                        }
                    }

                    // Called on every pass, successful or not. Its return value decides whether
                    // the do-while loop measures again.
                    result = SaveResult(errorLocString, errorDisplayType);
                }
                while (result == TcTaskResult.Retry);

                return result;
            }
            catch (Exception e)
            {
                // Any exception ends the task after being logged and shown. The finally block
                // still releases hardware this method initialized.
                LogError(e.Message);
                UILink?.ShowUserMessage(e.Message, string.Empty, UserMessageType.Ok);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Leaves a device initialized by the caller untouched.
                if (!prevIsInit && dev.IsInitialized)
                    dev.DeInit();
            }
        }

        /// <summary>
        /// Loads the specification first, because InitProtocolTestData needs the set and standard
        /// lists that InitializeParameters builds.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);
            return InitProtocolTestData(TestDescription);
        }

        /// <summary>
        /// Relies on InitializeParameters having built _listTestsForId. It clears per-pass spectra
        /// and results, which FillResults then treats as "no value".
        /// </summary>
        public override void OnResetData()
        {
            base.OnResetData();
            foreach (TestsForId testForElem in _listTestsForId)
            {
                testForElem._x = null;
                testForElem._xDiff = null;
                foreach (TestForStd testForStd in testForElem._listTestsForStd)
                {
                    testForStd._resultM1 = null;
                    testForStd._resultM2 = null;
                    testForStd._y = null;
                    testForStd._yDiff = null;
                }
            }

            foreach (ITestData iTestData in _testData)
            {
                TcCenterTaskBase.ResetTestResults(iTestData);
            }
        }

        /// <summary>
        /// FillResults reports true when the protocol status is Failed or Warning, so its negation
        /// is passed as the pass flag to ShowAndSaveResult.
        /// </summary>
        private TcTaskResult SaveResult(string? errorLocString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            var testData = _testData.FirstOrDefault();
            var qualityDataStore = TcQualityDataStore;
            var firstInvalid = FillResults(qualityDataStore, testData);

            return ShowAndSaveResult(qualityDataStore, testData, !firstInvalid, UILink,
                false, true, errorLocString, errorDisplayType);
        }

        #endregion ctor and methods

        #region protocol

        /// <summary>
        /// For each set, adds a group header identified by the set's Qv8_id entry with no
        /// comparison. It then adds one M1 result per standard and an M2 result when that standard
        /// evaluates M2. Each result passes when its value is less than or equal to its nominal,
        /// and its Parameter text shows the range, e.g. "|ΔR| 400 ... 950 nm".
        /// </summary>
        private ITestData InitProtocolTestData(string key)
        {
            var testData = new TestData
            {
                Name = key,
                Identifier = DatabaseIdentifier
            };

            for (int testForId = 0; testForId < _listTestsForId.Count; testForId++)
            {
                var testForStd = _listTestsForId[testForId];
                var resGroup = new StringTestResult()
                {
                    Identifier = GetTestId(@testForId),
                    Name = testForStd._bezeichner,
                    ComparisonOperator = ComparisonOperator.Unknown
                };
                testData.TestResultsList.Add(resGroup);

                for (int std = 0; std < testForStd._listTestsForStd.Count; std++)
                {
                    TestForStd testForSubStd = testForStd._listTestsForStd[std];
                    var idM1 = string.Format(_resultIdMask_M1, testForId + 1, std + 1);
                    var nom = new DoubleTestResult()
                    {
                        Identifier = idM1,
                        Name = testForSubStd._stdName,
                        ComparisonOperator = ComparisonOperator.LessOrEqual,
                        DecimalPlaces = Precision,
                        Nominal = testForSubStd._nominalM1,
                        Parameter = $"|ΔR| {testForSubStd._startM1.ToString("F0", CultureInfo.InvariantCulture)} ... {testForSubStd._endM1.ToString("F0", CultureInfo.InvariantCulture)} nm",
                        Value = null,
                        Unit = Unit
                    };

                    testData.TestResultsList.Add(nom);

                    // M2 entries exist only when InitializeParameters enabled the split for this
                    // standard. FillResults applies the same condition, so the identifiers always
                    // match.
                    if (testForSubStd._evalM2)
                    {
                        var idM2 = string.Format(_resultIdMask_M2, testForId + 1, std + 1);
                        var nom2 = new DoubleTestResult()
                        {
                            Identifier = idM2,
                            Name = testForSubStd._stdName,
                            ComparisonOperator = ComparisonOperator.LessOrEqual,
                            DecimalPlaces = Precision,
                            Nominal = testForSubStd._nominalM2,
                            Parameter = $"|ΔR| {testForSubStd._startM2.ToString("F0", CultureInfo.InvariantCulture)} ... {testForSubStd._endM2.ToString("F0", CultureInfo.InvariantCulture)} nm",
                            Value = null,
                            Unit = Unit
                        };

                        testData.TestResultsList.Add(nom2);
                    }
                }
            }

            return testData;
        }

        /// <summary>
        /// Protocol anpassen, evtl. vorhandene Ergebnisse beibehalten
        /// </summary>
        private void UpdateInitialProtocolTestData()
        {
            // Builds a fresh protocol with empty values and puts it into the shared quality data
            // list.
            var testDataList = TcQualityDataStore.TestDataList;
            var key = TestDescription;
            var newTestData = InitProtocolTestData(key);

            _testData.Clear();
            _testData.Add(newTestData);

            if (testDataList != null)
            {
                // An existing entry with the same name and identifier, both compared
                // case-insensitively, is replaced at its position so the order of the list is
                // kept. Otherwise the new entry is appended.
                var index = testDataList.FindIndex(
                    x => string.Compare(x.Name, key,
                             StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(x.Identifier, DatabaseIdentifier,
                             StringComparison.InvariantCultureIgnoreCase) == 0);
                if (index >= 0)
                {
                    testDataList.RemoveAt(index);
                    testDataList.Insert(index, newTestData);
                }
                else
                {
                    testDataList.Add(newTestData);
                }
            }
        }

        /// <summary>
        /// Copies computed values into the protocol entries found by identifier. Values still null,
        /// because they were not measured or the calculation returned early, leave their entries
        /// untouched. Returns true when the resulting status is Failed or Warning, and also when
        /// testData or the store is null.
        /// </summary>
        private bool FillResults(TcQualityDataStore qds, ITestData testData)
        {
            if (testData is null || qds is null)
                return true;

            for (int testForId = 0; testForId < _listTestsForId.Count; testForId++)
            {
                var testForStd = _listTestsForId[testForId];

                for (int std = 0; std < testForStd._listTestsForStd.Count; std++)
                {
                    TestForStd testForSubStd = testForStd._listTestsForStd[std];

                    if (testForSubStd._resultM1.HasValue)
                    {
                        var idM1 = string.Format(_resultIdMask_M1, testForId + 1, std + 1);
                        if (qds.GetTestResultByIdentifier(idM1, testData) is DoubleTestResult resIdM1)
                            resIdM1.Value = testForSubStd._resultM1;
                    }

                    if (testForSubStd._evalM2 && testForSubStd._resultM2.HasValue)
                    {
                        var idM2 = string.Format(_resultIdMask_M2, testForId + 1, std + 1);
                        if (qds.GetTestResultByIdentifier(idM2, testData) is DoubleTestResult resIdM2)
                            resIdM2.Value = testForSubStd._resultM2;
                    }
                }
            }

            return testData.Status == EvraFen.QualityData.TestStatus.Failed ||
                   testData.Status == EvraFen.QualityData.TestStatus.Warning;
        }

        #endregion protocol

        #region helper

        /// <summary>
        /// One configured set: a Qv8_id entry with its certificate spectra, its standards, the
        /// shared wavelength axes and the metadata used in file names.
        /// </summary>
        private class TestsForId
        {
            public string? _id;
            public string? _certificateFile;
            public string _bezeichner;
            public List<Spectrum>? _listSpectra;
            public List<TestForStd>? _listTestsForStd;
            public bool _isInterpolated;
            public DateTime _startTime;
            public string _modules;
            public double[] _x;
            public double[] _xDiff;
        }

        /// <summary>
        /// One certificate cycle of a set, with its evaluation ranges, limits, results and measured
        /// spectra. _cycleNumber is the 0-based index into the set's _listSpectra.
        /// </summary>
        private class TestForStd
        {
            public int _cycleNumber;
            public string _stdName;

            public double _startM1;
            public double _endM1;
            public double _nominalM1;

            public bool _evalM2;
            public double _startM2;
            public double _endM2;
            public double _nominalM2;

            public double? _resultM1;
            public double? _resultM2;

            public double[] _y;
            public double[] _yDiff;
        }

        /// <summary>
        /// Returns null for an index outside Qv8_id; the DataContext lookups then receive a null
        /// identifier.
        /// </summary>
        private string GetTestId(int index)
        {
            if (index < 0 || index >= Qv8_id.Length)
                return null;
            return Qv8_id[index];
        }

        private string? GetStandardBezeichner(int index)
        {
            var id = GetTestId(index);
            return DataContext?.GetBezeichnerByIdentifier(id);
        }

        private string? GetStandardCertificate(int index)
        {
            var id = GetTestId(index);
            return DataContext?.GetCertificateByIdentifier(id);
        }

        /// <summary>
        /// Writes the non-null spectra of one set as a single collection in the data folder. Each
        /// spectrum keeps its original list position as its index. The diff flag selects the name
        /// part "PhotoAcc_dR" or "PhotoAcc".
        /// </summary>
        private void SaveCyclesInFile(
            bool diff,
            List<double[]> values,
            double[] x,
            DateTime timestamp,
            string appendix,
            string infoShort,
            string infoLong,
            string yType,
            int index)
        {
            // An empty list only logs a warning. A list whose entries are all null still writes a
            // file with an empty collection.
            var resultType = diff ? "PhotoAcc_dR" : "PhotoAcc";

            if (values.Count <= 0)
            {
                LogWarn($"Missing values (index={index}) for saving {resultType} as file");
                return;
            }

            var metaData = new SpectralMetaDataBase()
            {
                SerialNumber = _deviceSerial,
                Origin = "TestCenter V" + App.ApplicationInfo.FullVersion,
                XType = "nm",
                YType = yType,
                ZType = "",
                TimeStamp = timestamp,
                InfoShort = infoShort,
                InfoLong = infoLong
            };

            var writer = new AspectFilePersistence();
            var collection = new MetaDataSpectrumCollection();
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] == null)
                    continue;

                collection.Add(new MetaDataSpectrum(new Spectrum(values[i], x, timestamp), metaData, i, true));
            }

            string infoStr = this.GetResultFilenameNamePrefix(timestamp);
            // For example, set index 0 with modules "A_B" gives "<prefix>_PhotoAcc_T1_A_B.dat" in
            // _dataFolder.
            writer.Filename = $"{_dataFolder}\\{infoStr}_{resultType}_T{(index + 1)}_{appendix}.dat";
            writer.Write(collection, false);
        }

        /// <summary>
        /// Writes two files per set: the raw spectra on the full device axis and the differences to
        /// the certificate on the restricted axis. Both use the set's start time and module
        /// serials.
        /// </summary>
        private void SaveSpectrumInFile(TestsForId testForId, int index, string factor)
        {
            UILink?.ShowStatusMessage("ActionSaving");

            var keyString = testForId._modules;

            var infoShort = string.IsNullOrEmpty(factor)
                ? testForId._bezeichner + " (" + testForId._id + ")"
                : $"{testForId._bezeichner} - {factor} ({testForId._id})";

            // Standard names, one per line, in the same order as the spectra in the file.
            var infoLong = string.Join("\r\n", testForId._listTestsForStd.Select(x => x._stdName));

            var yType = "%R";

            SaveCyclesInFile(false, testForId._listTestsForStd.Select(x => x._y).ToList(), testForId._x, testForId._startTime, keyString, infoShort, infoLong, yType, index);
            SaveCyclesInFile(true, testForId._listTestsForStd.Select(x => x._yDiff).ToList(), testForId._xDiff, testForId._startTime, keyString, infoShort, infoLong, yType, index);

            UILink?.ShowStatusMessage("", false);
        }

        /// <summary>
        /// Computes one standard's deviation from its certificate cycle on the restricted axis. M1
        /// and M2 each keep the signed deviation with the largest magnitude.
        /// </summary>
        private void CalcResults(TestsForId testForId, TestForStd testForStd, Spectrum sample)
        {
            if (testForId == null)
            {
                LogWarn($"Missing testForId for result calculation");
                return;
            }

            if (sample == null)
            {
                LogWarn($"Missing spectrum for result calculation ({testForId._id} {testForId._bezeichner})");
                return;
            }

            // Without certificate spectra nothing is computed, so both results stay null and no
            // protocol value is filled.
            if (testForId._listSpectra == null)
                return;

            testForStd._y = (double[])sample;
            // Cubic interpolation from the full device axis onto the restricted axis. _yDiff
            // therefore has one value per _xDiff point and is turned into a difference in place
            // below.
            testForStd._yDiff = AdaptSpectrumToTargetLambdas.CalculateCubic(testForStd._y, testForId._x, testForId._xDiff, true);

            Spectrum curStd = testForId._listSpectra[testForStd._cycleNumber];
            // The certified spectrum of this cycle is interpolated onto the same restricted axis,
            // so both arrays have the same index. InitializeParameters already checked that the
            // cycle covers the total range.
            var resZert_interpol = (double[])AdaptSpectrumToTargetLambdas.CalculateCubic(curStd, curStd.WavelengthArray, testForId._xDiff);
            var maxM1 = 0.0;
            var maxM2 = 0.0;

            // Zero marks "evaluated". If every point falls in an exclusion range, zero is what is
            // reported.
            testForStd._resultM1 = 0;
            if (testForStd._evalM2)
                testForStd._resultM2 = 0;

            for (var i1 = 0; i1 < testForId._xDiff.Length; i1++)
            {
                testForStd._yDiff[i1] -= resZert_interpol[i1];
                var x = testForId._xDiff[i1];

                //Ausnahmebereiche
                bool exclude = ExcludeRangeStart.Where((t, j) => t < x && x < ExcludeRangeEnd[j]).Any();

                // Only open intervals are excluded, so the range borders themselves are still
                // evaluated. The difference is stored in _yDiff even for excluded points, so the
                // saved difference file contains them.
                if (exclude)
                    continue;

                var absY = Math.Abs(testForStd._yDiff[i1]);
                // Points up to _endM1 belong to M1; with no split, _endM1 is QV8_EndWavelength and
                // all points go there. For example, differences of -0.12 at 900, 0.08 at 1000 and
                // -0.2 at 1200 with a split at 950 give M1 = -0.12 and M2 = -0.2.
                if (x <= testForStd._endM1 && absY > maxM1)
                {
                    maxM1 = absY;
                    testForStd._resultM1 = testForStd._yDiff[i1];
                }
                else if (testForStd._evalM2 && x >= testForStd._startM2 && absY > maxM2)
                {
                    maxM2 = absY;
                    testForStd._resultM2 = testForStd._yDiff[i1];
                }
            }
        }

        /// <summary>
        /// Uses the first measurement unit of the device.
        /// </summary>
        private ISpectralMeasurementUnit PrepareExecutionAttributes(ISpectrometerDevice dev)
        {
            var smu = (dev?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit)!;
            var serial = smu.DeviceSerial;

            _deviceSerial = SerialNumberModel.GetValueMinLength6(serial);
            // In developer mode the result directory depends on the normalized serial; otherwise
            // null is passed.
            _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);
            return smu;
        }

        /// <summary>
        /// Configures the unit for sample measurement. It clears the result-mode flags, enables the
        /// listed compensations, sets the configured average on every module, applies the
        /// parameters and shows them. It then waits 2000 ms, and does nothing if the unit does not
        /// return SpectralUnitParameter.
        /// </summary>
        private void PrepareMeasurementPara(ISpectralMeasurementUnit smu)
        {
            if (smu.GetUnitParameter() is SpectralUnitParameter para)
            {
                para.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                para.ResultMode = (ModuleResultFlags)0;
                para.ResultModeForReferences = (ModuleResultFlags)0;

                para.Compensations = ModuleCompensationFlags.NettoSignal |
                               ModuleCompensationFlags.ExternalInfluence | ModuleCompensationFlags.InternalDetectorTemperature |
                               ModuleCompensationFlags.Matrix | ModuleCompensationFlags.StraylightDiffuse;

                foreach (SpectrumSourceParameter param in para.ModuleParameters)
                param.Average.Value = Average;

                smu.SetUnitParameter(para);
                smu.ApplyParameter();

                ShowMeasParaAsStatusMessage(smu);

                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Initializes the parameters. The parameters have to care about the most recent test specification
        /// </summary>
        /// <param name="specName">The name of the current test specification</param>
        /// <returns></returns>
        public override bool InitializeParameters(string specName)
        {
            _errorMessageInitializeParameters = null;
            if (base.InitializeParameters(specName))
            {
                // The number of Qv8_id entries sets the number of sets. Cycle and fact arrays are
                // then cut to exactly that length so they line up by index with Qv8_id.
                var testSpecSetsLen = Qv8_id.Length;
                InitializeParameter(nameof(Qv8_id_cycles), testSpecSetsLen);
                InitializeParameter(nameof(Qv8_id_facts), testSpecSetsLen);

                Qv8_id_cycles = Qv8_id_cycles[..testSpecSetsLen];
                Qv8_id_facts = Qv8_id_facts[..testSpecSetsLen];

                // Reversed totals are swapped, e.g. 1650..950 becomes 950..1650. The zero checks
                // below then inherit the ordered values.
                if (StartWavelength > EndWavelength)
                {
                    (StartWavelength, EndWavelength) = (EndWavelength, StartWavelength);
                }

                if (Math.Abs(QV8_StartWavelength) < 0.00001)
                    QV8_StartWavelength = StartWavelength;

                if (Math.Abs(QV8_EndWavelength) < 0.00001)
                    QV8_EndWavelength = EndWavelength;

                if (QV8_StartWavelength > QV8_EndWavelength)
                    (QV8_StartWavelength, QV8_EndWavelength) = (QV8_EndWavelength, QV8_StartWavelength);

                if (QV8_StartWavelength < StartWavelength || QV8_EndWavelength > EndWavelength)
                {
                    LogWarn($"Restricted wavelength range from {QV8_StartWavelength:F2} to {QV8_EndWavelength:F2} nm must be within the total range from {StartWavelength:F2} to {EndWavelength:F2} nm.");
                }

                // Clamps both restricted bounds into the total range after the warning above. With
                // a total of 950..1650 and a restriction of 900..1600, the result is 950..1600.
                QV8_StartWavelength = Math.Max(Math.Min(QV8_StartWavelength, EndWavelength), StartWavelength);
                QV8_EndWavelength = Math.Max(Math.Min(QV8_EndWavelength, EndWavelength), StartWavelength);

                //Remove "zero ranges"
                var lastZeroIndex = Array.IndexOf(ExcludeRangeEnd, 0.0);
                // Both exclusion arrays are cut at the first entry whose end is exactly 0. For
                // example, ends {1450, 1600, 0, 0} keep only the first two pairs.
                if (lastZeroIndex >= 0)
                {
                    ExcludeRangeStart = ExcludeRangeStart[..lastZeroIndex];
                    ExcludeRangeEnd = ExcludeRangeEnd[..lastZeroIndex];
                }

                //Exchange incorrect ranges
                for (int i = 0; i < ExcludeRangeEnd.Length; ++i)
                {
                    // Each reversed pair is swapped so the open-interval test in CalcResults
                    // works.
                    if (ExcludeRangeStart[i] > ExcludeRangeEnd[i])
                        (ExcludeRangeStart[i], ExcludeRangeEnd[i]) = (ExcludeRangeEnd[i], ExcludeRangeStart[i]);
                }

                //Collect all Std._-configurations in testsForStd list...
                var testsForStd = new List<TestForStd>();
                // Rebuilt on every call. testsForStd keeps the same TestForStd objects as one flat
                // list, so nominal values can be assigned by a global index.
                _listTestsForId = new List<TestsForId>();
                for (int testsForIdIndex = 0; testsForIdIndex < testSpecSetsLen; ++testsForIdIndex)
                {
                    var testsForId = new TestsForId();
                    testsForId._id = GetTestId(testsForIdIndex);
                    testsForId._bezeichner = GetStandardBezeichner(testsForIdIndex);
                    testsForId._certificateFile = GetStandardCertificate(testsForIdIndex);

                    //Check validity of certificate-file 
                    if (testsForId._certificateFile != null)
                    {
                        // An existing certificate must contain at least one spectrum, otherwise
                        // initialization stops with an error.
                        testsForId._listSpectra = testsForId._certificateFile.LoadSpectraFromFile().ToList();
                        if (testsForId._listSpectra.Count == 0)
                        {
                            _errorMessageInitializeParameters = $"Invalid file '{testsForId._certificateFile}' for '{Qv8_id[testsForIdIndex]}'";
                            LogError(_errorMessageInitializeParameters);
                            return false;
                        }
                    }

                    // Empty parts are dropped and non-numeric parts are skipped by TryParse.
                    // "1;;3;x" therefore yields cycles 1 and 3.
                    var testForIdCycles = Qv8_id_cycles[testsForIdIndex].Split(';', StringSplitOptions.RemoveEmptyEntries);
                    testsForId._listTestsForStd = new List<TestForStd>();
                    if ((testForIdCycles?.Length ?? 0) > 0)
                    {
                        foreach (var testForStdSubItem in testForIdCycles)
                        {
                            if (int.TryParse(testForStdSubItem, out var cycle))
                            {
                                // The 1-based configured cycle becomes the 0-based list index;
                                // messages add 1 back so they show the configured number.
                                cycle = cycle - 1;
                                // A cycle may appear only once per set, because results and files
                                // are keyed by position and cycle.
                                if(testsForId._listTestsForStd.Any(x => x._cycleNumber == cycle))
                                {
                                    _errorMessageInitializeParameters = $"Cycle entries not unique in '{Qv8_id_cycles[testsForIdIndex]}' for file '{testsForId._certificateFile}' ('{Qv8_id[testsForIdIndex]}')";
                                    LogError(_errorMessageInitializeParameters);
                                    return false;
                                }

                                if (testsForId._listSpectra != null)
                                {
                                    if (cycle >= testsForId._listSpectra.Count || cycle < 0)
                                    {
                                        _errorMessageInitializeParameters = $"Invalid cycle entry '{cycle + 1}' in '{Qv8_id_cycles[testsForIdIndex]}' for file '{testsForId._certificateFile}' ('{Qv8_id[testsForIdIndex]}')";
                                        LogError(_errorMessageInitializeParameters);
                                        return false;
                                    }

                                    //Check std-range
                                    var resZert = testsForId._listSpectra[cycle];
                                    // Start and end may be stored in either order. The cycle must
                                    // reach at least from StartWavelength to EndWavelength; a
                                    // cycle of 950..1650 fails a total range of 900..1700.
                                    var min = Math.Min(resZert.StartWavelength, resZert.EndWavelength);
                                    var max = Math.Max(resZert.StartWavelength, resZert.EndWavelength);
                                    if (min > StartWavelength || max < EndWavelength)
                                    {
                                        _errorMessageInitializeParameters = $"Cycle entry '{cycle + 1}' in file '{testsForId._certificateFile}' ('{Qv8_id[testsForIdIndex]}') does not cover required wavelength range from {StartWavelength:F0} to {EndWavelength:F0} nm.";
                                        LogError(_errorMessageInitializeParameters);
                                        return false;
                                    }
                                }

                                var std = new TestForStd
                                {
                                    _cycleNumber = cycle
                                };

                                testsForId._listTestsForStd.Add(std);
                                testsForStd.Add(std);
                            }
                        }
                    }
                    else
                    {
                        // An empty cycle string takes every spectrum of the certificate in file
                        // order. Without a certificate the loop does not run and the set has no
                        // standards.
                        for (int i = 0; i < testsForId._listSpectra?.Count; i++)
                        {
                            var std = new TestForStd
                            {
                                _cycleNumber = i
                            };

                            testsForId._listTestsForStd.Add(std);
                            testsForStd.Add(std);
                        }
                    }

                    //Use std_name metadaten
                    if (testsForId._certificateFile != null)
                    {
                        foreach (var std in testsForId._listTestsForStd)
                        {
                            var spectrum = testsForId._listSpectra[std._cycleNumber];
                            // The name comes from the spectrum's "DisplayName" property. Otherwise
                            // it falls back to "Standard <set>_<cycle>", both 1-based, e.g.
                            // "Standard 2_3". Without a certificate, names stay unset.
                            var prop = spectrum.ExtendedInfo?.AdditionalProperties?.FirstOrDefault(x => x.Name == "DisplayName");
                            std._stdName = $"{prop?.Value}";
                            if (string.IsNullOrEmpty(std._stdName))
                                std._stdName = $"Standard {testsForIdIndex + 1}_{std._cycleNumber + 1}";
                        }
                    }

                    _listTestsForId.Add(testsForId);
                }

                //Die Nominalwerte müssen auch in der Collection sein
                var testForStdCount = testsForStd.Count;
                // Sized to the total number of standards across all sets, then cut to exactly that
                // length so index i belongs to the i-th entry of testsForStd.
                InitializeParameter(nameof(Qv8_M1_nom), testForStdCount);
                InitializeParameter(nameof(Qv8_M2_nom), testForStdCount);

                Qv8_M1_nom = Qv8_M1_nom[..testForStdCount];
                Qv8_M2_nom = Qv8_M2_nom[..testForStdCount];

                // Missing limits take Qv8_nomDefault, so later .Value reads always have a value.
                for (int stdCount = 0; stdCount < testForStdCount; ++stdCount)
                {
                    if (!Qv8_M1_nom[stdCount].HasValue)
                        Qv8_M1_nom[stdCount] = Qv8_nomDefault;
                    if (!Qv8_M2_nom[stdCount].HasValue)
                        Qv8_M2_nom[stdCount] = Qv8_nomDefault;
                }

                // The split needs a total range reaching below 700 and above 1400 nm, i.e. 250
                // below and 450 above the merge wavelength. For example, 400..1700 uses it, while
                // 950..1650 does not.
                var useM1 = StartWavelength < _mergeWavelength - 250;
                var useM2 = EndWavelength > _mergeWavelength + 450;
                for (int testForStdIndex = 0; testForStdIndex < testsForStd.Count; testForStdIndex++)
                {
                    var testForSubStd = testsForStd[testForStdIndex];

                    var useMx = (useM1, useM2) switch
                    {
                        (true, true) => 2,
                        _ => 1
                    };

                    // Equal M1 and M2 limits make the split pointless, so that standard is
                    // evaluated as one M1 range over the whole restricted range.
                    if (useMx == 2 && Qv8_M1_nom[testForStdIndex] == Qv8_M2_nom[testForStdIndex])
                        useMx = 1;

                    // M1 always starts at the restricted start, which is also the first point of
                    // _xDiff. It ends at the merge wavelength only when the split is used.
                    testForSubStd._startM1 = QV8_StartWavelength;
                    testForSubStd._endM1 = useMx > 1 ? _mergeWavelength : QV8_EndWavelength;
                    testForSubStd._nominalM1 = Qv8_M1_nom[testForStdIndex].Value;

                    if (useMx > 1)
                    {
                        // M2 runs from the merge wavelength to the restricted end. _evalM2
                        // controls both the protocol entry and the evaluation in CalcResults.
                        testForSubStd._startM2 = _mergeWavelength;
                        testForSubStd._endM2 = QV8_EndWavelength;
                        testForSubStd._evalM2 = true;
                        testForSubStd._nominalM2 = Qv8_M2_nom[testForStdIndex].Value;
                    }
                }
            }

            // Also reached when the base initialization returns false; in that case no derived
            // data is rebuilt.
            return true;
        }
        #endregion helper
    }
}
