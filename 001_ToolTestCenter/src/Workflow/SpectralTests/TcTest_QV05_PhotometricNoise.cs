using CALREFEN.Babel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using CALREFEN.Math.Compensation;
using EvraFen.HardwareDevice;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Workflow.Tasks;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Update.UpdateApi;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Exceptions;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.ExtensionMethods;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.Extensions;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.Referencing;
using CALREFEN.UI.Base.ViewModels.Controller;
using CALREFEN.UI.WPF;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using EvraFen.UART;
using Array = System.Array;
using DeviceSpectrometer = CALREFEN.Driver.ISpectrometerDevice;
using Directory = System.IO.Directory;
using TimeSpan = System.TimeSpan;
using Update.SystemControlApi;

namespace Tool.TestCenter.Workflow.SpectralTests
{
    /// <summary>
    /// The TestSpecParam properties below are read only after base.InitializeParameters returns,
    /// and InitializeParameters then trims and checks them.
    /// </summary>
    [Tool.TestCenter.Workflow.Tasks.TaskName("TC-QV.05")]
    public class TcTest_QV05_PhotometricNoise : TcTaskRegistrar
    {
        /// <summary>
        /// Holds one limit curve per test: the wavelengths, the maximum allowed noise and the
        /// decimal places per point. All three have the same length after CheckTestLimits. _x is
        /// the shared LimitX array, while _y and _precision are sliced copies.
        /// </summary>
        private class TestLimit
        {
            public double[] _x;
            public double[] _y;
            public UInt32[] _precision;

            public TestLimit()
            {}
        }

        /// <summary>
        /// Holds one entry per test, so its length equals _testCounter. It is null until
        /// InitializeParameters gets past the parameter checks.
        /// </summary>
        private TestLimit[] _testLimits = null;

        /// <summary>
        /// CheckMeasPara caps the test count at this value, and InitializeParameters checks limit
        /// curves for exactly three indices.
        /// </summary>
        private const int _maxTestNumber = 3;       // with several test descriptors and measurements
        /// <summary>
        /// Set by CheckMeasPara. The test loops in ExecuteOperations, UpdateInitialProtocolTestData
        /// and FillResults run over this many tests.
        /// </summary>
        private int _testCounter = 0;               // actual count depends on given parameters
        /// <summary>
        /// Result directory set in PrepareExecutionAttributes. The spectra files and the RSD files
        /// are all written here.
        /// </summary>
        private string _dataFolder = null;
        /// <summary>
        /// Serial number of the measurement unit as returned by
        /// SerialNumberModel.GetValueMinLength6. It is used in log messages and RSD file metadata
        /// and, for developer tasks, to choose the result directory.
        /// </summary>
        private string _deviceSerial = null;

        // TestSpec parameter sections:
        // param.qv5_t{0}_acc = 1; number of averages for test {0}
        // param.qv5_t{0}_std = Weißstandard bzw. Probenraum leer; FWC position at which test is done (white std or "Probenraum leer")
        // param.qv5_t{0}_wupt = 5; warm-up time of light source in seconds
        // param.qv5_t{0}_cts = 15555; maximum signal amplitude in counts
        // param.qv5_t{0}_cyc = 100; number of measurement cycles for test {0}
        // param.qv5_t{0}_cycletime = 0; cycle time in seconds
        // param.qv5_t{0}_cycleRef = 0; cycle of internal reference determination
        // param.qv5_t{0}_ref = {0,1,0}; reference test for test {0} (0: own measurement, n: results of test n)
        // max.qv5_t1_nom = {0.1,0.15,0.15,0.18,0.12,0.14,0.16}; maximum LSD for Single Beam at the various wavelengths
        // max.qv5_t2_nom = {0.1,0.15,0.12}; maximum LSD for Double Beam at the various wavelengthsregion 0
        // max.qv5_t3_nom = {0.1,0.15,0.12}; maximum LSD for Double Beam at the various wavelengthsregion 0
        // decpl.qv5_t1_nom = {3,3,3,3,3,3,3}; decimal places for values of the measured diagram, related to wl in 'param.qv5_wl'
        // decpl.qv5_t2_nom = {2,2,2,2,2,2,2}; decimal places for values of the measured diagram, related to wl in 'param.qv5_wl'
        // decpl.qv5_t3_nom = {1,1,1,1,1,1,1}; decimal places for values of the measured diagram, related to wl in 'param.qv5_wl'

        [TestSpecParam(Name = "qv5_t{0}_acc", Table = "param", IndexFrom = 1, DeveloperTestValue = "1")]
        public UInt32[] Qv5_averages { get; set; }   // averages for test {0}

        /// <summary>
        /// Each entry goes through FilterChangerPosToUsages, which gives filter changer usages plus
        /// a text. Without a filter changer, that text selects internal black, lamp off or shutter
        /// handling. It also appears in prompts, protocol names and file metadata.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_std", Table = "param", IndexFrom = 1, DeveloperTestValue = "Weißstandard bzw. Probenraum leer")]
        public string[] Qv5_std { get; set; }       // "Weißstandard" or "Probenraum leer"

        /// <summary>
        /// Warm-up time in seconds. CycleMeasurement delays the first cycle by this time after its
        /// loop starts and adds it to the estimated total duration.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_wupt", Table = "param", IndexFrom = 1, DeveloperTestValue = "5")]
        public double[] Qv5_wuptSeconds { get; set; }

        /// <summary>
        /// Upper limit in counts for the largest sample value of any cycle. Exceeding it aborts the
        /// test in SaveResults with a MaxSignalExceeded message.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_cts", Table = "param", IndexFrom = 1, DeveloperTestValue = "15555")]
        public double[] Qv5_maxSignal { get; set; }

        /// <summary>
        /// Number of measured cycles per test. These cycles form the sample set from which the
        /// standard deviation is computed.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_cyc", Table = "param", IndexFrom = 1, DeveloperTestValue = "100")]
        public UInt32[] Qv5_cycles { get; set; }

        /// <summary>
        /// Requested cycle spacing in seconds. CycleMeasurement uses the larger of this value and
        /// the measurement duration plus 20 ms. A value of 60 or less also keeps the spectra in
        /// memory and switches the default beam state to lamp off for the run.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_cycletime", Table = "param", IndexFrom = 1, DeveloperTestValue = "0")]
        public double[] Qv5_cycletimeSeconds { get; set; }

        /// <summary>
        /// A value of 0 refreshes the internal references every cycle; CheckMeasPara clamps
        /// negative values to 0. A value n &gt; 0 refreshes them on cycles 0, n, 2n and so on, so 5
        /// gives cycles 0, 5, 10.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_cycleRef", Table = "param", IndexFrom = 1, DeveloperTestValue = "5")]
        public Int32[] Qv5_cycleRef { get; set; }

        /// <summary>
        /// A value of 0 normalizes a test on the mean of its own cycles. A value n normalizes it on
        /// the mean of test n's cycles, and CalcResults honours this only when test n is an earlier
        /// test.
        /// </summary>
        [TestSpecParam(Name = "qv5_t{0}_ref", Table = "param", IndexFrom = 1, DeveloperTestValue = new int[] { 0,1,0 })]
        public int[] Qv5_ref { get; set; }

        /// <summary>
        /// Wavelengths in nm at which results are reported. InitializeParameters cuts the list at
        /// the first 0, so {400, 700, 0, 1000} becomes {400, 700}.
        /// </summary>
        [TestSpecParam(Name = "qv5_wl", Table = "param", IndexFrom = 1, DeveloperTestValue = new double[] { 100, 400, 700, 1000, 1300, 1600, 1900 })]
        public double[] LimitX { get; set; }

        /// <summary>
        /// Maximum per wavelength for test 1. It needs at least as many entries as the trimmed
        /// LimitX; extra entries are dropped.
        /// </summary>
        [TestSpecParam(Name = "qv5_t1_nom", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 0.1,0.15,0.15,0.18,0.12,0.14,0.16 })]
        public double[] T1LimitY { get; set; }

        /// <summary>
        /// Decimal places for test 1. A single value is repeated for every wavelength; otherwise at
        /// least one entry per wavelength is required.
        /// </summary>
        [TestSpecParam(Name = "qv5_t1_nom", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "3")]
        public UInt32[] T1Precision { get; set; }

        /// <summary>
        /// Follows the same rules as test 1, but is checked only when at least two tests are
        /// configured.
        /// </summary>
        [TestSpecParam(Name = "qv5_t2_nom", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 1.10,1.15,1.15,1.18,1.12,1.14,1.16 })]
        public double[] T2LimitY { get; set; }

        /// <summary>
        /// Same broadcast rule as T1Precision, checked only for two or more tests.
        /// </summary>
        [TestSpecParam(Name = "qv5_t2_nom", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
        public UInt32[] T2Precision { get; set; }

        /// <summary>
        /// Follows the same rules, checked only when three tests are configured.
        /// </summary>
        [TestSpecParam(Name = "qv5_t3_nom", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[] { 2.10,2.15,2.15,2.18,2.12,2.14,2.16 })]
        public double[] T3LimitY { get; set; }

        /// <summary>
        /// Same broadcast rule as T1Precision, checked only for three tests.
        /// </summary>
        [TestSpecParam(Name = "qv5_t3_nom", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "1")]
        public UInt32[] T3Precision { get; set; }

        #region InitializeParameters

        /// <summary>
        /// Returns false when the base call fails, when no test remains, when LimitX is empty or
        /// when a needed limit curve is inconsistent. The test count is set before the limits
        /// because CheckTestLimits skips slots at or beyond _testLimits.Length.
        /// </summary>
        public override bool InitializeParameters(string specName)
        {
            // Cleared first so that a failing call leaves no curves from an earlier spec behind.
            _testLimits = null;

            bool retVal = base.InitializeParameters(specName);
            if (retVal)
            {
                // measurement parameters
                _testCounter = CheckMeasPara();
                // The count is zero when the first average is 0 or when any parameter array used
                // for the count is empty.
                if (_testCounter <= 0)
                {
                    LogError(nameof(InitializeParameters) + ": inconsistent or missing measurement parameter");
                    return false;
                }

                // wavelengths for Available Photometric Noise results and limit curve
                int firstZeroX = Array.IndexOf(LimitX, 0.0);
                // A wavelength of 0 ends the list. IndexOf uses exact equality, so only an entry
                // of exactly 0.0 counts.
                if (firstZeroX >= 0)
                {
                    // Range slicing creates a new array holding only the entries before the first
                    // zero.
                    LimitX = LimitX[..firstZeroX];
                }
                if (LimitX.Length == 0)
                {
                    LogError(nameof(InitializeParameters) + ": inconsistent or missing x values for limit curve");
                    return false;
                }

                // test Limits
                _testLimits = new TestLimit[_testCounter];

                // Each call fills one slot. Calls for indices at or beyond _testCounter return
                // true without any check, so with two tests the third curve's parameters are never
                // validated.
                if (!CheckTestLimits(_testLimits, 0, LimitX, T1LimitY, T1Precision))
                {
                    LogError(nameof(InitializeParameters) + ": inconsistent or missing values for limit curve 1");
                    return false;
                }
                if (!CheckTestLimits(_testLimits, 1, LimitX, T2LimitY, T2Precision))
                {
                    LogError(nameof(InitializeParameters) + ": inconsistent or missing values for limit curve 2");
                    return false;
                }
                if (!CheckTestLimits(_testLimits, 2, LimitX, T3LimitY, T3Precision))
                {
                    LogError(nameof(InitializeParameters) + ": inconsistent or missing values for limit curve 3");
                    return false;
                }
            }
            // The result is true here only if every check above passed. When the base call fails,
            // all checks are skipped and false is returned.
            return retVal;
        }

        /// <summary>
        /// Gets the test count from the position of the first 0 in Qv5_averages, or its full
        /// length. It caps that at _maxTestNumber, then reduces it to the shortest of the standard,
        /// signal, warm-up, cycle, cycle-time and cycle-reference arrays. Example: averages {1, 4,
        /// 0} give 2; averages {1, 4, 8, 2} with a two-entry Qv5_std give 2. All arrays are then
        /// cut to that count.
        /// </summary>
        private int CheckMeasPara()
        {
            // Matching on 0u finds the first zero average; -1 means there is none.
            int retVal = Array.IndexOf(Qv5_averages, 0u);
            // kein avg = 0 gefunden
            if (retVal< 0)
            {
                retVal = Qv5_averages.Length;
            }

            if (retVal > _maxTestNumber)
            {
                retVal = _maxTestNumber;
            }

            // kuerzeste Ergebnisliste bestimmen
            if (Qv5_std.Length < retVal) retVal = Qv5_std.Length;
            if (Qv5_maxSignal.Length < retVal) retVal = Qv5_maxSignal.Length;
            if (Qv5_wuptSeconds.Length < retVal) retVal = Qv5_wuptSeconds.Length;
            if (Qv5_cycles.Length < retVal) retVal = Qv5_cycles.Length;
            if (Qv5_cycletimeSeconds.Length < retVal) retVal = Qv5_cycletimeSeconds.Length;
            if (Qv5_cycleRef.Length < retVal) retVal = Qv5_cycleRef.Length;

            // Slicing creates new arrays, so the clamping below changes only the trimmed arrays
            // now held by the properties.
            Qv5_averages = Qv5_averages[..retVal];
            Qv5_std = Qv5_std[..retVal];
            Qv5_wuptSeconds = Qv5_wuptSeconds[..retVal];
            Qv5_maxSignal = Qv5_maxSignal[..retVal];
            Qv5_cycles = Qv5_cycles[..retVal];
            Qv5_cycletimeSeconds = Qv5_cycletimeSeconds[..retVal];
            Qv5_ref = Qv5_ref[..retVal];
            Qv5_cycleRef = Qv5_cycleRef[..retVal];

            // A negative value is set to 0 and so is treated like 0, which means the internal
            // references are refreshed every cycle.
            for (int i = 0; i < retVal; i++)
            {
                if (Qv5_cycleRef[i] < 0) Qv5_cycleRef[i] = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Validates one limit curve and stores it in limits[index]. Returns false when there are
        /// fewer maxima or decimal places than wavelengths. Example: 3 wavelengths with precision
        /// {2} become {2, 2, 2}, and 7 maxima are cut to their first 3.
        /// </summary>
        private static bool CheckTestLimits(TestLimit[] limits, int index, double[] limitX, double[] limitY, UInt32[] precision)
        {
            // Slots beyond the test count are skipped, so unused curves cannot fail
            // initialization.
            if (index >= limits.Length) return true;
            // A null limitX counts as zero wavelengths, and then any maxima and precision arrays
            // pass.
            int lenX = limitX?.Length ?? 0;
            if (limitY.Length < lenX) return false;
            // A single precision value is broadcast to every wavelength. With only one wavelength,
            // the else branch needs just one entry, which also holds.
            if (precision.Length == 1 && lenX > 1)
            {
                var prec = precision[0];
                precision = new UInt32[lenX];
                Array.Fill(precision, prec);
            }
            else
            {
                if (precision.Length < lenX) return false;
            }

            // An existing slot object is reused if present. InitializeParameters always passes a
            // fresh array, so a new TestLimit is created there.
            TestLimit limit = limits[index] ?? new TestLimit();
            limit._x = limitX;
            limit._y = limitY[..lenX];
            limit._precision = precision[..lenX];
            limits[index] = limit;
            return true;
        }

        #endregion

        #region Data and Results

        /// <summary>
        /// Holds one SpectraResults per started test, appended in ExecuteOperations in test order,
        /// so index t matches test t. It is cleared in OnResetData and PrepareExecutionAttributes.
        /// </summary>
        private readonly List<SpectraResults> _results = new ();
        private readonly Dictionary<string, NumericResults> _dictNumericResults = new ();
        /// <summary>
        /// Maps each file suffix built in SaveSpectraInFiles to its file for the current test. It
        /// is cleared at the start and end of CycleMeasurement, so each test gets its own files.
        /// </summary>
        private readonly Dictionary<string, SerialAspectFilePersistence> _dictSpectraFiles = new ();
        /// <summary>
        /// Collects spectra in memory per target file when the cycle spacing is 60 s or less. They
        /// are written in one go after the cycle loop.
        /// </summary>
        private readonly Dictionary<SerialAspectFilePersistence, MetaDataSpectrumCollection> _dictSpectrumPersistence = new ();

        // test protocol results
        private readonly List<ITestData> _testData = new ();
        /// <summary>
        /// Identifier format with a 1-based test number and wavelength number, so test 2 at the
        /// third wavelength gives "qv5_t2_act3". InitProtocolTestData,
        /// UpdateInitialProtocolTestData and FillResults rely on the same format to find entries.
        /// </summary>
        private string _resultIdMask = "qv5_t{0}_act{1}";      // {Test no, RawResult no}


        // Protocol Test Data with measurement results

        public override void TryGetProtocolInitialTestData(TestBlockInfo testBlock, List<ITestData> listTestData)
        {
            // Cleared first so repeated calls do not pile up entries. If InitializeParameters
            // fails, nothing is added at all.
            _testData.Clear();
            if (!InitializeParameters(testBlock.SpecName)) return;
            for (int t = 0; t < _testLimits.Length; t++)
            {
                // The first test is named "Photometric Noise" and later tests "Test 2" and "Test
                // 3". The name together with DatabaseIdentifier is the match key in the caller's
                // list.
                string name = (t > 0) ? $"Test {t + 1}" : $"Photometric Noise";
                ITestData newTestData = InitProtocolTestData(name, t);
                _testData.Add(newTestData);


                // If old test values exist: replace them
                if (listTestData != null)
                {
                    // Matching ignores case. An existing entry is replaced at its own position so
                    // the list order stays the same; otherwise the new entry is appended. With a
                    // null list, only _testData is filled.
                    int i = listTestData.FindIndex(x =>
                        String.Compare(x.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                        String.Compare(x.Identifier, DatabaseIdentifier,
                            StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (i >= 0)
                    {
                        listTestData.RemoveAt(i);
                        listTestData.Insert(i, newTestData);
                    }
                    else
                    {
                        listTestData.Add(newTestData);
                    }
                }
            }
        }

        #endregion

        #region TcTaskOperations

        /// <summary>
        /// Returns AbortAndSummaryPage when the device is missing or on any exception, and Failed
        /// when the first positioning prompt is declined. With a filter changer it returns Continue
        /// after the loop; otherwise it returns the last value from SaveResult. The device is
        /// deinitialized only if this method initialized it.
        /// </summary>
        public override TcTaskResult ExecuteOperations()
        {
            // Only this spectrometer device type is accepted; without it the task ends at once.
            CALREFEN.Driver.ISpectrometerDevice dev = GetDevice<RalsaRo3000Rev11Device>();
            if (dev is null) return TcTaskResult.AbortAndSummaryPage;

            TcHardwareDeviceManager.ResetPushedReferences(dev);
            // Remembered so the finally block deinitializes only a device that was initialized
            // here.
            bool needsToDeInitDevice = !IsInitializedWithProfile(dev);

            try
            {
                // initialization
                if (needsToDeInitDevice)
                {
                    UILink.ShowStatusMessage("ActionInit", true);
                    InitHardware(dev);
                }

                // move to sample position (if required) and show status message
                bool useFilterChanger = RequiredFilterChangers > 0;
                TestCenterWorkflowControllerBase wfc = TcCenterTaskBase.GetWorkflowController();
                // The first positioning uses test 0 and allows the QV03 shortcut. This avoids a
                // prompt when the directly preceding QV03 task used the same standard.
                var retFwcOut = HandleFilterChangerAndPrepareMessage(wfc, useFilterChanger, 0,
                    true,
                    out bool useInternalBlackRef, out bool useInternalMaxPhot, out bool useInternalStdRef);
                if (retFwcOut == TcTaskResult.Failed)   // seems to be correct; retFwcOut is either TcTaskResult.Failed or TcTaskResult.Unknown
                {
                    return retFwcOut;
                }

                // identfy the measurement unit
                TcHardwareDeviceManager.PushReferences(dev);
                // Also sets _deviceSerial and _dataFolder, which the reference step and every file
                // write below depend on.
                CALREFEN.Driver.ISpectralMeasurementUnit smu = PrepareExecutionAttributes(dev);

                TcTaskResult rvRes = TcTaskResult.Unknown;
                // True only during the first pass. After a retry, the first test goes through
                // HandleFilterChangerAndPrepareMessage again.
                bool noRetryPossible = true;
                do
                {
                    string msgErrWarn = null;
                    ErrorDisplayType errDisplayType = ErrorDisplayType.Error;   // only possible for FWD later on

                    // reset test data and result object
                    OnResetData();

                    // auto exposure settings of the measurement unit
                    bool ok = DoAutoInteg(smu);
                    // Auto integration must succeed before anything else. On failure the pass goes
                    // straight to SaveResult with an error text.
                    if (ok)
                    {
                        // now we know whether it is sample transmission or reflection!
                        string yType = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Sample) > 0 ? "%T" : "%R";
                        // The unit text is "%T" when the unit returns sample channel values and
                        // "%R" otherwise. It replaces the "%R" preset on every protocol entry.
                        UpdateInitialProtocolTestData(yType);

                        // dark
                        // white, black
                        // measurement and calculation
                        string profileName = wfc.DataContext.ActiveDeviceProfile;
                        // The white reference is ensured once per pass for all tests. With a
                        // filter changer, the current test block is passed along.
                        ok = TcHardwareDeviceManager.EnsureReference(smu, UILink, ReferenceMeasurementType.SpectralReferenceMeasurementWhiteReference,
                            false, _dataFolder, profileName, out var refWhite,
                            useFilterChanger ? DataContext.GetCurrentTestBlock() : null, null, true, out _);

                        if (ok)
                        {
                            // The loop stops at the first failed cycle measurement (ok becomes
                            // false) or at a declined prompt (break). Tests not started by then
                            // have no SpectraResults, which FillResults counts as an abort reason.
                            for (int t = 0; ok && t < _testCounter; t++)
                            {
                                // Added before measuring so that _results[t] exists for
                                // CalcRelativePower. _isInterpolated decides whether bypass
                                // spectra need resampling.
                                _results.Add(new SpectraResults { _isInterpolated = smu.UseInterpolatedResultWavelengths });

                                // Repositioning is needed only when this test's standard text
                                // differs from the previous one, ignoring case. Identical
                                // consecutive standards keep the sample in place and reuse the
                                // flags from the earlier call.
                                bool assessNextReference = t != 0 && string.Compare(Qv5_std[t], Qv5_std[t - 1],StringComparison.OrdinalIgnoreCase) != 0;

                                if (assessNextReference || !noRetryPossible && t == 0)
                                {
                                    // move to sample position (if required) and show status message
                                    retFwcOut = HandleFilterChangerAndPrepareMessage(wfc, useFilterChanger, t,
                                        false,
                                        out useInternalBlackRef, out useInternalMaxPhot, out useInternalStdRef);
                                    if (retFwcOut == TcTaskResult.Failed)   // seems to be correct; retFwcOut is either TcTaskResult.Failed or TcTaskResult.Unknown
                                    {
                                        // A declined prompt is reported as a user-abort warning
                                        // and ends the test loop.
                                        msgErrWarn = "ActionUserAbort";
                                        errDisplayType = ErrorDisplayType.Warning;
                                        break;
                                    }
                                }

                                // Averages are set for each test because Qv5_averages may differ
                                // between tests. This call also waits 2 s.
                                PrepareMeasurementPara(smu, t);

                                // The flags come from HandleFilterChangerAndPrepareMessage:
                                // useInternalMaxPhot holds its lampOff output and
                                // useInternalStdRef holds its dioShutterClose output.
                                ok = CycleMeasurement(dev, smu, t, useInternalBlackRef, useInternalMaxPhot, useInternalStdRef, out errDisplayType, out msgErrWarn);
                                if (ok)
                                {
                                    // The double-beam series is used only when the unit has a
                                    // bypass channel and does not measure sequentially; otherwise
                                    // results come from the single-beam series.
                                    bool calcDb = TcHardwareDeviceManager.HasBypass(smu) &&
                                                  !TcHardwareDeviceManager.IsSequential(smu);

                                    // results are stored in Test Data tree
                                    CalcResults(t, calcDb, yType);
                                }
                                else
                                {
                                    // measurement aborted
                                    if (errDisplayType == ErrorDisplayType.Warning)
                                        LogWarn(msgErrWarn.Localize());
                                    else
                                        LogError(msgErrWarn.Localize());
                                }
                            }
                        }
                        else    // no reference...
                        {
                            // Falls back to a localized user-abort text when there is no reference
                            // object with details.
                            msgErrWarn = refWhite?.DetailedError ?? "ActionUserAbort".Localize();
                            LogError($"Reference not available for SN{_deviceSerial} ({msgErrWarn})");
                        }
                    }
                    else
                    {
                        // Auto-Exposure failed (CALREFEN error message before)...
                        msgErrWarn = "Automatic Integration Times Determination Failed";
                    }

                    // A retry is allowed only without a filter changer. The message and display
                    // type are passed to the result dialog.
                    rvRes = SaveResult(!useFilterChanger, msgErrWarn, errDisplayType);
                    // From this point on, a retry repositions the sample for the first test.
                    noRetryPossible = false;
                } while (rvRes == TcTaskResult.Retry);

                // In case of using filter changer, the next following task must not change it
                if (useFilterChanger)
                {
                    // Forced to Continue whatever SaveResult returned; in this case SaveResult was
                    // called with retry disallowed.
                    rvRes = TcTaskResult.Continue;
                }

                return rvRes;
            }
            catch (Exception ex)
            {
                // Any exception is logged, shown to the user and turned into AbortAndSummaryPage,
                // and the finally block still runs.
                LogError(ex.Message);
                UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);
                return TcTaskResult.AbortAndSummaryPage;
            }
            finally
            {
                // Runs on every exit path, including the early returns.
                TcHardwareDeviceManager.PopReferences(dev);

                // shutdown if initialized from this test
                if (needsToDeInitDevice) { if (dev.IsInitialized) dev.DeInit(); }
                // The filter changer goes back to its open position on every exit, whether or not
                // it was used.
                TcFilterChangerManager.MoveToOpenPos();  // restore to open pos
            }
        }

        /// <summary>
        /// Clears the per-test measurement series and resets the values of every protocol entry
        /// while keeping the entries, so a retry starts from empty results.
        /// </summary>
        public override void OnResetData()
        {
            base.OnResetData();
            _results.Clear();
            foreach (var testData in _testData)
            {
                TcCenterTaskBase.ResetTestResults(testData);
            }
        }

        #endregion

        #region Auxilliary Functions

        /// <summary>
        /// Returns Failed only when the user declines the prompt, and Unknown otherwise. With a
        /// filter changer, the standard is moved into place and no prompt appears if usages were
        /// produced. Without one, the text "internal black" sets internalBlack, "Lamp off" sets
        /// internalBlack and lampOff, and "Shutter" sets dioShutterClose, all ignoring case. Any
        /// other text leads to a prompt unless the QV03 shortcut applies.
        /// </summary>
        private TcTaskResult HandleFilterChangerAndPrepareMessage(TestCenterWorkflowControllerBase wfc, bool useFilterChanger, int indexStd, bool checkQv03Std,
            out bool internalBlack, out bool lampOff, out bool dioShutterClose)
        {
            // Becomes true when the standard is handled without asking the user.
            bool weissstandard = false;
            internalBlack = false;
            lampOff = false;
            dioShutterClose = false;

            // For "Photometric Noise": Diffuse reflectance in case of using a white std - no other than "white std". Empty sample compartment is a white reference in effect.
            // (a so called closed system approach).
            // Can be extended to setups with density filters or dependent from measurement unit type, if required. 
            // Actually: The "White Standard" measurement is used as the calibration / referencing measurement as well when using a white std.

            // only qv5 is allowed to adjust "Weissstandard" position; because it is the first measurement to be completed
            List<FilterChangerUsage> fwcUsagesStd = Qv5_std[indexStd].FilterChangerPosToUsages(out string msgFwc);
            // With a filter changer the text comparisons are skipped, so all three flags stay
            // false.
            if (useFilterChanger)
            {
                TcFilterChangerManager.MoveFilterChangerTo(TestCenterApplicationController.FilterChangers, fwcUsagesStd);
                // With an empty usage list the standard counts as not handled, so the prompt can
                // still follow.
                if (fwcUsagesStd.Count > 0)
                {
                    string statusMsg = string.IsNullOrWhiteSpace(msgFwc)
                        ? "PrepareMeasurement"
                        : msgFwc;

                    UILink.ShowStatusMessage(statusMsg, false);
                    weissstandard = true;
                }
            }
            else if (String.Compare(msgFwc, "internal black", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                internalBlack = true;
                weissstandard = true;
            }
            else if (String.Compare(msgFwc, "Lamp off", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                internalBlack = true;
                lampOff = true;
                weissstandard = true;
            }
            else if (String.Compare(msgFwc, "Shutter", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                dioShutterClose = true;
                weissstandard = true;
            }

            if (!weissstandard)
            {
                // no change because it was not set or changed in an earlier test
                if (checkQv03Std && wfc.HasPreviousTask)
                {
                    // Only the task directly before this one is checked. The prompt is skipped
                    // when that task is QV03 and its standard text equals this one under
                    // string.CompareTo.
                    if (wfc.GetTaskByCursor(wfc.CurrentTaskCursor - 1) is TcTest_QV03_LongTermStability qv3)
                    {
                        weissstandard = qv3.Qv3_std.CompareTo(msgFwc) == 0;
                    }
                }
            }

            // only show message when a message text is returned. No message when measured via FilterChanger
            if (!weissstandard && UILink.ShowUserMessage("PrepareMeasurement", msgFwc, UserMessageType.Ok) != ButtonResult.ButtonOk)
            {
                // The first call in ExecuteOperations returns this Failed directly; later calls
                // end the test loop with a warning.
                return TcTaskResult.Failed;
            }

            return TcTaskResult.Unknown;
        }

        /// <summary>
        /// FillResults copies the deviations into the protocol entries. All entries of all tests
        /// are then gathered into one "All" TestData for ShowAndSaveResult, which is told the run
        /// succeeded only when no abort reason was found.
        /// </summary>
        private TcTaskResult SaveResult(bool allowRetry,
            string errorLocString = null,
            ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
        {
            var qdsInterface = TcQualityDataStore as TcQualityDataStore;

            // True when there is no data store or no measured results, or when any test lacks
            // results or reports Incomplete status.
            bool hadAbortReason = FillResults(qdsInterface);
            var qv03TestData = new TestData("All", "Complete results");
            _testData.ForEach(testData =>
            {
                testData.TestResultsList.ForEach(testResult =>
                {
                    qv03TestData.TestResultsList.Add(testResult);
                });
            });

            return ShowAndSaveResult(qdsInterface, qv03TestData, !hadAbortReason, UILink, false, allowRetry, errorLocString, errorDisplayType);
        }

        /// <summary>
        /// Builds one protocol entry per test, with one DoubleTestResult for each limit wavelength.
        /// Each value must stay below the curve's maximum, is shown with its decimal places and is
        /// labelled with the standard text and averages, with a parameter such as "at 400 nm".
        /// Value stays null until FillResults fills it.
        /// </summary>
        private ITestData InitProtocolTestData(string key, int test)
        {
            ITestData newTestData = new TestData { Name = key, Identifier = DatabaseIdentifier};

            TestLimit limit = _testLimits[test];
            // Only the text output of the conversion is used here.
            _ = Qv5_std[test].FilterChangerPosToUsages(out string stdName);
            uint avg = Qv5_averages[test];
            _ = Qv5_cycles[test];
            // The entry count follows the trimmed LimitX. Position i + 1 in the identifier matches
            // index i of _resultDeviation later.
            for (int i = 0; i < limit._x.Length; i++)
            {
                string id = string.Format(_resultIdMask, test + 1, i + 1);
                DoubleTestResult newTestResult = new DoubleTestResult
                {
                    Identifier = id,
                    Name = $"{stdName} | {avg} avg",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = limit._precision[i],
                    Nominal = limit._y[i],
                    Parameter = $"at {limit._x[i].ToString("F0", CultureInfo.InvariantCulture)} nm",
                    Value = null,
                    Unit = $"%R"
                };

                newTestData.TestResultsList.Add(newTestResult);
            }
            return newTestData;
        }

        /// <summary>
        /// Runs after auto integration, once the transmission or reflection type is known. Each
        /// entry is looked up by identifier inside its test's TestData; entries that are not found
        /// are skipped.
        /// </summary>
        private void UpdateInitialProtocolTestData(string yType)
        {
            TcQualityDataStore qds = TcQualityDataStore as TcQualityDataStore;

            for (int t = 0; t < _testCounter; t++)
            {
                ITestData testData = _testData[t];
                TestLimit limit = _testLimits[t];

                for (int i = 0; i < (limit._x?.Length ?? 0); i++)
                {
                    string id = string.Format(_resultIdMask, t + 1, i + 1);
                    {
                        if (qds.GetTestResultByIdentifier(id, testData) is DoubleTestResult testResult) testResult.Unit = yType;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, meaning an abort reason, when there is no data store, no results, or any
        /// test reports an abort reason. Every test is filled; the loop does not stop at the first
        /// failure.
        /// </summary>
        private bool FillResults(TcQualityDataStore qds)
        {
            if (qds is null) return true;
            // An empty _results list, for example after failed auto integration, counts as an
            // abort reason.
            if ((_results?.Count ?? 0) <= 0) return true;

            bool hadAbortReason = false;
            for (int t = 0; t < _testCounter; t++)
            {
                if (FillResults(qds, _testData, _results, _testLimits, t))
                    hadAbortReason = true;
            }

            return hadAbortReason;
        }

        /// <summary>
        /// A test index without a SpectraResults entry counts as aborted. Values are matched by
        /// position, so the i-th deviation goes to identifier "..._act{i+1}", and a null
        /// _resultDeviation writes nothing. The result is true when the entry's status is
        /// Incomplete after writing.
        /// </summary>
        private bool FillResults(TcQualityDataStore qds, List<ITestData> listTestData, List<SpectraResults> listResults, TestLimit[] testLimits, int test)
        {
            if (test >= listResults.Count) return true;

            ITestData testData = listTestData[test];
            SpectraResults results = listResults[test];
            int len = results._resultDeviation?.Length ?? 0;
            for (int i = 0; i < len; i++)
            {
                string id = string.Format(_resultIdMask, test + 1, i + 1);
                {
                    if (qds.GetTestResultByIdentifier(id, testData) is DoubleTestResult testResult) testResult.Value = results._resultDeviation[i];
                }
            }

            return testData.Status == TestStatus.Incomplete;
        }
        #endregion

        #region Measurement

        /// <summary>
        /// SMU execution attributes etc.
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        private ISpectralMeasurementUnit PrepareExecutionAttributes(CALREFEN.Driver.ISpectrometerDevice dev)
        {
            // Only the first measurement unit of the device is used.
            ISpectralMeasurementUnit smu = dev?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;

            _deviceSerial = SerialNumberModel.GetValueMinLength6(smu.DeviceSerial);
            // Developer tasks pass the serial to GetHwDeviceDependentResultDir; other tasks pass
            // null.
            _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);
            _dictSpectraFiles.Clear();
            _dictNumericResults.Clear();
            _results.Clear();

            return smu;
        }

        /// <summary>
        /// Configures the unit for count-based sample measurement with the listed compensations and
        /// the test's average count. Nothing changes when the parameters are not a
        /// SpectralUnitParameter. The parameters are written back and applied before the status
        /// message is shown.
        /// </summary>
        private void PrepareMeasurementPara(ISpectralMeasurementUnit smu, int index)
        {
            if (smu.GetUnitParameter() is SpectralUnitParameter uP)
            {
                uP.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                uP.ResultMode = ModuleResultFlags.Counts;
                uP.ResultModeForReferences = ModuleResultFlags.Counts;
                uP.Compensations = ModuleCompensationFlags.Nonlinearity | ModuleCompensationFlags.InternalDetectorTemperature
                                               | ModuleCompensationFlags.NettoSignal | ModuleCompensationFlags.ExternalInfluence
                                               | ModuleCompensationFlags.None;

                for (int j = 0; j < uP.ModuleParameters.Count; j++)
                {
                    // Every module gets the same average count.
                    uP.ModuleParameters[j].Average.Value = Qv5_averages[index];
                }

                smu.SetUnitParameter(uP);
                smu.ApplyParameter();

                ShowMeasParaAsStatusMessage(smu, true);

                // A fixed 2 s pause after applying the parameters; it blocks the calling thread.
                System.Threading.Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Runs one cycle: it refreshes the internal references when due, reads one sample scan,
        /// and saves and evaluates it. It returns the lamp stabilization result, which
        /// CycleMeasurement discards. abort becomes true when SaveResults rejects the cycle.
        /// </summary>
        private int SingleMeasurement(DeviceSpectrometer dev, ISpectralMeasurementUnit smu, int cycle, int index, bool saveInMemory, out DateTime cycleTime, bool internalBlack, bool lampOff, bool dioShutterClose,
            out bool abort, out string msgErrWarn)
        {
            ChannelScan rDark = null;    // the refWhite, or the refWhite and refBypass together have to be reset after PushReferences...
            ChannelScan rMaxI = null;
            // ReferencesPush() is already done in EnsureReferences. EnsureReferences is always executed but does not necessarily measure by itself.
            // This might result in undefined internal settings.

            bool refValidsForCalc = Qv5_cycleRef[index] > 0;
            // Stays true on cycles without a reference refresh, so bypass spectra are saved and
            // checked on those cycles.
            bool refValidsForMeas = true;

            // internal references
            if (!refValidsForCalc || (refValidsForCalc && cycle % Qv5_cycleRef[index] == 0))
            {
                // With cycleRef 0 this runs every cycle; with 5 it runs on cycles 0, 5, 10 and so
                // on.
                UpdateInternalRef(smu, refValidsForCalc, out rDark, out rMaxI, out var unforcedDark);
                // After an unforced dark measurement, the manual settings for internal black, lamp
                // off or shutter are applied again. These are the same settings CycleMeasurement
                // applies before its loop.
                if (unforcedDark)
                {
                    if(!refValidsForCalc)
                        LogInfo("Unforced dark measurement executed");
                    if (internalBlack)
                    {
                        TcHardwareDeviceManager.MuxManualMoveForSampleAnalogTo(smu, SpectralOperationBehavior.VirtualMeasurement, true);
                    }
                    if (lampOff)
                    {
                        TcHardwareDeviceManager.LampManualSwitch(smu, false, true);
                    }
                    if (dioShutterClose)
                    {
                        TcHardwareDeviceManager.DigOutManualWrite(dev, 0, true);
                    }
                }

                // On a refresh cycle, bypass data are kept only when references are periodic or
                // the unit is not sequential.
                refValidsForMeas = refValidsForCalc || (!smu.IsSequential());
            }

            // first measurement cycle
            smu.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
            smu.ApplyParameter();
            // Taken before lamp stabilization and the read. It becomes the spectrum timestamp and
            // the basis for the cycle times.
            cycleTime = DateTime.Now;
            int wupt = TcHardwareDeviceManager.EnsureRequiredLampStabilizationTime(smu, UILink, false);
            // One scan per cycle, averaged as set in PrepareMeasurementPara.
            ChannelScan cScan = smu.Read();

            // A rejected cycle, with the maximum signal exceeded, turns into abort.
            abort = !SaveResults(cycle, rDark, rMaxI, cScan, cycleTime, index, saveInMemory, out msgErrWarn, refValidsForMeas);
            return wupt;
        }

        /// <summary>
        /// Runs the cycle schedule for one test. After the warm-up, a measurement is due every
        /// effective cycle time as measured by a stopwatch. Between measurements the loop polls
        /// every 200 ms and updates the progress text on each pass. Returns false on user abort or
        /// a rejected cycle, with msgErrWarn and errDisplayType set to match.
        /// </summary>
        private bool CycleMeasurement(DeviceSpectrometer dev, ISpectralMeasurementUnit smu, int index, bool internalBlack, bool lampOff, bool dioShutterClose,
            out ErrorDisplayType errDisplayType, out string msgErrWarn)
        {
            // The Warning preset covers a user abort; a rejected cycle switches it to Error.
            errDisplayType = ErrorDisplayType.Warning;
            msgErrWarn = null;

            // calculate cycle time
            uint cycCount = Qv5_cycles[index];
            // The measurement duration plus 20 ms, divided by 1000 below to give seconds.
            var cycLen = smu.MeasurementDurationMs + 20;                    // time reserved for backlight
            cycLen /= 1000;                                                 // ms to s
            // A cycle cannot be shorter than one measurement. A spec cycle time of 0 uses the
            // measurement time; 10 s with a 2 s measurement uses 10 s.
            double effCycTime = (cycLen > Qv5_cycletimeSeconds[index]) ? cycLen : Qv5_cycletimeSeconds[index];

            int cycle = 0;
            double cycSec = effCycTime;
            var wuptRunningTime = TimeSpan.FromSeconds(Qv5_wuptSeconds[index]);
            
            // Estimated total time is the warm-up plus (cycles − 1) spacings, for example 5 s + 99
            // × 2 s = 203 s for 100 cycles.
            TimeSpan cycTimeSpan = wuptRunningTime + TimeSpan.FromSeconds((cycCount - 1) * effCycTime);
            TimeSpan cycTime = TimeSpan.FromSeconds(cycSec);        // time per individual measurement cycle
            string strWupt = "WarmUpTime".Localize();
            bool userAbort = false;

            bool firstCall = true;
            Stopwatch watch = new ();
            watch.Start();
            // Stopwatch time at which the next measurement is due. It starts after the warm-up and
            // advances by one cycle time per measurement.
            TimeSpan cycRemWpDone = watch.Elapsed + wuptRunningTime;
            // Estimated finish time shown in the progress text. It is pushed later by any delay
            // tU.
            DateTime cycTimeInt = DateTime.Now + cycTimeSpan;
            string stdAct = string.Empty;
            const string pQ = @"RemainingTimeDisplay{0}{1}{2}{3}{4}";
            // Spacings of 60 s or less keep spectra in memory and switch the default beam to lamp
            // off for the run. Longer spacings append each cycle to its file right away.
            bool useBB = Qv5_cycletimeSeconds[index] <= 60;
            MeasuringBeamState orgMba = smu.DefaultMeasuringBeamState;
            if (useBB)
            {
                // switch off to avoid the need of an additional 5s delay for cycle
                smu.DefaultMeasuringBeamState = MeasuringBeamState.LampOff;
            }

            // Per-test file bookkeeping starts empty, so SaveSpectraInFiles creates new files for
            // this test.
            _dictSpectrumPersistence.Clear();
            _dictNumericResults.Clear();
            _dictSpectraFiles.Clear();
            try
            {
                // The manual states are set once before the loop. SingleMeasurement re-applies
                // them after unforced dark measurements, and the finally block resets them.
                if (internalBlack)
                {
                    TcHardwareDeviceManager.MuxManualMoveForSampleAnalogTo(smu, SpectralOperationBehavior.VirtualMeasurement, true);
                }
                if (lampOff)
                {
                    TcHardwareDeviceManager.LampManualSwitch(smu, false, true);
                }
                if (dioShutterClose)
                {
                    TcHardwareDeviceManager.DigOutManualWrite(dev, (byte)(0), true);
                }
                do
                {
                    // Progress in percent after this pass; cycle 49 of 100 shows 50 %.
                    double progress = 100 * (cycle + 1);
                    progress /= cycCount;

                    TimeSpan t0 = watch.Elapsed;
                    // How far the loop is behind schedule; this is zero while waiting.
                    TimeSpan tU = t0 > cycRemWpDone ? t0 - cycRemWpDone : TimeSpan.FromSeconds(0);
                    string[] progressTextParts =
                    {
                        $"{cycTimeInt + tU:HH:mm}"
                    };
                    // Remaining time is the schedule left after the next due point plus the wait
                    // until that point. Example: a 203 s total, next due at 7 s and 6 s elapsed
                    // give 196 + 1 = 197 s.
                    TimeSpan r = cycTimeSpan - cycRemWpDone;
                    if (cycRemWpDone > t0) r += cycRemWpDone - t0;
                    // Hours are folded into minutes, so long runs show 125 minutes rather than
                    // wrapping at 60.
                    string[] strTxtReplace =
                    {
                        $"{(r.Hours * 60) + r.Minutes:D2}", $"{r.Seconds:D2}", cycle.ToString(), cycCount.ToString(), strWupt
                    };
                    //************** IMPORTANT LINES **************
                    //** This command simply updates the text in the progress bar
                    userAbort = !UILink.ShowProgressMessage(pQ, progress, firstCall, stdAct, 30, true, strTxtReplace, progressTextParts);
                    firstCall = false;
                    if (!userAbort)
                    {
                        // first cycle could be initial cycle which is only used to extend the warm-up time
                        // "ActionControlTimeStability" first cycle --> wait until wupt has passed
                        // "ActionControlStabilityFromCycle" > 1 : t0 > cycRemWpDone && cycle == 0 ---> next cycle
                        if (t0 >= cycRemWpDone)
                        {
                            // The label stays "WarmUpTime" only while the elapsed time is below
                            // the warm-up time; after that it is "PhotometricNoise".
                            strWupt = ((t0 < wuptRunningTime) ? "WarmUpTime" : "PhotometricNoise").Localize();  // adapt warm up time text, measurement duration text

                            // useBB is also passed as the flag for in-memory saving.
                            _ = SingleMeasurement(dev, smu, cycle, index, useBB, out _, internalBlack, lampOff, dioShutterClose, out userAbort, out msgErrWarn);
                            if (userAbort)
                                errDisplayType = ErrorDisplayType.Error;
                            // The next due point moves by a fixed step from the previous due
                            // point, not from now. A late cycle is therefore followed by catch-up
                            // cycles without waiting.
                            cycle++;
                            //***** Giving progress bar new time

                            cycRemWpDone += cycTime;
                        }
                        else
                        {
                            // Polling keeps the progress display and the abort check responsive
                            // until the next due point.
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    else
                    {
                        // A user abort from the progress dialog counts as a warning, unlike a
                        // rejected cycle.
                        errDisplayType = ErrorDisplayType.Warning;
                        msgErrWarn = "ActionUserAbort";
                    }
                } while (!userAbort && (cycle < cycCount));
                watch.Stop();
            }
            finally
            {
                // at the end: restore state (beam is turned on again)
                bool measBeamIsOn = orgMba == MeasuringBeamState.LampOn;
                // Runs whatever ended the loop, exceptions included. The behaviour used to release
                // the manual mux and lamp states depends on whether the beam was on before the
                // run.
                SpectralOperationBehavior soB = measBeamIsOn ? SpectralOperationBehavior.VirtualMeasurement : SpectralOperationBehavior.SampleMeasurementBehaviour;
                if (internalBlack)
                {
                    TcHardwareDeviceManager.MuxManualMoveForSampleAnalogTo(smu, soB, false);
                    TcHardwareDeviceManager.MuxManualMoveReset(smu);
                }
                if (lampOff)
                {
                    TcHardwareDeviceManager.LampManualSwitchForSampleAnalogTo(smu, soB, false);
                    TcHardwareDeviceManager.LampManualSwitchReset(smu);
                }
                if (dioShutterClose)
                {
                    TcHardwareDeviceManager.DigOutManualReset(dev);
                }
                // The default beam state is restored only if it was changed, and AntiSolarization
                // is called when it goes back to lamp on.
                if (smu.DefaultMeasuringBeamState != orgMba)
                {
                    smu.DefaultMeasuringBeamState = orgMba;
                    if (measBeamIsOn)
                    {
                        smu.AntiSolarization();
                    }
                }
            }

            // write spectra data in files
            if (useBB)
            {
                // set msg
                string op = "ActionResultSaveAsFile";
                // In-memory spectra are written file by file after the loop, also after a user
                // abort, so the cycles measured before the abort are kept.
                UILink.ShowStatusMessage(op, true);

                foreach (var item in _dictSpectrumPersistence)
                {
                    var sAppend = item.Key;
                    var spectra = item.Value;

                    sAppend.WriteAtOnce(spectra, true);
                }
                _dictSpectrumPersistence.Clear();

            }
            _dictNumericResults.Clear();
            _dictSpectraFiles.Clear();
            return !userAbort;
        }

        /// <summary>
        /// Saves the dark, internal maximum and sample spectra of one cycle, then checks the sample
        /// maximum against the limit and adds the cycle to the series. When the limit is exceeded
        /// it returns false without adding the cycle to the statistics, although its spectra are
        /// already saved.
        /// </summary>
        private bool SaveResults(int cycle, ChannelScan darkCh, ChannelScan internMaxCh, ChannelScan sampleCh, DateTime cycleTime, int index, bool saveInMemory, out string msgErrWarn, bool saveBypass)
        {
            // A null channel scan, on a cycle without a reference refresh, gives a null array,
            // which SaveSpectraInFiles ignores.
            Spectrum[] darkSpecs = darkCh?.GetSpectralChannelDataArray().Select(x => x.Data).ToArray();

            SaveSpectraInFiles(cycle, SpectralOperationBehavior.VirtualMeasurement, darkSpecs, cycleTime, index, saveInMemory, saveBypass);

            Spectrum[] internMaxSpecs = internMaxCh?.GetSpectralChannelDataArray().Select(x => x.Data).ToArray();
            SaveSpectraInFiles(cycle, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, internMaxSpecs, cycleTime, index, saveInMemory, saveBypass);

            Spectrum[] sampleSpecs = sampleCh?.GetSpectralChannelDataArray().Select(x => x.Data).ToArray();
            SaveSpectraInFiles(cycle, SpectralOperationBehavior.SampleMeasurementBehaviour, sampleSpecs, cycleTime, index, saveInMemory, saveBypass);

            double maxSigLim = Qv5_maxSignal[index];
            // Bypass spectra count only when saveBypass is set. A sample maximum of 16000 against
            // a limit of 15555 fails.
            double maxSignal = sampleSpecs?.Where(x => x.ExtendedInfo.SourceType != SpectralMeasurementChannelType.Bypass || saveBypass).Max(x => x.Max) ?? 0.0;
            if (maxSignal > maxSigLim)
            {
                msgErrWarn = string.Format(CultureInfo.InvariantCulture, "MaxSignalExceeded{0}{1}{2}".Localize(), Qv5_std[index], maxSignal, maxSigLim);
                return false;
            }

            // calculate noise and results i pct relative to cycle specified of spec-block
            CalcRelativePower(cycle, sampleSpecs, cycleTime, index);

            msgErrWarn = null;
            return true;
        }

        /// <summary>
        /// Groups spectra into files by module serials, dark or sample, bypass or measurement, and
        /// raw or processed; internal maximum spectra are not saved. Example: modules with serials
        /// A1 and B2 and a dark raw sample spectrum give the key "A1_B2_dark_meas_raw" and a file
        /// ending "_PhotoNoise_T1_dark_meas_raw_A1_B2.sdat" in the result folder.
        /// </summary>
        private void SaveSpectraInFiles(int cycle, SpectralOperationBehavior opBeh, Spectrum[] spectra, DateTime cycleTime, int index, bool saveInMemory, bool saveBypass)
        {
            if (spectra is null || spectra.Length == 0) return;

            {
                if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern) return;   // no need to save...
                foreach (var spec in spectra)
                {
                    SpectrumInformation specInfo = spec.ExtendedInfo;
                    // Bypass spectra are skipped unless saveBypass is set.
                    if (saveBypass || specInfo.SourceType != SpectralMeasurementChannelType.Bypass)
                    {
                        // The cycle timestamp is set on the spectrum object itself.
                        spec.TimeStamp = cycleTime;
                        string idSer = string.Join("_", specInfo.ListMetaInfoModule.Select(x => x.SerialNumber));
                        string rawExt = specInfo.ExecutionStep.IsModuleSpecific() ? "_raw" : "";
                        string srcExt = specInfo.SourceType == SpectralMeasurementChannelType.Bypass ? "_byp" : "_meas";
                        string darkExt = opBeh == SpectralOperationBehavior.VirtualMeasurement ? "_dark" : "";

                        string ext = idSer + darkExt + srcExt + rawExt;
                        // A file is created on first use within a test. Its name prefix comes from
                        // the cycle time of the first spectrum written to it.
                        if (!_dictSpectraFiles.TryGetValue(ext, out SerialAspectFilePersistence sAppend))
                        {
                            string dtPref = GetResultFilenameNamePrefix(cycleTime);
                            string fN = $@"{_dataFolder}\{dtPref}_PhotoNoise_T{index + 1}{darkExt}{srcExt}{rawExt}_{idSer}.sdat";
                            sAppend = new SerialAspectFilePersistence { Filename = fN };
                            _dictSpectraFiles.Add(ext, sAppend);
                        }

                        var metaSpec = new MetaDataSpectrum(spec);
                        Qv5_std[index].FilterChangerPosToUsages(out string stdName);
                        metaSpec.MetaDataBase.InfoShort = $"{stdName} | {Qv5_averages[index]} averages | {Qv5_cycles[index]} scans";
                        // In-memory spectra are collected per file object; otherwise they are
                        // appended at once, with the flag false only for cycle 0.
                        if (saveInMemory)
                        {
                            if (!_dictSpectrumPersistence.ContainsKey(sAppend))
                            {
                                _dictSpectrumPersistence.Add(sAppend, new MetaDataSpectrumCollection());
                            }
                            _dictSpectrumPersistence[sAppend].Add(metaSpec);
                        }
                        else
                        {
                            sAppend.Append(metaSpec, cycle != 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one cycle to the test's series. The single-beam list gets the sample spectrum, and
        /// when a bypass spectrum exists the double-beam list gets sample divided by bypass at each
        /// point. Module-specific spectra are ignored, and when several combined spectra of one
        /// kind exist, the last one is used.
        /// </summary>
        private void CalcRelativePower(int cycle, Spectrum[] spectra, DateTime cycleTime, int index)
        {
            double[] specRefS = null;
            double[] specRefB = null;

            SpectraResults results = _results[index];
            foreach (var spec in spectra)
            {
                if (!spec.ExtendedInfo.ExecutionStep.IsModuleSpecific())
                {
                    // The series are empty only on the first cycle. The wavelength axes and the
                    // start time are taken then and kept for the whole test.
                    if (results._relativePowerSb.Count == 0)
                    {
                        if (spec.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Bypass)
                        {
                            results._xBypass = spec.WavelengthArray.GetLine(0);
                        }
                        else
                        {
                            results._xSample = spec.WavelengthArray.GetLine(0);
                        }
                        results._startTime = cycleTime;
                    }

                    if (spec.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Bypass)
                    {
                        specRefB = spec.GetLine(0);  // bypass spectra if both available
                    }
                    else
                    {
                        specRefS = spec.GetLine(0);  // sample spectra for direct calc or white refcet
                    }
                }
            }
            // Added even when the cycle delivered no combined sample spectrum, in which case the
            // entry is null.
            results._relativePowerSb.Add(specRefS);

            if (specRefB != null)
            {
                // The bypass spectrum is resampled onto the sample wavelengths by cubic
                // interpolation unless the unit already delivers interpolated wavelengths.
                double[] b = results._isInterpolated
                    ? specRefB
                    : AdaptSpectrumToTargetLambdas.CalculateCubic(specRefB, results._xBypass, results._xSample);

                // Ratio at each point, so 12000 counts in the sample over 10000 in the bypass
                // gives 1.2.
                double[] dbPow = new double[specRefS.Length];
                for (int k = 0; k < specRefS.Length; k++)
                    dbPow[k] = specRefS[k] / b[k];

                results._relativePowerDb.Add(dbPow);
            }

            // Seconds since the first cycle, which is 0 for the first one. These times become the
            // z values in the RSD file.
            results._cycleTimesInSec.Add((cycleTime - results._startTime).TotalSeconds);
        }

        /// <summary>
        /// Expresses every spectrum as a percentage of a mean spectrum, point by point. The mean
        /// comes from listRef (another test's cycles) when it is given, and from listY otherwise.
        /// Example: reference values 98, 100 and 102 at one point give a mean of 100, and a value
        /// of 102 becomes 102 %. Returns null for an empty list, and clones the inputs so the
        /// stored series stay unchanged.
        /// </summary>
        private static List<double[]> CalcNormalizedValuesInPercent(List<double[]> listY, int valueCount, List<double[]> listRef)
        {
            int cnt = listY.Count;
            if (cnt == 0) return null;

            List<double[]> allSpectra = new ();
            for (int i = 0; i < cnt; i++)
            {
                double[] ctl = (double[])listY[i].Clone();
                allSpectra.Add(ctl);
            }

            // mean spectrum
            double[] specMean = new double[valueCount];
            List<double[]> refY = listRef ?? listY;
            // Dividing the sum by count × 100 gives mean/100 in one step, so the later division
            // yields a percentage.
            double cons = refY.Count * 100.0;
            for (int i = 0; i < valueCount; i++)
            {
                for (int k = 0; k < refY.Count; k++)
                {
                    specMean[i] += refY[k][i];
                }

                specMean[i] /= cons;
            }

            // percent
            foreach (var values in allSpectra)
            {
                for (int i = 0; i < valueCount; i++)
                {
                    values[i] /= specMean[i];
                }
            }

            return allSpectra;
        }

        /// <summary>
        /// Computes the sample standard deviation per point from running sums: Q = |Σv² − (Σv)²/n|
        /// / (n − 1). Example 98, 100, 102: Σv = 300 and Σv² = 30008, so Q = (30008 − 30000)/2 = 4
        /// and the result is 2. Abs absorbs small negative differences from rounding, and a Q of
        /// 1e-20 or less gives 0. With one cycle Q is 0/0, which is NaN; NaN fails the comparison,
        /// so the result is 0.
        /// </summary>
        private static double[] CalcStdDeviation(List<double[]> src, int valueCount)
        {
            if (src is null || src.Count == 0)
                return null;

            double[] noise = new double[valueCount];
            int cnt = src.Count;
            for (int k = 0; k < valueCount; k++)
            {
                double s = 0;
                double s2 = 0;
                for (int i = 0; i < cnt; i++)
                {
                    double v = src[i][k];
                    s += v;
                    s2 += v * v;
                }

                double Q = Math.Abs(s2 - s * s / cnt);
                Q /= cnt - 1;
                noise[k] = Q > 1e-20 ? Math.Sqrt(Q) : 0;
            }
            return noise;
        }

        /// <summary>
        /// Computes the noise of one test as RSD in percent: single-beam always, and double-beam
        /// when calcDb is set. Each series is saved as a file. The double-beam result, or the
        /// single-beam one when there is none, is linearly interpolated to the limit wavelengths
        /// and stored as _resultDeviation. Does nothing when no SpectraResults exists for the
        /// index.
        /// </summary>
        private void CalcResults(int index, bool calcDb, string yType)
        {
            if (index < _results.Count)
            {
                SpectraResults res = _results[index];
                // A reference is taken only from an earlier test. With Qv5_ref {0, 1, 0}, the
                // second test is normalized on the mean of the first test's cycles, and the others
                // on their own.
                SpectraResults refRes = Qv5_ref[index] > 0 && Qv5_ref[index] <= index ? _results[Qv5_ref[index] - 1] : null;

                // The sample axis sets the point count for both series, since the bypass was
                // resampled onto it.
                int len = res._xSample.Length;
                string op = $"ActionResultCalculation{{0}}";
                string[] strReplace = { "SB" };

                UILink.ShowStatusMessage(op, true, strReplace);

                double[] rsdSb = CalcStdDeviation(CalcNormalizedValuesInPercent(res._relativePowerSb, len, refRes?._relativePowerSb), len);

                // save as file
                op = "ActionResultSaveAsFile";
                UILink.ShowStatusMessage(op, true, strReplace);
                SaveCyclesInFile(rsdSb is null ? null : new List<double[]>{rsdSb }, "SB", "", "", yType, index);
                double[] rsdDb = null;
                if (calcDb)
                {
                    op = $"ActionResultCalculation{{0}}";
                    strReplace = new[] { "DB" };
                    UILink.ShowStatusMessage(op, true, strReplace);

                    rsdDb = CalcStdDeviation(CalcNormalizedValuesInPercent(res._relativePowerDb, len, refRes?._relativePowerDb), len);

                    op = "ActionResultSaveAsFile";
                    UILink.ShowStatusMessage(op, true, strReplace);

                    SaveCyclesInFile(rsdDb is null ? null : new List<double[]>{rsdDb }, "DB", "", "", yType, index);
                }

                op = $"ActionResultCalculation{{0}}";
                strReplace = new[] { (index + 1).ToString() };
                UILink.ShowStatusMessage(op, true, strReplace);

                double[] limX = _testLimits[index]._x;
                // With LimitX {400, 700}, the values are read off the RSD curve at 400 and 700 nm.
                res._resultDeviation = AdaptSpectrumToTargetLambdas.CalculateLinear(rsdDb ?? rsdSb, res._xSample, limX);
            }
        }

        // save cycles individually to file
        private void SaveCyclesInFile(List<double[]> values, string appendix, string infoShort, string infoLong, string yType, int index)
        {
            // Writes each array as one spectrum over the sample axis, with the cycle time of the
            // same index as its z value. CalcResults passes a single RSD curve, which therefore
            // gets the first cycle's time of 0 s. Returns without writing for a null or empty list
            // or a null first entry.
            if (values is null || values.Count == 0) return;
            if (values.FirstOrDefault() is null) return;

            var results = _results[index];
            SpectralMetaDataBase metaData = new SpectralMetaDataBase()
            {
                SerialNumber = _deviceSerial,
                Origin = "TestCenter V" + App.ApplicationInfo.FullVersion,
                XType = "nm",
                YType = yType,
                ZType = "sec",
                TimeStamp = results._startTime,
                InfoShort = infoShort,
                InfoLong = infoLong
            };
            AspectFilePersistence sAppend = new AspectFilePersistence();

            MetaDataSpectrumCollection metaSpectra = new ();
            for (int i = 0; i < values.Count; i++)
            {
                var ms = new MetaDataSpectrum(new Spectrum(values[i], results._xSample, results._startTime), metaData,
                    results._cycleTimesInSec[i]);
                Qv5_std[index].FilterChangerPosToUsages(out string stdName);
                ms.MetaDataBase.InfoShort =
                    $"{stdName} | {Qv5_averages[index]} averages | {Qv5_cycles[index]} scans";
                metaSpectra.Add(ms);
            }

            string dtPref = GetResultFilenameNamePrefix(results._startTime);
            // The name ends with "_PhotoNoise_T2_DB_rsd.dat" for the double-beam result of test 2,
            // and its prefix comes from the test's start time.
            string fN = $@"{_dataFolder}\{dtPref}_PhotoNoise_T{index + 1}_{appendix}_rsd.dat";
            sAppend.Filename = fN;
            sAppend.Write(metaSpectra, false);
        }

        private class NumericResults
        {
            public string _fileName;
            public SpectralMetaDataBase _metaInfo = new SpectralMetaDataBase();
            public List<double> _x = new List<double>();
            public List<double> _y = new List<double>();
        }

        /// <summary>
        /// Measurement series of one test: wavelength axes and start time from the first cycle, one
        /// single-beam array per cycle, one double-beam array per cycle when a bypass exists, and
        /// each cycle's time in seconds.
        /// </summary>
        private class SpectraResults
        {
            public double[] _xSample;
            public double[] _xBypass;
            /// <summary>
            /// True when the unit delivers results on interpolated wavelengths, in which case
            /// bypass spectra need no resampling.
            /// </summary>
            public bool _isInterpolated;

            public DateTime _startTime;

            public List<double[]> _relativePowerSb = new ();
            public List<double[]> _relativePowerDb = new ();

            public List<double> _cycleTimesInSec = new ();
            /// <summary>
            /// Null until CalcResults runs; while it is null, FillResults writes nothing for the
            /// test.
            /// </summary>
            public double[] _resultDeviation;
        }

        #endregion
    }
}
