/*
 * Runs the spectral sensitivity test TC-QV.02 on a spectrometer device. It initializes the
 * hardware if needed, sets the measurement parameters and takes references through the hardware
 * device manager. From these it derives, per module, the integration time, the dark-signal maximum
 * and the normalized relative-signal minimum for the sample channel and, if present, the bypass
 * channel. When the unit offers absolute operation, it takes two extra dark readings to compute a
 * black rate in cts/ms and ratios of internal white or black to the external white signal rate.
 * Protocol entries are built from the spec limits before the run, results are collected in shared
 * result arrays during it, and FillResults copies them into the quality data store by identifier.
 * PrepareExecutionAttributes must run before any result array or per-module wavelength range is
 * used, because it reads the module count from the device.
 */
using CALREFEN.Common.Utility;
using SpectralMeasurementReference = CALREFEN.Driver.Spectrometer.ReferenceBufferIndex;
using Newtonsoft.Json.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Extensions;
using CALREFEN.Referencing;
using CALREFEN.UI;
using CALREFEN.UI.WPF.Graph;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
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

namespace Tool.TestCenter.Workflow.SpectralTests;

#pragma warning disable IDE0060
/// <summary>
/// Test task registered under the task name TC-QV.02; ExecuteOperations drives the measurement, and
/// TryGetProtocolInitialTestData builds the protocol entries without hardware.
/// </summary>
[TaskName("TC-QV.02")]
// TC-QV.02 Spectral sensitivity
internal class TcTest_QV02_SpectralSensitivity : TcTaskRegistrar
{
    // global parameters
    #region global data
	private const string TestDescription = "Spectral Sensitivity"; // global name of the test (doesn't need to correspond with CurrentTaskName!)

    // all reference standards
    private const string _stdInternalWhite = "Internal white";
    /// <summary>
    /// The two reference names accepted in RatioStd; HandleRatioResults matches each ratio entry
    /// against these strings to pick the numerator spectrum.
    /// </summary>
    private const string _stdInternalBlack = "Internal black";
    /// <summary>
    /// Row indices shared by the 2D result arrays and the outer index of arrDark/arrMaxRef: row 0
    /// holds sample-channel values, row 1 bypass-channel values.
    /// </summary>
    private const int _indexSample = 0;
    private const int _indexBypass = 1;
    
    // result data
	private double?[,] _resultIntegTimeMs;
    /// <summary>
    /// Results stay nullable so that a value never measured in this pass is written to the protocol
    /// as empty rather than 0; the 2D arrays are [sample/bypass, module].
    /// </summary>
    private double?[,] _resultDarkSignalMax;
    private double?[,] _resultRelativeSignal;
    private double?[] _resultBlackRate;
    private double?[] _resultRatioMin;
    private double?[] _resultRatioMax;

	// local data
	private string  _dataFolder;
    /// <summary>
    /// Device serial padded to a minimum length, used in log messages, result file metadata and,
    /// for developer tasks, the result folder.
    /// </summary>
    private string  _deviceSerial;
    private bool _supportsBypass;
	/// <summary>
	/// Per-module wavelength windows that ShrinkY uses to restrict each module's spectrum before
	/// taking min or max; they are null until DetermineStartEndWaveForModule has run with a known
	/// module count.
	/// </summary>
	private double[] _startWave;
	private double[] _endWave;
    private bool _supportsReflection;
	#endregion // data
	
    #region global parameters not for each module
	/// <summary>
	/// Spec parameters from the "param" table apply to the whole unit rather than to one module.
	/// </summary>
	[TestSpecParam(Name = "Unit", Table = "param")]
	public string Unit { get; set; }

	/// <summary>
	/// Averaging count written into every module's parameters by PrepareMeasurementPara before
	/// references are taken.
	/// </summary>
	[TestSpecParam(Name = "Average", Table = "param", DeveloperTestValue = "10")]
	public uint Q2_average { get; set; }

	/// <summary>
	/// Global wavelength window; InitializeParameters swaps the two bounds when they are given in
	/// reverse order, and the merge wavelength splits the window between two modules.
	/// </summary>
	[TestSpecParam(Name = "wl_min", Table = "param", DeveloperTestValue = "350")]
	public double StartWavelength { get; set; }

	[TestSpecParam(Name = "wl_max", Table = "param", DeveloperTestValue = "2150")]
	public double EndWavelength { get; set; }
	#endregion // global parameters
	
    #region module-dependent parameters
    /// <summary>
    /// Module-dependent limits, indexed from module 1 in the spec and from 0 in the arrays; a limit
    /// of 0 suppresses the matching protocol entry in InitProtocolTestData.
    /// </summary>
    [TestSpecParam(Name = "qv2_it_M", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[]{15.0, 30.0})]
    public double[] NominalIntegTimeMax { get; set; }

    [TestSpecParam(Name = "qv2_it_M{0}b", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[]{18.0, 35.0})]
    public double[] NominalIntegTimeBypassMax { get; set; }

    [TestSpecParam(Name = "qv2_it_M", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
    public uint[] PrecisionIntegTime { get; set; }

    [TestSpecParam(Name = "qv2_dark_M", Table = "min", IndexFrom = 1, DeveloperTestValue = new double[]{100.0, 200.0})]
    public double[] NominalDarkSignalMin { get; set; }

    [TestSpecParam(Name = "qv2_dark_M", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[]{500.0, 1000.0})]
    public double[] NominalDarkSignalMax { get; set; }

    [TestSpecParam(Name = "qv2_dark_M", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
    public uint[] PrecisionDarkSignal { get; set; }

    [TestSpecParam(Name = "qv2_relE_M", Table = "min", IndexFrom = 1, DeveloperTestValue = new double[]{5.0, 10.0})]
    public double[] NominalRelativeSignalMin { get; set; }

    [TestSpecParam(Name = "qv2_relE_M", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
    public uint[] PrecisionRelativeSignal { get; set; }

    [TestSpecParam(Name = "qv2_blackrate_M", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[]{5.1, 10.1})]
    public double[] BlackRate { get; set; }

    [TestSpecParam(Name = "qv2_blackrate_M", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
    public uint[] PrecisionBlackRate { get; set; }

    /// <summary>
    /// One entry per signal ratio to report; each value is expected to be one of the two internal
    /// reference names, and its length sets the size of RatioMin, RatioMax, PrecisionRatio and the
    /// ratio result arrays.
    /// </summary>
    [TestSpecParam(Name = "qv2_ratio{0}_std", Table = "param", IndexFrom = 1, DeveloperTestValue = new string[]{_stdInternalWhite, _stdInternalBlack})]
    public string[] RatioStd { get; set; }

    [TestSpecParam(Name = "qv2_ratio", Table = "min", IndexFrom = 1, DeveloperTestValue = new double[]{5.2, 10.2})]
    public double[] RatioMin { get; set; }

    [TestSpecParam(Name = "qv2_ratio", Table = "max", IndexFrom = 1, DeveloperTestValue = new double[]{5.3, 10.3})]
    public double[] RatioMax { get; set; }

    [TestSpecParam(Name = "qv2_ratio", Table = "decpl", IndexFrom = 1, DeveloperTestValue = "2")]
    public uint[] PrecisionRatio { get; set; }

    #region derived parameters
    /// <summary>
    /// init all parameters and results, that are dependent on the amount of module in the unit
    /// </summary>
    private void InitializeModuleNumberDependentParametersAndResults(int moduleNumbForChannel)
    {
        // A count of 0 means the device has not been read yet, so the per-module arrays are left
        // unsized until PrepareExecutionAttributes calls again with the real count.
        if (moduleNumbForChannel == 0)
            return;
        // Resizes each module-dependent spec array to the module count, so later indexing by
        // module stays within bounds.
        InitializeParameter(nameof(NominalIntegTimeMax), moduleNumbForChannel);
        InitializeParameter(nameof(NominalIntegTimeBypassMax), moduleNumbForChannel);
        InitializeParameter(nameof(PrecisionIntegTime), moduleNumbForChannel);
        InitializeParameter(nameof(NominalDarkSignalMin), moduleNumbForChannel);
        InitializeParameter(nameof(NominalDarkSignalMax), moduleNumbForChannel);
        InitializeParameter(nameof(PrecisionDarkSignal), moduleNumbForChannel);
        InitializeParameter(nameof(NominalRelativeSignalMin), moduleNumbForChannel);
        InitializeParameter(nameof(PrecisionRelativeSignal), moduleNumbForChannel);
        InitializeParameter(nameof(BlackRate), moduleNumbForChannel);
        InitializeParameter(nameof(PrecisionBlackRate), moduleNumbForChannel);

        // init the result 2D arrays
        _resultIntegTimeMs = new double?[2, moduleNumbForChannel];
        // Row 0 is the sample channel and row 1 the bypass channel; the black rate is measured on
        // the sample channel only, so it needs a single row.
        _resultDarkSignalMax = new double?[2, moduleNumbForChannel];
        _resultRelativeSignal = new double?[2, moduleNumbForChannel];
        _resultBlackRate = new double?[moduleNumbForChannel];
    }

    /// <summary>
    /// Loads the spec parameters through the base class, normalizes the wavelength window, then
    /// sizes the module and ratio arrays; it returns the base result unchanged.
    /// </summary>
    public override bool InitializeParameters(string specName)
    {
        var res = base.InitializeParameters(specName);
        if (res)
        {
            // Example: wl_min 2150 and wl_max 350 become StartWavelength 350 and EndWavelength
            // 2150, so the window and the merge split stay in ascending order.
            if (StartWavelength > EndWavelength)
            {
                // swap Start and EndWave
                var startWaveTemp = EndWavelength;
                var endWaveTemp = StartWavelength;
                StartWavelength = startWaveTemp;
                EndWavelength = endWaveTemp;
            }

            // _startWave and endWave will be initialized in the execute... later, then the exact number of modules is known
            var moduleNumbForChannel = _startWave?.Length ?? 0;

            // On the first call _startWave is still null, so this passes 0 and returns
            // immediately; a later call after the hardware run resizes to the known module count.
            InitializeModuleNumberDependentParametersAndResults(moduleNumbForChannel);

            // The range slices below throw if RatioMin, RatioMax or PrecisionRatio is shorter than
            // RatioStd, so the spec must give at least as many values as ratio names.
            var ratioSize = RatioStd.Length; // the parameters have the same size --> verified by Params
            RatioMin = RatioMin[..ratioSize]; // keep indices [0...ratioSize]
            RatioMax = RatioMax[..ratioSize]; // keep indices [0...ratioSize]
            // expand the single precision to all ratios if ratio count > 1
            if (PrecisionRatio.Length == 1 && ratioSize > 1)
            {
                // Example: PrecisionRatio [2] with three ratio names becomes [2, 2, 2] before
                // slicing, so every ratio gets a precision.
                var p = PrecisionRatio[0];
                PrecisionRatio = new uint[ratioSize];
                Array.Fill(PrecisionRatio, p);
            }
            // Trims any surplus precision values so that every ratio array has exactly ratioSize
            // entries.
            PrecisionRatio = PrecisionRatio[..ratioSize]; // keep indices [0...ratioSize]

            // init the result array
            _resultRatioMin = new double?[ratioSize];
            // Allocated fresh on every parameter load, so values from a previous spec do not carry
            // over.
            _resultRatioMax = new double?[ratioSize];
        }
        return res;
    }

    #endregion // derived parameters

    #endregion // module dependent parameters

    #region result IDs in Protocol
    /// <summary>
    /// Protocol identifiers; {0} is replaced by the 1-based module or ratio number, e.g. module
    /// index 0 gives "it_M1_meas". FillResults finds entries by these same identifiers, so both
    /// sides must format them alike.
    /// </summary>
    private string _resultIdIntegTimeSampleMask = "it_M{0}_meas";
    private string _resultIdIntegTimeBypassMask = "it_M{0}_byp";
    private string _resultIdDarkSignalSampleMask = "dark_M{0}_meas";
    private string _resultIdDarkSignalBypassMask = "dark_M{0}_byp";
    private string _resultIdRelativeSignalSampleMask = "relE_M{0}_meas";
    private string _resultIdRelativeSignalBypassMask = "relE_M{0}_byp";
    private string _resultIdBlackRateMask = "blackrate_M{0}";
    private string _resultIdRatioMinMask = "qv2_ratio{0}_min";
    private string _resultIdRatioMaxMask = "qv2_ratio{0}_max";
    #endregion

    private List<ITestData> _testData = new List<ITestData>();
    /// <summary>
    /// Boundary in nm between the first and second module's evaluation windows; it is separate from
    /// smu.MergeWavelength, which is used when combining spectra.
    /// </summary>
    private double _mergeWavelength = 950;
    /// <summary>
    /// Default module count used for protocol entries before the device reports its actual count.
    /// </summary>
    private int _moduleNumbForChannel = 2;

    public TcTest_QV02_SpectralSensitivity() : base()
    {

    }

    #region execute
    /// <summary>
    /// Runs the test: it gets the device, initializes it if necessary, prepares parameters and
    /// protocol entries, then repeats reference measurement, evaluation and saving for as long as
    /// SaveResult returns Retry. Any exception aborts to the summary page after logging and showing
    /// the message, and the finally block always restores averages, de-initializes a device this
    /// call initialized, and opens the filter changer.
    /// </summary>
    public override TcTaskResult ExecuteOperations()
    {
        var dev = GetDevice<RalsaRo3000Rev11Device>();
        if (dev == null)
            return (TcTaskResult.AbortAndSummaryPage);

        // Recorded before initialization so that the finally block shuts down only a device that
        // this call started.
        var initializedBefore = IsInitializedWithProfile(dev);
        try
        {
            if (!initializedBefore)
            {
                UILink.ShowStatusMessage("ActionInitializingHwDevice");
                InitHardware(dev);
            }

            // Paired with PopAverages in the finally block so that the averaging changes made by
            // PrepareMeasurementPara do not outlast the test.
            TcHardwareDeviceManager.PushAverages(dev);
            // Must precede PrepareMeasurementPara and UpdateInitialProtocolTestData: it sets the
            // bypass flag, module count, wavelength windows and result arrays that both of them
            // use.
            var smu = PrepareExecutionAttributes(dev);
            PrepareMeasurementPara(smu);

            // Rebuilds the protocol entries with the real module count and bypass support,
            // replacing entries built earlier from defaults.
            UpdateInitialProtocolTestData();

            var devProfile = GetWorkflowController().DataContext.ActiveDeviceProfile;
            var now = DateTime.UtcNow;
            bool repeat;
            TcTaskResult taskRes = TcTaskResult.Unknown;
            // When filter changers are required, results are saved without offering a retry, and
            // the task always continues afterwards.
            var doNotSave = RequiredFilterChangers > 0;
            do
            {
                string errorLocString = null;
                var errorDisplayType = ErrorDisplayType.Error;
                repeat = true;
                // Clears all result arrays and protocol results at the start of each pass, so a
                // retry never shows values from the previous attempt.
                OnResetData();

                // Takes or checks the reflection references; only on success are the references
                // evaluated, otherwise the pass records an error and still goes through
                // SaveResult.
                if (TcHardwareDeviceManager.EnsureReference(smu, UILink, ReferenceMeasurementType.Reflection, repeat, _dataFolder, devProfile, out SpectralReferenceMeasurementResult dataMeasurement, DataContext.GetCurrentTestBlock(), null, true, out _))
                {
                    UILink.ShowStatusMessage("ActionResultCalculation{0}", true, "");

                    // init the single spectrum arrays
                    var refsPerSs = smu.GetReferencesAsSpectra();
                    // The sample channel is reflection when the device reports reflection result
                    // values, otherwise transmission, matching the module count chosen in
                    // PrepareExecutionAttributes.
                    var indicesSsSample = TcHardwareDeviceManager.GetSsIndices(smu, _supportsReflection ? SpectralMeasurementChannelType.Reflection : SpectralMeasurementChannelType.Transmission);
                    var indicesSsBypass = TcHardwareDeviceManager.GetSsIndices(smu, SpectralMeasurementChannelType.Bypass);

                    // (extended) minimum reference is considered as dark signal
                    var supportsExtMin = smu.AvailableOperationBehavior.Contains(SpectralOperationBehavior.Absolute);
                    // Outer dimension 2 follows _indexSample/_indexBypass, inner dimension is the
                    // module; arrMinRef has a single row because the extended minimum is stored
                    // for the sample channel only.
                    var arrDark = ArrayExtensions.CreateArray<Spectrum>(2, indicesSsSample.Length);
                    var arrMaxRef = ArrayExtensions.CreateArray<Spectrum>(2, indicesSsSample.Length);
                    var arrMinRef = new Spectrum[indicesSsSample.Length];
                    var arrDestX = new double[indicesSsSample.Length][];
                    // One iteration per sample spectrum source; the bypass source at the same
                    // position is treated as the same module.
                    for (var i = 0; i < indicesSsSample.Length; i++)
                    {
                        // init destX
                        arrDestX[i] = smu.WavelengthArray;

                        // Sample
                        var indexSs = indicesSsSample[i];
                        // Fills row 0 of the spectrum arrays and result arrays for module i and
                        // saves its normalized netto spectrum.
                        HandleModuleDependentResults(i, indexSs, arrDestX[i], supportsExtMin, false, refsPerSs, arrDark, arrMaxRef, arrMinRef, now);

                        // Bypass
                        if (_supportsBypass)
                        {
                            // Assumes indicesSsBypass lists bypass sources in the same module
                            // order as indicesSsSample.
                            indexSs = indicesSsBypass[i];
                            HandleModuleDependentResults(i, indexSs, arrDestX[i], supportsExtMin, true, refsPerSs, arrDark, arrMaxRef, arrMinRef, now);
                        }
                    }

                    // Min measurement for black rate
                    if (supportsExtMin)
                    {
                        // Second status update before the extra dark measurements, which change
                        // integration times on the device.
                        UILink.ShowStatusMessage("ActionResultCalculation{0}", true, "");
                        // Yields two dark spectra per module on the sample sources: one at the
                        // bypass integration time and one at the shortest allowed integration
                        // time.
                        MeasureMinimumReferences(smu, indicesSsSample, indicesSsBypass, arrDestX, out var arrMinRefMinInteg, out var arrMinRefBypassInteg);

                        // black rate
                        if (RatioStd.Length > 0)
                            HandleBlackRateResult(arrMinRefMinInteg, arrMinRef, indicesSsSample);

                        // combine the netto samples
                        var destX = smu.WavelengthArray;
                        // Spectra from all modules are merged at the device's merge wavelength
                        // into one spectrum on the common wavelength grid.
                        var mergeWaves = new double[] { smu.MergeWavelength };
                        // The three combined dark signals are written together to one "black"
                        // file, with their standard deviations listed in the file info.
                        var fullMinRefBypassNsr = TcHardwareDeviceManager.CombineSpectraInternal(arrMinRef, destX, out var allStdDevMinRef, mergeWaves);
                        var fullMinRefBypassIntegNsr = TcHardwareDeviceManager.CombineSpectraInternal(arrMinRefBypassInteg, destX, out var allStdDevMinRefBypassInteg, mergeWaves);
                        var fullMinRefMinIntegNsr = TcHardwareDeviceManager.CombineSpectraInternal(arrMinRefMinInteg, destX, out var allStdDevMinRefMinInteg, mergeWaves);
                        var signalY = new double[][] { fullMinRefBypassNsr, fullMinRefBypassIntegNsr, fullMinRefMinIntegNsr };
                        var signalStdDevY = new double[][] { allStdDevMinRef, allStdDevMinRefBypassInteg, allStdDevMinRefMinInteg };

                        if (RatioStd.Length > 0)
                            SaveBlackSignalsInFile(signalY, destX, now, signalStdDevY);

                        // Netto signal rates in cts/ms: external white against the extended
                        // minimum, internal white against the dark taken at bypass integration
                        // time, and the bypass dark against that same dark.
                        var fullMaxRefExtNsr = CalcCombinedNettoSignalRate(arrMaxRef[_indexSample], arrMinRef, destX, mergeWaves);
                        var fullMaxRefIntNsr = CalcCombinedNettoSignalRate(arrMaxRef[_indexBypass], arrMinRefBypassInteg, destX, mergeWaves);
                        var fullMinRefIntNsrRate = CalcCombinedNettoSignalRate(arrDark[_indexBypass], arrMinRefBypassInteg, destX, mergeWaves);

                        // Turns the three rates into percentage ratios for each configured ratio
                        // standard and writes them to a file.
                        HandleRatioResults(fullMaxRefExtNsr, fullMaxRefIntNsr, fullMinRefIntNsrRate);
                    }
                }
                else
                {
                    // Uses the measurement's detailed error when there is one, otherwise the
                    // localized user-abort text, and logs it together with the device serial.
                    errorLocString = dataMeasurement?.DetailedError ?? "ActionUserAbort".Localize();
                    LogError($"Reference not available for SN{this._deviceSerial} ({errorLocString})");
                }

                // Saves or shows the results of this pass; a Retry answer starts another pass from
                // OnResetData.
                taskRes = SaveResult(!doNotSave, errorLocString, errorDisplayType);
            } while (taskRes == TcTaskResult.Retry);

            // Tests without a protocol data store never stop the workflow here, whatever
            // SaveResult returned.
            if (doNotSave)
                taskRes = TcTaskResult.Continue; // always continue in case of test without a protocol data store --> for example in case QV.02B or QV.02C

            return (taskRes);
        }
        catch (Exception exception)
        {
            // Any failure during measurement or evaluation ends the task with the summary page;
            // the finally block still restores the device state.
            LogError(exception.Message);
            UILink.ShowUserMessage(exception.Message, string.Empty, UserMessageType.Ok);
            return (TcTaskResult.AbortAndSummaryPage);
        }
        finally
        {
            UILink.ShowStatusMessage("", false);

            // Undoes PushAverages from the start of the try block.
            TcHardwareDeviceManager.PopAverages(dev);

            // Leaves a device that was already initialized before the test in its initialized
            // state.
            if (!initializedBefore && dev.IsInitialized)
                dev.DeInit();

            // Runs on success, error and abort alike, so the filter changer is always left at its
            // open position.
            TcFilterChangerManager.MoveToOpenPos();
        }
    }

    /// <summary>
    /// Builds protocol entries without hardware: it loads the spec named by the test block, then
    /// uses default module count and global wavelengths unless a previous run has already set them.
    /// </summary>
    public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
    {
        InitializeParameters(testBlock.SpecName);
        return InitProtocolTestData(TestDescription);
    }
    #endregion // execute

    #region private functions

    /// <summary>
    /// Resets the base state, every result array that already exists (the null-conditional skips
    /// arrays not yet allocated), and the stored protocol results for this test.
    /// </summary>
    public override void OnResetData()
    {
        base.OnResetData();

        _resultIntegTimeMs?.InitArray();
        _resultDarkSignalMax?.InitArray();
        _resultRelativeSignal?.InitArray();
        _resultBlackRate?.InitArray();
        _resultRatioMin?.InitArray();
        _resultRatioMax?.InitArray();

        ResetTestResults(TcQualityDataStore?.GetTestDataByIdentifier(DatabaseIdentifier));
    }

    /// <summary>
    /// Computes a combined netto signal rate: per module, sample minus dark divided by the sample's
    /// integration time, then merged into one spectrum. Example: 30000 cts minus 1000 cts dark at
    /// 20 ms gives 29000 / 20 = 1450 cts/ms at that wavelength.
    /// </summary>
    private static Spectrum CalcCombinedNettoSignalRate(Spectrum[] sample, Spectrum[] dark, double[] destX, double[] mergeWaves)
    {
        // calc the netto

        var nettos = new Spectrum[sample.Length];
        // sample and dark must have the same length and module order, since index i pairs them.
        for (var i = 0; i < sample.Length; i++)
        {
            nettos[i] = sample[i] - dark[i];
            // The integration time is read from the first module entry of the sample's metadata;
            // the dark spectrum's own time is not used.
            var integMs = sample[i].ExtendedInfo.ListMetaInfoModule[0].IntegTimeMs;
            nettos[i] /= integMs; // this is the last netto signal in cts/ms, since we now divide by integration time
        }

        // combine the nettos
        var combinedNettoRate = TcHardwareDeviceManager.CombineSpectra(nettos, destX, out _, mergeWaves);
        // The standard deviation output of CombineSpectra is discarded; only the rate spectrum is
        // needed for the ratios.
        return combinedNettoRate;
    }

    /// <summary>
    /// Evaluates one module on one channel. It stores the interpolated dark and max references, the
    /// dark reference's integration time, the peak dark signal within the module window, and the
    /// lowest normalized netto signal within that window. The normalized netto spectrum is also
    /// saved to file.
    /// </summary>
    private void HandleModuleDependentResults(int indexResult, int indexSs, double[] destX, bool supportsExtMin, bool isBypass, Spectrum[,] refsPerSs, Spectrum[][] arrDark, Spectrum[][] arrMaxRef, Spectrum[] arrMinRef, DateTime startTimeUtc)
    {
        // Selects the row: 0 for the sample channel, 1 for bypass.
        var indexBypass = isBypass ? _indexBypass : _indexSample;

        // init the arrays with the destX references
        var refMin = refsPerSs[indexSs, (int)SpectralMeasurementReference.Min];
        // Interpolation onto destX puts all references on one grid so that they can be subtracted
        // point by point later.
        arrDark[indexBypass][indexResult] = refMin.InterpolateTo(destX);
        var refMax = refsPerSs[indexSs, (int)SpectralMeasurementReference.Max];
        arrMaxRef[indexBypass][indexResult] = refMax.InterpolateTo(destX);
        // The extended minimum is taken only from the sample channel; the bypass evaluation reuses
        // it through arrMinRef, on the assumption that both channels share the same minimum.
        if (supportsExtMin && !isBypass) // supposted that minMaxBypass==minMax
        {
            var refMinMinInteg = refsPerSs[indexSs, (int)SpectralMeasurementReference.ExtendedMin];
            arrMinRef[indexResult] = refMinMinInteg.InterpolateTo(destX);
        }

        // integ times of black signal
        ModuleInformation extInfoDarkModule = refMin.ExtendedInfo?.ListMetaInfoModule?.FirstOrDefault();
        // Null when the dark reference has no metadata or no module entry, which leaves the
        // protocol value empty.
        _resultIntegTimeMs[indexBypass, indexResult] = extInfoDarkModule?.IntegTimeMs;

        // dark signal
        var darkShrinked = ShrinkY(refMin, indexResult);
        // Peak dark counts inside the module's wavelength window, e.g. 350 to 950 nm for module 1
        // of two.
        _resultDarkSignalMax[indexBypass, indexResult] = darkShrinked.Max();
        _ = refMin.Max; // = signalData

        // relative signal
        var nettoNorm = CalcNormalizedNetto(arrMaxRef[indexBypass][indexResult], arrDark[indexBypass][indexResult]);
        // Uses the interpolated references, not the raw ones, so sample and dark are subtracted on
        // the same points.
        var nettoNormShrinked = ShrinkY(nettoNorm, indexResult);
        // The relative signal result is the weakest point in the window, in percent of the
        // spectrum's own maximum.
        _resultRelativeSignal[indexBypass, indexResult] = nettoNormShrinked.Min();
        _ = nettoNorm.Min; // = signalData

        // Writes one file per call, so each module produces one sample and, with bypass, one
        // bypass file.
        SaveNettoInFile(nettoNorm, isBypass);
    }

    /// <summary>
    /// Takes two extra dark readings on the sample sources after switching the unit to absolute
    /// sensitivity with net signal and all compensations, then restores the previous settings and
    /// references. The outputs are interpolated onto each module's grid in sample-source order.
    /// </summary>
    private static void MeasureMinimumReferences(ISpectralMeasurementUnit smu, int[] indicesSsSample, int[] indicesSsBypass, double[][] arrDestX, out Spectrum[] arrMinRefMinInteg, out Spectrum[] arrMinRefBypassInteg)
    {
        // Saves the current references so that PopReferences in the finally block can put them
        // back after the extra reads.
        TcHardwareDeviceManager.PushReferences(smu);
        // Backups of the three settings changed below; they are restored and applied in the
        // finally block even if a read throws.
        var compBackup = smu.RequestedCompensationsForReferences;
        var opReceiptBackup = smu.OperationBehaviour;
        var resultModeForRefsBackup = smu.ResultModeForReferences;
        try
        {
            // set the compenstions to the same as measurement with extended minimum
            smu.OperationBehaviour = SpectralOperationBehavior.Absolute;
            // Same result mode and compensations as the measurement with the extended minimum, so
            // that the readings share its baseline.
            smu.ResultModeForReferences = ModuleResultFlags.AbsoluteSensitivity | ModuleResultFlags.NetSignal;
            smu.RequestedCompensationsForReferences = ModuleCompensationFlags.AllAvailable;

            // test measurement for for sample
            // measure with minimum integration time to get same baseline as in measurement with extended minimum
            // 1.1. measurement with bypass min integration time
            for (var i = 0; i < indicesSsSample.Length; i++) // for each module
                smu.SpectrumSources[indicesSsSample[i]].IntegrationTimeMs = smu.SpectrumSources[indicesSsBypass[i]].IntegrationTimeMs;
            // The integration times set in the loop above take effect only once ApplyParameter
            // runs, before the read.
            smu.ApplyParameter();
            // A single read returns data for all sources; each module's spectrum is then picked
            // out by its source ID.
            var channelDataArray = smu.Read().GetSpectralChannelDataArray();

            // 1.2 extract the data (spectrum)
            arrMinRefBypassInteg = new Spectrum[indicesSsSample.Length];
            // Results are stored in sample-source order, so index i lines up with arrMinRef,
            // arrMaxRef and arrDestX.
            for (var i = 0; i < indicesSsSample.Length; i++) // for each module
            {
                var spSource = smu.SpectrumSources[indicesSsSample[i]];
                var destGuid = spSource.UniqueID;

                // Takes the first channel whose source ID matches this sample source, or null when
                // none matches.
                var srcY = channelDataArray.Where(x => x.SourceID == destGuid).Select(y => y.Data).FirstOrDefault();
                var destX = arrDestX[i];
                // Interpolated to the same grid as the references, so it can be subtracted from
                // them point by point.
                var mins = srcY.InterpolateTo(destX); // interpolate to same data points as references
                arrMinRefBypassInteg[i] = mins;
            }

            // test measurement for for sample 
            // measure with minimum integration time to get same baseline as in measurement with extended minimum
            // 2.1. measurement with minimum integration time
            for (var i = 0; i < indicesSsSample.Length; i++) // for each module
                smu.SpectrumSources[indicesSsSample[i]].IntegrationTimeMs = smu.SpectrumSources[indicesSsSample[i]].IntegrationTimeMsWithRange.Min;
            // Second read with every sample source at the lower end of its allowed integration
            // range.
            smu.ApplyParameter();
            channelDataArray = smu.Read().GetSpectralChannelDataArray();

            // 2.2. extract the data (spectrum)
            arrMinRefMinInteg = new Spectrum[indicesSsSample.Length];
            // Collected like step 1.2, in sample-source order.
            for (var i = 0; i < indicesSsSample.Length; i++) // for each module
            {
                // get the data
                var spSource = smu.SpectrumSources[indicesSsSample[i]];
                var destGuid = spSource.UniqueID;

                var srcY = channelDataArray.Where(x => x.SourceID == destGuid).Select(y => y.Data).FirstOrDefault();
                var destX = arrDestX[i];
                var mins = srcY.InterpolateTo(destX); // interpolate to same data points as reference measurement
                arrMinRefMinInteg[i] = mins;
            }
        }
        finally
        {
            // Restored in the reverse order of the changes, then applied so that the device is
            // back in its prior measurement mode.
            smu.OperationBehaviour = opReceiptBackup;
            smu.ResultModeForReferences = resultModeForRefsBackup;
            smu.RequestedCompensationsForReferences = compBackup;
            smu.ApplyParameter();

            // Undoes PushReferences at the start of the method.
            TcHardwareDeviceManager.PopReferences(smu);
        }
    }

    /// <summary>
    /// For each module, computes the black rate spectrum from the two dark readings, stores its
    /// maximum within the module window, and saves the full spectrum to file.
    /// </summary>
    private void HandleBlackRateResult(Spectrum[] arrMinRefMinInteg, Spectrum[] arrMinRef, int[] indicesSsSample)
    {
        for (var i = 0; i < indicesSsSample.Length; i++)
        {
            // arrMinRef holds the extended minimum at reference integration time, and
            // arrMinRefMinInteg the dark at minimum integration time.
            var blackRate = CalcBlackRate(arrMinRef[i], arrMinRefMinInteg[i]);
            var blackRatio = ShrinkY(blackRate, i); // restrict wavelength range and format
            // Worst case inside the module window; values outside the window do not affect the
            // result.
            _resultBlackRate[i] = blackRatio.Max();
            _ = blackRate.Max;

            SaveBlackRateInFile(blackRate);
        }
    }

    /// <summary>
    /// Computes one percentage ratio per RatioStd entry against the external white rate, stores its
    /// minimum and maximum, and writes all ratio spectra to one file with the ratio names joined by
    /// " / " as info.
    /// </summary>
    private void HandleRatioResults(Spectrum fullMaxRefExtNsr, Spectrum fullMaxRefIntNsr, Spectrum fullMinRefIntNsr)
    {
        // With no ratio standards, there are no ratio results and no ratio file.
        if (RatioStd.Length == 0)
            return;

        // One data row per ratio; a row stays null when its name matches neither internal
        // reference.
        var arrData = new double[RatioStd.Length][];
        for (var i = 0; i < RatioStd.Length; i++)
        {
            Spectrum ratioSpec = null;

            // Names are compared with CompareTo, so they must match the constants exactly, case
            // included. Example: internal black rate 14.5 cts/ms over external white rate 1450
            // cts/ms gives 1 %.
            if (RatioStd[i].CompareTo(_stdInternalBlack) == 0)
                ratioSpec = fullMinRefIntNsr / fullMaxRefExtNsr * 100;
            else if (RatioStd[i].CompareTo(_stdInternalWhite) == 0)
                ratioSpec = fullMaxRefIntNsr / fullMaxRefExtNsr * 100;

            // save the values
            _resultRatioMin[i] = ratioSpec?.Min;
            // Taken over the whole combined spectrum, not restricted by ShrinkY; the protocol text
            // uses the global wavelength window for these entries.
            _resultRatioMax[i] = ratioSpec?.Max;
            arrData[i] = ratioSpec?.Data[0];
        }
        // Wavelength grid and timestamp come from the external white rate, which all ratio spectra
        // share.
        SaveRatiosInFile(arrData, (double[])fullMaxRefExtNsr.WavelengthArray, fullMaxRefExtNsr.TimeStamp, string.Join(" / ", RatioStd));
    }

    /// <summary>
    /// Subtracts dark from sample and scales the result so that its maximum becomes 100 %. Example:
    /// a netto maximum of 40000 cts gives factor 0.0025, so a point at 8000 cts becomes 20 %.
    /// </summary>
    private static Spectrum CalcNormalizedNetto(Spectrum sample, Spectrum dark)
    {
        var netto = sample - dark;
        // Copies the sample's metadata onto the difference so that the saved file carries the
        // module serials and timestamp information.
        netto.ExtendedInfo = (SpectrumInformation)sample.ExtendedInfo.Clone();
        netto.ExtendedInfo.ExecutionStep |= ModuleCompensationFlags.None;

        // The scale factor uses the maximum over the whole spectrum, not only the module window.
        var factor = 100.0 / netto.Max;
        netto *= factor;

        return netto;
    }

    /// <summary>
    /// Black rate in cts/ms: the dark signal gained per extra millisecond of integration. Example:
    /// 1200 cts at 20 ms and 1005 cts at 0.5 ms give 195 / 19.5 = 10 cts/ms.
    /// </summary>
    private static Spectrum CalcBlackRate(Spectrum black, Spectrum blackIntegMin)
    {
        // The difference removes the offset that both readings share, leaving only the part that
        // grows with integration time.
        var blackRate = black - blackIntegMin; // subtract the signal (or the same values if there was no offset correction..)

        // Integration times are read from the first module entry of each spectrum's metadata.
        var deltaIntegMs = black.ExtendedInfo.ListMetaInfoModule[0].IntegTimeMs - blackIntegMin.ExtendedInfo.ListMetaInfoModule[0].IntegTimeMs; // 100% - MinInteg

        blackRate = blackRate / deltaIntegMs; // result in cts/ms
        return blackRate;
    }

    /// <summary>
    /// Saves one normalized netto spectrum as
    /// "&lt;prefix&gt;_Signal_norm_meas_&lt;serials&gt;.dat", or "byp" instead of "meas" for the
    /// bypass channel; a null spectrum is skipped.
    /// </summary>
    private void SaveNettoInFile(Spectrum spectrum, bool isBypass)
    {
        if (spectrum == null)
            return;

        var extInfo = spectrum.ExtendedInfo;
        // The serial numbers of all modules in the metadata, joined by underscores, keep the files
        // of different modules apart.
        var serial = string.Join("_", extInfo.ListMetaInfoModule.Select(x => x.SerialNumber));
        var ps = isBypass ? "byp" : "meas";
        // The filename prefix is built from the spectrum's timestamp converted to local time.
        var resultFnPrefix = GetResultFilenameNamePrefix(spectrum.TimeStamp.ToLocalTime());
        // The file goes into the device-dependent result folder chosen in
        // PrepareExecutionAttributes.
        TcHardwareDeviceManager.SaveCyclesInFile($"{_dataFolder}\\{resultFnPrefix}_Signal_norm_{ps}_{serial}.dat", spectrum, null, null, null,
                                                _deviceSerial, serial, null, null);
    }

    /// <summary>
    /// Saves one module's black rate spectrum as
    /// "&lt;prefix&gt;_Signal_blackrate_&lt;serials&gt;.dat", labelled in cts/ms; a null spectrum
    /// is skipped.
    /// </summary>
    private void SaveBlackRateInFile(Spectrum spectrum)
    {
        if (spectrum == null)
            return;

        var extInfo = spectrum.ExtendedInfo;
        var serial = string.Join("_", extInfo.ListMetaInfoModule.Select(x => x.SerialNumber));
        var resultFnPrefix = GetResultFilenameNamePrefix(spectrum.TimeStamp.ToLocalTime());
        TcHardwareDeviceManager.SaveCyclesInFile($"{_dataFolder}\\{resultFnPrefix}_Signal_blackrate_{serial}.dat", spectrum, null, null, null,
                                                _deviceSerial, serial, null, "cts/ms");
    }

    /// <summary>
    /// Writes the combined dark signals to "&lt;prefix&gt;_Signal_black.dat", with the arrays of
    /// the last argument summarized as short info text.
    /// </summary>
    private void SaveBlackSignalsInFile(double[][] valuesY, double[] valuesX, DateTime timeStamp, double[][] valuesIntegMs)
    {
        // Values are formatted with two decimals and invariant culture; within an array they are
        // joined by "/", and arrays by " / ". Example: [[1.234, 2.5], [0.1]] gives "1.23/2.50 /
        // 0.10".
        var infoShort = string.Join(" / ", valuesIntegMs.Select(x => string.Join("/", x.Select(y => y.ToString("F2", CultureInfo.InvariantCulture)))));

        SaveCyclesInFile(valuesY, valuesX, timeStamp, "black", infoShort, null);
    }

    /// <summary>
    /// Writes the ratio spectra to "&lt;prefix&gt;_Signal_ratios.dat" with "%" as the Y unit.
    /// </summary>
    private void SaveRatiosInFile(double[][] valuesY, double[] valuesX, DateTime timeStamp, string infoShort)
    {
        SaveCyclesInFile(valuesY, valuesX, timeStamp, "ratios", infoShort, null, YtypeCyles: "%");
    }

    /// <summary>
    /// Shared helper for multi-row files: every Y row is stored against the single X array, in the
    /// device result folder.
    /// </summary>
    private void SaveCyclesInFile(double[][] valuesY, double[] valuesX, DateTime timeStamp, string filenamePart, string infoShort, string infoLong, string YtypeCyles = null)
    {
        // Same local-time prefix rule as the single-spectrum files, so files of one run sort
        // together.
        var resultFnPrefix = GetResultFilenameNamePrefix(timeStamp.ToLocalTime());
        TcHardwareDeviceManager.SaveCyclesInFile($"{_dataFolder}\\{resultFnPrefix}_Signal_{filenamePart}.dat", valuesY, valuesX, timeStamp, null, null, null, null,
                                                infoShort, infoLong, YtypeCyles);
    }

    /// <summary>
    /// Restricts a spectrum's first data row to the wavelength window of module index; null in
    /// gives null out. It requires _startWave and _endWave to be set, which
    /// PrepareExecutionAttributes does.
    /// </summary>
    private double[] ShrinkY(Spectrum src, int index)
    {
        if (src == null)
            return null;
        // Passes the spectrum's wavelengths together with the module's start and end wavelength to
        // the four-argument overload.
        return ShrinkY((double[])src.WavelengthArray, _startWave[index], _endWave[index], src.Data[0]);
    }

    /// <summary>
    /// Builds empty protocol entries with their limits, precision and wavelength text for each
    /// module and, with bypass, for each ratio. A limit of 0 leaves its entry out, and FillResults
    /// then skips that identifier. Values start as null.
    /// </summary>
    private ITestData InitProtocolTestData(string testDataName)
    {
        var testData = new TestData
        {
            Name = testDataName,
            Identifier = DatabaseIdentifier
        };

        // Uses _moduleNumbForChannel, which stays at its default of 2 until a device has been
        // read.
        for (var module = 0; module < _moduleNumbForChannel; module++)
        {
            // Before the device is known, every module shows the global window. Afterwards it
            // shows its own window, e.g. module 1 "350 ... 950" and module 2 "950 ... 2150".
            var wavMin = _startWave is not null ? _startWave[module] : StartWavelength;
            var wavMax = _endWave is not null ? _endWave[module] : EndWavelength;

            // Limits with the LessThan operator are maxima, and limits with the GreaterThan
            // operator are minima.
            if (NominalIntegTimeMax[module] != 0)
            {
                // max integration time - Sample
                var intTimeSampleProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdIntegTimeSampleMask, module + 1),
                    Name = $"Sample integration time - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = PrecisionIntegTime[module],
                    Nominal = NominalIntegTimeMax[module],
                    Parameter = string.Format("max ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "ms"
                };
                testData.TestResultsList.Add(intTimeSampleProtRes);
            }

            if (NominalDarkSignalMax[module] != 0)
            {
                // max dark signal - Sample
                var darkSigSampleProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdDarkSignalSampleMask, module + 1),
                    Name = $"Sample dark signal - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = PrecisionDarkSignal[module],
                    Nominal = NominalDarkSignalMax[module],
                    Parameter = string.Format("max ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "cts"
                };
                testData.TestResultsList.Add(darkSigSampleProtRes);
            }

            if (NominalRelativeSignalMin[module] != 0)
            {
                // min relative signal - Sample
                var relESampleProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdRelativeSignalSampleMask, module + 1),
                    Name = $"Sample relative signal - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.GreaterThan,
                    DecimalPlaces = PrecisionRelativeSignal[module],
                    Nominal = NominalRelativeSignalMin[module],
                    Parameter = string.Format("min ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "%"
                };
                testData.TestResultsList.Add(relESampleProtRes);
            }

            // Bypass entries exist only when the device reported a bypass; the bypass integration
            // time has its own limit but shares precision with the sample integration time.
            if (_supportsBypass && NominalIntegTimeBypassMax[module] != 0)
            {
                // max integration time - Bypass
                var intTimeBypassProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdIntegTimeBypassMask, module + 1),
                    Name = $"Bypass integration time - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = PrecisionIntegTime[module],
                    Nominal = NominalIntegTimeBypassMax[module],
                    Parameter = string.Format("max ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "ms"
                };
                testData.TestResultsList.Add(intTimeBypassProtRes);
            }

            if (_supportsBypass && NominalDarkSignalMax[module] != 0)
            {
                // max dark signal - Bypass
                var darkSigBypassProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdDarkSignalBypassMask, module + 1),
                    Name = $"Bypass dark signal - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = PrecisionDarkSignal[module],
                    Nominal = NominalDarkSignalMax[module],
                    Parameter = string.Format("max ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "cts"
                };
                testData.TestResultsList.Add(darkSigBypassProtRes);
            }

            if (_supportsBypass && NominalRelativeSignalMin[module] != 0)
            {
                // min relative signal - Bypass
                var relEBypassProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdRelativeSignalBypassMask, module + 1),
                    Name = $"Bypass relative signal - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.GreaterThan,
                    DecimalPlaces = PrecisionRelativeSignal[module],
                    Nominal = NominalRelativeSignalMin[module],
                    Parameter = string.Format("min ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "%"
                };
                testData.TestResultsList.Add(relEBypassProtRes);
            }

            // The black rate entry is added whether or not the unit supports absolute operation;
            // without it the value stays null.
            if (BlackRate[module] != 0)
            {
                // black rate
                var protRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdBlackRateMask, module + 1),
                    Name = $"Black rate - M{module + 1}",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = PrecisionBlackRate[module],
                    Nominal = BlackRate[module],
                    Parameter = string.Format("max ({0} ... {1} nm)", wavMin.ToString("F0", CultureInfo.InvariantCulture), wavMax.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "cts / ms"
                };
                testData.TestResultsList.Add(protRes);
            }
        }

        // Ratio entries are created only with bypass, since the internal ratios are computed from
        // bypass references.
        if (_supportsBypass)
        {
            // Each ratio gets a max and a min entry with the same name, told apart by identifier
            // and operator.
            for (var filter = 0; filter < RatioStd.Length; filter++)
            {
                // max
                var maxProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdRatioMaxMask, filter + 1),
                    Name = $"Signal ratio - {RatioStd[filter]}",
                    ComparisonOperator = ComparisonOperator.LessThan,
                    DecimalPlaces = PrecisionRatio[filter],
                    Nominal = RatioMax[filter],
                    Parameter = string.Format("max ({0} ... {1} nm)", StartWavelength.ToString("F0", CultureInfo.InvariantCulture), EndWavelength.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "%"
                };
                testData.TestResultsList.Add(maxProtRes);

                // min
                var minProtRes = new DoubleTestResult
                {
                    Identifier = string.Format(_resultIdRatioMinMask, filter + 1),
                    Name = $"Signal ratio - {RatioStd[filter]}",
                    ComparisonOperator = ComparisonOperator.GreaterThan,
                    DecimalPlaces = PrecisionRatio[filter],
                    Nominal = RatioMin[filter],
                    Parameter = string.Format("min ({0} ... {1} nm)", StartWavelength.ToString("F0", CultureInfo.InvariantCulture), EndWavelength.ToString("F0", CultureInfo.InvariantCulture)),
                    Value = null,
                    Unit = "%"
                };
                testData.TestResultsList.Add(minProtRes);
            }
        }
        // The caller decides whether to store this object or only return it.
        return testData;
    }

    /// <summary>
    /// Rebuilds the protocol entries for this test and puts them in the store's list, replacing a
    /// matching entry at the same position or appending one; _testData keeps the new object as
    /// well.
    /// </summary>
    private void UpdateInitialProtocolTestData()
    {
        var qds = TcQualityDataStore;
        var tds = qds?.TestDataList;

        // Built after PrepareExecutionAttributes, so entries reflect the real module count, bypass
        // support and wavelength windows.
        var testData = InitProtocolTestData(TestDescription);

        _testData.Clear();
        _testData.Add(testData);

        // Search for existing TestResultData and update it!
        if (tds != null)
        {
            // The match needs both name and identifier, each compared without regard to case.
            var iDataExisting = tds.FindIndex(x => string.Compare(x.Name, TestDescription, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(x.Identifier, DatabaseIdentifier, StringComparison.InvariantCultureIgnoreCase) == 0);
            // Removing and inserting at the same index keeps the entry's position in the store's
            // list.
            if (iDataExisting >= 0)    // found
            {
                // Reset the Values of the test data
                tds.RemoveAt(iDataExisting);
                tds.Insert(iDataExisting, testData);
            }
            else
            {
                // Without a quality data store nothing is stored; the entries exist only in
                // _testData.
                tds.Add(testData);
            }
        }
    }

    /// <summary>
    /// Copies the results into the protocol, then hands them to ShowAndSaveResult, whose returned
    /// task result decides whether ExecuteOperations repeats.
    /// </summary>
    private TcTaskResult SaveResult(bool allowRetry, string errorLocString = null, ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
    {
        var qds = TcQualityDataStore;
        var testData = qds?.GetTestDataByIdentifier(DatabaseIdentifier);

        // True when there is no store or test data, otherwise true only if the protocol status is
        // Passed or Failed.
        var qdsReady = FillResults(qds, testData);
        return ShowAndSaveResult(qds, testData, qdsReady, UILink, false, allowRetry, errorLocString, errorDisplayType);
    }

    /// <summary>
    /// Writes each result array value into the protocol entry with the matching identifier;
    /// identifiers that were left out of the protocol because their limit was 0 are skipped by the
    /// type check.
    /// </summary>
    private bool FillResults(TcQualityDataStore qds, ITestData testData)
    {
        // Missing store or test data leaves the protocol untouched and counts as ready.
        if (testData == null || qds == null)
            return (true);  // do not change TestResult Data if there is no qds --> developer test or test without protocol
        
        // Indexes the result arrays up to _moduleNumbForChannel, which PrepareExecutionAttributes
        // keeps in step with their size.
        for (var module = 0; module < _moduleNumbForChannel; module++)
        {
            // max integration time - Sample
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdIntegTimeSampleMask, module + 1), testData) is DoubleTestResult intTimeSampleProtRes)
                intTimeSampleProtRes.Value = _resultIntegTimeMs[_indexSample, module];

            if (qds.GetTestResultByIdentifier(string.Format(_resultIdIntegTimeBypassMask, module + 1), testData) is DoubleTestResult intTimeBypassProtRes)
                intTimeBypassProtRes.Value = _resultIntegTimeMs[_indexBypass, module];

            // max dark signal - Sample
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdDarkSignalSampleMask, module + 1), testData) is DoubleTestResult darkSigSampleProtRes)
                darkSigSampleProtRes.Value = _resultDarkSignalMax[_indexSample, module];

            // max dark signal - Bypass
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdDarkSignalBypassMask, module + 1), testData) is DoubleTestResult darkSigBypassProtRes)
                darkSigBypassProtRes.Value = _resultDarkSignalMax[_indexBypass, module];

            // min relative signal - Sample
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdRelativeSignalSampleMask, module + 1), testData) is DoubleTestResult relESampleProtRes)
                relESampleProtRes.Value = _resultRelativeSignal[_indexSample, module];

            // min relative signal - Bypass
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdRelativeSignalBypassMask, module + 1), testData) is DoubleTestResult relEBypassProtRes)
                relEBypassProtRes.Value = _resultRelativeSignal[_indexBypass, module];

            // black rate
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdBlackRateMask, module + 1), testData) is DoubleTestResult blackRateProtRes)
                blackRateProtRes.Value = _resultBlackRate[module];
        }

        // Ratio values are written whenever matching entries exist; they are present only for
        // bypass devices.
        for (var filter = 0; filter < RatioStd.Length; filter++)
        {
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdRatioMaxMask, filter + 1), testData) is DoubleTestResult ratioMaxProtRes)
                ratioMaxProtRes.Value = _resultRatioMax[filter];
            if (qds.GetTestResultByIdentifier(string.Format(_resultIdRatioMinMask, filter + 1), testData) is DoubleTestResult ratioMinProtRes)
                ratioMinProtRes.Value = _resultRatioMin[filter];
        }

        // Any other status, such as not yet evaluated, makes the result not ready.
        return testData.Status == TestStatus.Passed || testData.Status == TestStatus.Failed;
    }

    /// <summary>
    /// Reads the first measurement unit of the device and derives from it the serial, result
    /// folder, bypass support, channel type and module count; it then sets the wavelength windows
    /// and sizes the module arrays.
    /// </summary>
    private ISpectralMeasurementUnit PrepareExecutionAttributes(ISpectrometerDevice dev)
    {
        // does not check for the number of spectrum sources or anything.. at this point we assume, that the whole device is correctly resolved
        var smu = dev?.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;  

        // The serial is padded to at least six characters before use in names and logs.
        _deviceSerial = SerialNumberModel.GetValueMinLength6(smu.DeviceSerial);
        // Developer tasks get a folder keyed by the device serial; other runs pass null.
        _dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? _deviceSerial : null);

        // Decides whether bypass results, protocol entries and ratio entries are produced.
        _supportsBypass = smu.HasBypass();
        // Reflection is preferred; if no module reports reflection results, the transmission
        // module count is used, matching the channel choice in ExecuteOperations.
        var moduleNumbForChannel = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Reflection);
        _supportsReflection = moduleNumbForChannel > 0;
        if (!_supportsReflection)
            moduleNumbForChannel = smu.SupportResultValuesFor(SpectralMeasurementChannelType.Transmission);

        // Must run before the arrays are sized, because InitializeParameters later takes the
        // module count from _startWave.
        DetermineStartEndWaveForModule(moduleNumbForChannel);

        // Sizes the spec and result arrays for the actual module count.
        InitializeModuleNumberDependentParametersAndResults(moduleNumbForChannel);
        return (smu);
    }

    /// <summary>
    /// Splits the global window at _mergeWavelength across modules. Example: 350 to 2150 nm with
    /// two modules gives 350–950 and 950–2150; with one module, 350–2150.
    /// </summary>
    private void DetermineStartEndWaveForModule(int moduleNumb)
    {
        // A count of 0 means the module count is not yet known.
        if (moduleNumb <= 0)
            return;

        // Fresh arrays each call; entries for a third or later module are never set and keep the
        // value 0.
        _startWave = new double[moduleNumb];
        _endWave = new double[moduleNumb];

        // The first module always starts at the global start wavelength.
        _startWave[0] = StartWavelength;
        // With more than one module, the first module ends at the merge wavelength; otherwise it
        // covers the whole window.
        _endWave[0] = (moduleNumb > 1) ? _mergeWavelength : EndWavelength;

        // Only the second module gets its own window starting at the merge wavelength.
        if (moduleNumb > 1)
        {
            _startWave[1] = _mergeWavelength;
            _endWave[1] = EndWavelength;
        }
        // Also updates the count used by InitProtocolTestData and FillResults.
        _moduleNumbForChannel = moduleNumb;
    }

    /// <summary>
    /// Sets the unit to sample-measurement mode with plain spectra and all compensations plus
    /// nonlinearity, and the averaging count per module. It does nothing when the unit parameter is
    /// not a SpectralUnitParameter.
    /// </summary>
    private void PrepareMeasurementPara(ISpectralMeasurementUnit smu)
    {
        //RalsaRo data.. average must be set to 10 for each integ time!
        if (smu.GetUnitParameter() is SpectralUnitParameter aup)
        {
            // Both measurements and references return plain spectra; MeasureMinimumReferences
            // switches to absolute mode only for its own extra reads.
            aup.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
            aup.ResultMode = ModuleResultFlags.Spectrum;
            aup.ResultModeForReferences = ModuleResultFlags.Spectrum;
            // Nonlinearity is requested in addition to AllAvailable.
            aup.Compensations = ModuleCompensationFlags.AllAvailable | ModuleCompensationFlags.Nonlinearity;

            foreach (var mp in aup.ModuleParameters)
            {
                // Every module gets the same averaging count from the spec.
                mp.Average.Value = Q2_average;
            }

            // The parameter object is written back and applied, so the changes take effect before
            // any reference is taken.
            smu.SetUnitParameter(aup);
            smu.ApplyParameter();

            // Shows the applied measurement parameters as a status message.
            ShowMeasParaAsStatusMessage(smu);
            // Blocks the calling thread for two seconds after the status message and before the
            // references are taken.
            Thread.Sleep(2000);
        }


    }

    #endregion // private functions
}

#pragma warning restore IDE0060
