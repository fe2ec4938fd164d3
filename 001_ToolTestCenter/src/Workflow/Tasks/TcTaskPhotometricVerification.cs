/*
 * Runs a spectrometer photometric check against reference standards. Through callbacks it asks the
 * operator to place each standard, refreshes the internal reference, and measures the standard. It
 * then subtracts the interpolated reference spectrum from each measurement and records the
 * smallest and largest deviation outside two optional wavelength exclusion windows.
 * ExecuteOperations runs these steps in a fixed order: measure, calculate, write the difference
 * file, build protocol rows, then push values into the quality data store. MeasuredSpectralData
 * and ResultDataMinMax carry data between the steps. Spec parameters loaded by
 * InitializeParameters choose between a gray-only run and a black, gray and white run, and supply
 * the nominal limits.
 */
using INTF = CALREFEN.Common;
using CALREFEN;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.IO.Extensions;
using CALREFEN.Common.Utility;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.PhotometricVerification;
using Tool.TestCenter.Tests;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.FieldService;
using Tool.TestCenter.Workflow.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using CALREFEN.IO;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.ConfigData.Attributes;

namespace Tool.TestCenter.Workflow.Tasks
{
    /// <summary>
    /// Execute operations to verify the photometric accuracy of the spectrometer device by measurements with reference standards (Test Center QV-08 Photometric Verification).
    /// If the <see cref="TcTaskPhotometricVerification"/> saves <see cref="TcTaskPhotometricVerification.PhotometricVerificationResult"/>, use property <see cref="TcTaskPhotometricVerification.PhotometricVerificationResult"/>.
    /// </summary>
    [TaskName("TC-QV.08_OLD")]
    public class TcTaskPhotometricVerification : TcTaskDataProviderSupport
    {
        private const string TestDescription = "Photometric Accuracy";
        private const string TestProtocolIdentifierPrefix = "qv8";

        /// <summary>
        /// Operator prompt callback: it receives the localized instruction for placing a standard
        /// and returns false to abort the run before that standard is measured.
        /// </summary>
        private Func<string, bool> _requestInputVerificationStepCanBeDone;
        /// <summary>
        /// Progress callback taking the action, a text, a string array (null at every call in this
        /// class) and a flag that is false when a step starts and true when it ends or fails.
        /// </summary>
        protected Action<TcTaskCurrentAction, string, string[], bool> _currentAction;
        protected ISpectrometerDevice _spectrometerDevice;
        private string _path2ReferenceMeasurementHistory;
        /// <summary>
        /// Result directory resolved by Initialize through GetHwDeviceDependentResultDir;
        /// CheckAndSaveChannelScan returns false while it is null.
        /// </summary>
        protected string _saveMeasurementsPath;
        /// <summary>
        /// Reference file paths; GetInputRequestMsg reads black, gray and white at indices 0, 1 and
        /// 2, and GetDescriptionPostfixStandard indexes them by the standard type's integer value.
        /// </summary>
        protected string[] _fileNamesReferenceStandards;
        /// <summary>
        /// Spectra measured in the current run, in measurement order; the calculation indexes it by
        /// standard type in full mode and uses its first item in gray-only mode.
        /// </summary>
        protected List<CALREFEN.Common.Data.Spectrum> MeasuredSpectralData;

        /// <summary>
        /// Per evaluated standard: the smallest and largest difference to the reference, as
        /// fractions, and the difference spectrum itself. It is filled by
        /// ExecutePhotometricCalculations and read by the result-file and protocol steps.
        /// </summary>
        protected Dictionary<PhotometricVerificationStandardType, (double min, double max, CALREFEN.Common.Data.Spectrum minmax)>
            ResultDataMinMax;

        /// <summary>
        /// Protocol rows of the last run, rebuilt by GenerateProtocolData and copied into the
        /// quality data store by TryUpdateProtocolForPdfAndIni.
        /// </summary>
        public PhotometricVerificationResult PhotometricVerificationResult { get; private set; }


        /// <summary>
        /// Creates the empty collections and result object. Initialize must still be called before
        /// ExecuteOperations, because the device, callbacks and file names are set only there.
        /// </summary>
        public TcTaskPhotometricVerification()
        {
            _parametersAreInitialized = false;
            MeasuredSpectralData = new List<CALREFEN.Common.Data.Spectrum>();
            ResultDataMinMax =
                new Dictionary<PhotometricVerificationStandardType, (double min, double max, Spectrum minmax)>();
            Verbose = false;
            PhotometricVerificationResult = new PhotometricVerificationResult();
            LogWarn("TcQv08PhotometricVerification is now a TcTaskRegistrar. Continue using deprecated code.");
        }

        /// <summary>
        /// Stores the device, history path, reference files and callbacks, resolves the result
        /// directory, and loads the spec parameters for specName; every later step of
        /// ExecuteOperations depends on these values.
        /// </summary>
        public virtual void Initialize(ISpectrometerDevice spectrometerDevice,
            string path2ReferenceMeasurementHistory,
            string[] fileNamesReferenceStandards,
            Func<string, bool> requestInputVerificationStepCanBeDone,
            Action<TcTaskCurrentAction, string, string[], bool> currentAction,
            string specName)
        {
            _spectrometerDevice = spectrometerDevice;
            _path2ReferenceMeasurementHistory = path2ReferenceMeasurementHistory;
            _fileNamesReferenceStandards = fileNamesReferenceStandards;
            _requestInputVerificationStepCanBeDone = requestInputVerificationStepCanBeDone;
            _currentAction = currentAction;
            _saveMeasurementsPath = GetHwDeviceDependentResultDir();
            InitializeParameters(specName);
            LogInfo($"Initialized specName={specName}");
        }

        /// <summary>
        /// Cache state for InitializeParameters; _lastSpecName holds the spec name that was last
        /// loaded successfully.
        /// </summary>
        private bool _parametersAreInitialized;
        private string _lastSpecName;

        /// <summary>
        /// Reloads spec parameters only when none are loaded yet or specName differs ignoring case.
        /// Example: after SpecA loads, a call with speca returns the cached true without reloading.
        /// A failed load sets the cached name to null, so the next call retries.
        /// </summary>
        public override bool InitializeParameters(string specName)
        {
            if (!_parametersAreInitialized
                || string.Compare(specName, _lastSpecName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                _parametersAreInitialized = base.InitializeParameters(specName);
                _lastSpecName = _parametersAreInitialized ? specName : null;
            }

            return _parametersAreInitialized;
        }

        /// <summary>
        /// Measures the standards the mode requires and saves all scans in one file. Returns false
        /// when the operator declines a prompt or a measurement step fails. Any exception, for
        /// example from device initialization, is logged and also gives false.
        /// </summary>
        protected virtual bool ExecuteMeasurementOperations(DateTime dateTime)
        {
            // The list is rebuilt for each run; the calculation indexes it by position, so spectra
            // left over from an earlier run would shift every index.
            MeasuredSpectralData.Clear();

            try
            {
                ExecuteStepInitializeDevice();

                // The calculation reads MeasuredSpectralData[(int)verifyType], so the measuring
                // order black, gray, white must match the integer values of
                // PhotometricVerificationStandardType. GetInputRequestMsg assumes the same 0, 1, 2
                // order for the reference file names.
                if (UseWhiteBlackStandardsAgain())
                {
                    if (!TriggerManualActionBlackStandard())
                    {
                        return false;
                    }
                }

                // The gray standard is measured in both modes; in gray-only mode it is the single
                // spectrum in the list.
                if (!TriggerManualActionGrayStandard())
                {
                    return false;
                }

                if (UseWhiteBlackStandardsAgain())
                {
                    if (!TriggerManualActionWhiteStandard())
                    {
                        return false;
                    }
                }

                LogInfo("Try save all ChannelScanResults");

                GetWorkflowController();
                var resultFilenameNamePrefix = this.GetResultFilenameNamePrefix(dateTime);
                // Writes every spectrum of this run into one file. The prefix comes from the
                // dateTime that is later passed to the difference-file and calculation-step
                // writers too.
                TrySaveAllChannelScanResults($"{resultFilenameNamePrefix}_PhotometricVerification.dat");
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs one complete verification. A single dateTime is taken at the start and passed down,
        /// so the file names of the run's outputs are built from one timestamp. Returns Failed only
        /// when measuring fails; a failed calculation leaves ResultDataMinMax empty or partial, so
        /// fewer or no rows are produced.
        /// </summary>
        public override TcTaskResult ExecuteOperations()
        {
            LogInfo("ExecuteOperations started.");
            PhotometricVerificationResult.Reset();
            DateTime dateTime = CalrefenDateTime.Now;

            if (!ExecuteMeasurementOperations(dateTime))
            {
                LogError("ExecuteMeasurementOperations failed.");
                return TcTaskResult.Failed;
            }

            LogInfo("ExecutePhotometricCalculations");
            // On failure this logs the error and reports it through _currentAction, and the
            // following steps work on whatever ResultDataMinMax holds.
            ExecutePhotometricCalculations(dateTime);

            LogInfo("ComputeAndSaveResultData");
            ComputeAndSaveResultData(dateTime);

            LogInfo("GenerateProtocolData");
            GenerateProtocolData();

            // This check comes after the result files are written. A missing store therefore keeps
            // the measurement and difference files but ends the task with AbortAndSummaryPage.
            if (TcQualityDataStore == null)
            {
                LogWarn("TcQualityDataStore is not initialized.");
                return TcTaskResult.AbortAndSummaryPage;
            }

            LogInfo("UpdateProtocolForPdfAndIni");
            TryUpdateProtocolForPdfAndIni(PhotometricVerificationResult);
            LogInfo("ExecuteOperations finished.");
            return TcTaskResult.Continue;
        }

        /// <summary>
        /// Writes one file holding the difference spectrum of every evaluated standard.
        /// Reflectance-type (R) differences are scaled to percent together with their logged min
        /// and max; example: min -0.012 and max 0.008 are logged as -1.2 and 0.8. Other types are
        /// written unchanged. The directory is created if missing.
        /// </summary>
        protected void ComputeAndSaveResultData(DateTime dateTime)
        {
            MetaDataSpectrumCollection metaDataSpectrums = new MetaDataSpectrumCollection();

            foreach (var verifyType in ResultDataMinMax.Keys)
            {
                ResultDataMinMax.TryGetValue(verifyType, out var tupleResultData);
                CALREFEN.Common.Data.Spectrum differenceSpectrum;
                double min;
                double max;

                if (tupleResultData.minmax.Type == CALREFEN.Common.Data.SpectrumType.R)
                {
                    differenceSpectrum = ConvertToPercent(tupleResultData.minmax);
                    min = tupleResultData.min * 100;
                    max = tupleResultData.max * 100;
                }
                else
                {
                    differenceSpectrum = tupleResultData.minmax;
                    min = tupleResultData.min;
                    max = tupleResultData.max;
                }

                LogInfo($"{verifyType}: min={min}, max={max}");

                var metaDataSpectrum = ResultWriter.PrepareMetaDataSpectrum(new SpectrumResult(differenceSpectrum),
                    ResultValidityPersistenceMode.ComputedByMathPackage, false);

                metaDataSpectrums.Add(metaDataSpectrum);
            }

            if (!Directory.Exists(_saveMeasurementsPath))
            {
                Directory.CreateDirectory(_saveMeasurementsPath);
            }   

            GetWorkflowController();
            var resultFilenameNamePrefix = this.GetResultFilenameNamePrefix(dateTime);

            SpectralFileReadWriteExtensions.WriteSpectrumFile(Path.Combine(_saveMeasurementsPath,
                $"{resultFilenameNamePrefix}_Photo_dR.dat"), metaDataSpectrums);
        }

        /// <summary>
        /// Turns ResultDataMinMax into rows of PhotometricVerificationResult. Full mode builds one
        /// row per entry; gray-only mode builds a single gray row from the first entry. Each row
        /// keeps the deviation of larger magnitude as Actual and compares its absolute value with
        /// the nominal limit from the matching side of the spec.
        /// </summary>
        protected void GenerateProtocolData()
        {
            PhotometricVerificationResult.Reset();

            if (UseWhiteBlackStandardsAgain())
            {
                foreach (var verifyType in ResultDataMinMax.Keys)
                {
                    ResultDataMinMax.TryGetValue(verifyType, out var tupleResultData);
                    PhotometricVerificationResultRow photometricVerificationResultRow =
                        new PhotometricVerificationResultRow
                        {
                            CalculatedMin = tupleResultData.min * 100.0,
                            CalculatedMax = tupleResultData.max * 100.0
                        };
                    double abs4min = Math.Abs(photometricVerificationResultRow.CalculatedMin);
                    double abs4max = Math.Abs(photometricVerificationResultRow.CalculatedMax);
                    // Example: min -0.012 and max 0.008 become -1.2 and 0.8 percent. Because
                    // |-1.2| > |0.8|, Actual is -1.2 with its sign kept. On equal magnitudes the
                    // max side is chosen.
                    photometricVerificationResultRow.Actual = abs4min > abs4max
                        ? photometricVerificationResultRow.CalculatedMin
                        : photometricVerificationResultRow.CalculatedMax;
                    photometricVerificationResultRow.StandardType = verifyType;

                    // The nominal comes from the min-table parameter when the min side dominated
                    // and from the max-table parameter otherwise. A missing parameter gives 0, so
                    // the row then passes QC only if Actual is 0.
                    switch (verifyType)
                    {
                        case PhotometricVerificationStandardType.Black:
                            photometricVerificationResultRow.Nominal = abs4min > abs4max
                                ? Math.Abs(Qv8NomMinRefMin ?? 0.0)
                                : Math.Abs(Qv8NomMinRefMax ?? 0.0);
                            photometricVerificationResultRow.ReferenceStandardDescription = "Black cavity";
                            break;
                        case PhotometricVerificationStandardType.Gray:
                            photometricVerificationResultRow.Nominal = abs4min > abs4max
                                ? Math.Abs(Qv8NomMin ?? 0.0)
                                : Math.Abs(Qv8NomMax ?? 0.0);
                            photometricVerificationResultRow.ReferenceStandardDescription =
                                GetDescriptionPostfixStandard(verifyType) ?? "";
                            break;
                        case PhotometricVerificationStandardType.White:
                            photometricVerificationResultRow.Nominal = abs4min > abs4max
                                ? Math.Abs(Qv8NomMaxRefMin ?? 0.0)
                                : Math.Abs(Qv8NomMaxRefMax ?? 0.0);
                            string descriptionPostfixStandard1 = GetDescriptionPostfixStandard(verifyType);
                            photometricVerificationResultRow.ReferenceStandardDescription =
                                descriptionPostfixStandard1 ?? "";
                            // The white row is the only one that sets CzIdentNoStandard, which
                            // TryUpdateProtocolForPdfAndIni writes into the qv8_id_ref entry;
                            // gray-only mode does not set it here.
                            PhotometricVerificationResult.CzIdentNoStandard = descriptionPostfixStandard1;
                            break;
                    }

                    // MeasuredIdx is the standard's integer value, the same index the calculation
                    // used into MeasuredSpectralData.
                    photometricVerificationResultRow.MeasuredIdx = (int)verifyType;
                    // QC passes when the deviation magnitude is at most the nominal limit, as the
                    // protocol test result is declared LessThanOrEqual.
                    photometricVerificationResultRow.Qc =
                        new bool?(Math.Abs(photometricVerificationResultRow.Actual) <=
                                  photometricVerificationResultRow.Nominal);
                    photometricVerificationResultRow.WaveLengthMin = tupleResultData.minmax.MinWavelength;
                    photometricVerificationResultRow.WaveLengthMax = tupleResultData.minmax.MaxWavelength;
                    // ReferenceStandardName is set to the same Qv8Standard value on every row.
                    PhotometricVerificationResult.ReferenceStandardName = Qv8Standard;
                    PhotometricVerificationResult.Rows.Add(photometricVerificationResultRow);
                }
            }
            else if (ResultDataMinMax.Keys.Count > 0)
            {
                // In gray-only mode ExecutePhotometricCalculations adds nothing but the gray
                // result, so the first key is that entry.
                ResultDataMinMax.TryGetValue(ResultDataMinMax.Keys.First(), out var tupleResultData);
                PhotometricVerificationResultRow photometricVerificationResultRow =
                    new PhotometricVerificationResultRow
                    {
                        CalculatedMin = tupleResultData.min * 100.0, CalculatedMax = tupleResultData.max * 100.0
                    };
                double abs4min = Math.Abs(photometricVerificationResultRow.CalculatedMin);
                double abs4max = Math.Abs(photometricVerificationResultRow.CalculatedMax);
                photometricVerificationResultRow.Actual = abs4min > abs4max
                    ? photometricVerificationResultRow.CalculatedMin
                    : photometricVerificationResultRow.CalculatedMax;
                // Index 0 holds because the gray scan is the first and only spectrum measured in
                // this mode.
                photometricVerificationResultRow.MeasuredIdx = 0;
                // Gray-only mode uses the plain qv8_nom limits from the min and max tables, chosen
                // by the dominant side as in the full branch.
                photometricVerificationResultRow.Nominal = abs4min > abs4max
                    ? Math.Abs(Qv8NomMin ?? 0)
                    : Math.Abs(Qv8NomMax ?? 0);
                photometricVerificationResultRow.Qc =
                    new bool?(Math.Abs(photometricVerificationResultRow.Actual) <=
                              photometricVerificationResultRow.Nominal);
                // The row is typed Gray so that TryUpdateProtocolForPdfAndIni finds it for the
                // qv8_id entry.
                photometricVerificationResultRow.StandardType = PhotometricVerificationStandardType.Gray;
                photometricVerificationResultRow.ReferenceStandardDescription =
                    GetDescriptionPostfixStandard(photometricVerificationResultRow.StandardType) ?? "";
                photometricVerificationResultRow.WaveLengthMin = tupleResultData.minmax.MinWavelength;
                photometricVerificationResultRow.WaveLengthMax = tupleResultData.minmax.MaxWavelength;
                PhotometricVerificationResult.ReferenceStandardName = Qv8Standard;
                PhotometricVerificationResult.Rows.Add(photometricVerificationResultRow);
            }
        }

        /// <summary>
        /// Derives a short label for a standard from its reference file name at index
        /// (int)verifyType. Example: a path ending in gray_S1.dat gives gray_S1, which splits at
        /// underscores into gray and S1, so S1 is returned. A name without an underscore is
        /// returned whole. A missing array, an array that is too short or a null entry yields a
        /// fixed NotAvailable text instead of null. The name must contain a dot, because the
        /// extension is cut at its last one.
        /// </summary>
        private string GetDescriptionPostfixStandard(PhotometricVerificationStandardType verifyType)
        {
            int standardIdx = (int)verifyType;
            if (_fileNamesReferenceStandards == null || (_fileNamesReferenceStandards.Length - 1) < standardIdx)
            {
                return "_fileNamesReferenceStandards.NotAvailable";
            }

            if (_fileNamesReferenceStandards[standardIdx] == null)
            {
                return $"_fileNamesReferenceStandards[{standardIdx}].NotAvailable";
            }

            FileInfo fileInfoReferenceStandard = new FileInfo(_fileNamesReferenceStandards[standardIdx]);

            string fileNameWithoutExtension = fileInfoReferenceStandard.Name.Substring(0,
                fileInfoReferenceStandard.Name.LastIndexOf('.'));
            string[] splits = fileNameWithoutExtension.Split('_');

            if (splits.Length > 1)
            {
                return splits[1];
            }

            return fileNameWithoutExtension;
        }

        /// <summary>
        /// Loads the reference spectra for _fileNamesReferenceStandards. The calculation indexes
        /// the returned list by (int)verifyType, so it must keep the order of the file names.
        /// </summary>
        protected List<CALREFEN.Common.Data.Spectrum> GetSpectralDataReferenceStandards()
        {
            var spectralDataReferenceStandards = PhotometricVerificationManager
                .PrepareSpectralDataReferenceStandardsFromFiles(_fileNamesReferenceStandards, LogInfo);
            return spectralDataReferenceStandards;
        }

        /// <summary>
        /// Accepts a scan whose first spectral channel is neither invalid nor unsafe. Returns false
        /// without throwing when the save path, the scan or the first channel's data is missing.
        /// With saveChannelScan set, the raw scan is written first; the one caller here passes
        /// false. A rejected spectrum leads to an error file followed by a
        /// TcTaskOperationException.
        /// </summary>
        private bool CheckAndSaveChannelScan(ChannelScan channelScan, string filePrefix,
            PhotometricVerificationStandardType verifyMode, bool saveChannelScan)
        {
            if (_saveMeasurementsPath == null || channelScan == null)
            {
                return false;
            }

            CALREFEN.Common.Data.Spectrum spectrum = channelScan.GetSpectralChannelDataArray().FirstOrDefault()?.Data;
            if (spectrum == null)
            {
                LogInfo($"CheckAndSaveChannelScan spectrum is null.");
                return false;
            }

            if (saveChannelScan)
            {
                MetaDataSpectrum metaDataSpectrum = ResultWriter.PrepareMetaDataSpectrum(new SpectrumResult(spectrum),
                    ResultValidityPersistenceMode.ComputedByMathPackage, false);

                SpectralFileReadWriteExtensions.WriteSpectrumFile(Path.Combine(_saveMeasurementsPath,
                    $"{filePrefix}_{verifyMode}_PhotometricVerification.dat"), metaDataSpectrum);
            }

            if (!spectrum.ExtendedInfo.IsInvalid && !spectrum.ExtendedInfo.IsUnsafe)
            {
                return true;
            }

            LogInfo($"CheckAndSaveChannelScan spectrum IsInvalid={spectrum.ExtendedInfo.IsInvalid}, IsUnsafe={spectrum.ExtendedInfo.IsUnsafe}");

            string fileName =
                Path.Combine(_saveMeasurementsPath,
                    $"{filePrefix}_{verifyMode}_PhotometricVerification_SpectrumInvalid_Error_photo.dat");

            // Adding the rejected spectrum first puts it into the error file together with the
            // spectra already measured in this run.
            MeasuredSpectralData.Add(channelScan.GetSpectralChannelDataArray().FirstOrDefault()?.Data);
            TrySaveAllChannelScanResults(fileName);

            // When both flags are set, InvalidMeasurement is reported in preference to
            // UnsaveMeasurement.
            if (spectrum.ExtendedInfo.IsInvalid)
            {
                throw new TcTaskOperationException(TcTaskErrorNumber.InvalidMeasurement,
                    GetLocalizableErrorMsg(TcTaskErrorNumber.InvalidMeasurement));
            }

            if (spectrum.ExtendedInfo.IsUnsafe)
            {
                throw new TcTaskOperationException(TcTaskErrorNumber.UnsaveMeasurement,
                    GetLocalizableErrorMsg(TcTaskErrorNumber.UnsaveMeasurement));
            }

            return false;
        }


        /// <summary>
        /// Wraps device initialization between a start notification (false) and a finish
        /// notification (true). An exception from EnsureInitialization skips the finish
        /// notification and reaches the catch in ExecuteMeasurementOperations.
        /// </summary>
        private void ExecuteStepInitializeDevice()
        {
            string textRequestInput = GetActionMsg(TcTaskCurrentAction.InitializingHwDevice);
            _currentAction?.Invoke(TcTaskCurrentAction.InitializingHwDevice, textRequestInput, null, false);
            TcHardwareDeviceManager.EnsureInitialization(_spectrometerDevice, 5);
            _currentAction?.Invoke(TcTaskCurrentAction.InitializingHwDevice, textRequestInput, null, true);
        }

        /// <summary>
        /// Computes the minimum and maximum deviation of each standard into ResultDataMinMax and
        /// reports start and finish through _currentAction. On any exception, including a missing
        /// spectrum or reference index, it logs, reports the message with the finished flag set,
        /// and returns false with the dictionary possibly partly filled.
        /// </summary>
        protected bool ExecutePhotometricCalculations(DateTime dateTime)
        {
            ResultDataMinMax.Clear();

            try
            {
                string textRequestInput = GetActionMsg(TcTaskCurrentAction.ExecutePhotometricCalculation);
                _currentAction?.Invoke(TcTaskCurrentAction.ExecutePhotometricCalculation, textRequestInput, null, false);

                List<CALREFEN.Common.Data.Spectrum> spectralDataReferenceStandards = GetSpectralDataReferenceStandards();

                // full calculation uses (white, black and graystandards)
                if (UseWhiteBlackStandardsAgain())
                {
                    // Iterates every enum value and reads the spectrum and reference at its
                    // integer value. Full mode therefore needs one measured spectrum and one
                    // reference per enum value, in that order; a missing one throws and is handled
                    // by the catch below.
                    foreach (var verifyType in typeof(PhotometricVerificationStandardType).GetEnumValues().OfType<PhotometricVerificationStandardType>())
                    {
                        var singleValidationStandardType = (int)verifyType;
                        (double min, double max, CALREFEN.Common.Data.Spectrum minmax) photometricDeviationResult =
                            ExecutePhotometricCalculationSingleStandard(MeasuredSpectralData[singleValidationStandardType],
                                spectralDataReferenceStandards[singleValidationStandardType], verifyType, dateTime);
                        ResultDataMinMax.Add(verifyType, photometricDeviationResult);
                    }
                }
                else
                {
                    // Gray-only mode pairs the single measured spectrum with the reference at the
                    // gray index.
                    const PhotometricVerificationStandardType standardType = PhotometricVerificationStandardType.Gray;
                    (double min, double max, CALREFEN.Common.Data.Spectrum minmax) photometricDeviationResult =
                        ExecutePhotometricCalculationSingleStandard(MeasuredSpectralData.First(), spectralDataReferenceStandards[(int)standardType], 
                            standardType, dateTime);
                    ResultDataMinMax.Add(standardType, photometricDeviationResult);
                }

                _currentAction?.Invoke(TcTaskCurrentAction.ExecutePhotometricCalculationFinished, textRequestInput, null, true);
                return true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                _currentAction?.Invoke(TcTaskCurrentAction.ExecutePhotometricCalculation, ex.Message, null, true);
                return false;
            }
        }

        /// <summary>
        /// Subtracts the reference from the measured spectrum on the sample's wavelength grid. It
        /// returns the smallest and largest difference outside the exclusion windows, together with
        /// the difference spectrum typed R. Example: a sample of 0.512 and an interpolated
        /// reference of 0.500 at one wavelength give a difference of 0.012 there.
        /// </summary>
        protected (double min, double max, CALREFEN.Common.Data.Spectrum minmax) ExecutePhotometricCalculationSingleStandard(CALREFEN.Common.Data.Spectrum sampleSpectralData,
                CALREFEN.Common.Data.Spectrum referenceStandardsData,
            PhotometricVerificationStandardType verifyType, DateTime dateTime)
        {
            // A missing reference becomes an all-zero spectrum on the sample wavelengths, so the
            // difference equals the sample itself.
            if (referenceStandardsData == null)
            {
                // no reference data, no deviation to reference standard)
                referenceStandardsData =
                    new CALREFEN.Common.Data.Spectrum(new double[sampleSpectralData.WavelengthArray.Data[0].Length],
                        sampleSpectralData.WavelengthArray.Data[0]);
            }

            // The reference is brought to fractions before interpolation. Example: a reference
            // stored in percent with a maximum of 85 exceeds 1.5 and is divided by 100, giving
            // 0.85.
            CALREFEN.Common.Data.Spectrum referenceStandardsInterpolated = ConvertFromPercentIfRequired(referenceStandardsData)
                .InterpolateTo((double[])sampleSpectralData.WavelengthArray,false);
            var differenceSpectrum = sampleSpectralData - referenceStandardsInterpolated;

            LogInfo($"DifferenceSpectrum calculated SpectralRange={differenceSpectrum.SpectralRange}");
            // Typing the result R makes ComputeAndSaveResultData and the verbose output scale it
            // to percent.
            differenceSpectrum.Type = CALREFEN.Common.Data.SpectrumType.R;

            // With Verbose set, the percent-scaled sample, difference and interpolated reference
            // are written together into one file per standard in the CalculationSteps folder.
            if (Verbose)
            {
                var metaDataSpectrumCollection = new MetaDataSpectrumCollection();

                var sampleMetaDataSpectrum = ResultWriter.PrepareMetaDataSpectrum(
                    new SpectrumResult(ConvertToPercentIfSpectrumIsOfReflectionType(sampleSpectralData)),
                    ResultValidityPersistenceMode.ComputedByMathPackage, false);
                metaDataSpectrumCollection.Add(sampleMetaDataSpectrum);

                var differenceMetaDataSpectrum = ResultWriter.PrepareMetaDataSpectrum(
                    new SpectrumResult(ConvertToPercentIfSpectrumIsOfReflectionType(differenceSpectrum)),
                    ResultValidityPersistenceMode.ComputedByMathPackage, false);
                metaDataSpectrumCollection.Add(differenceMetaDataSpectrum);

                var referenceStandardMetaDataSpectrum = ResultWriter.PrepareMetaDataSpectrum(
                    new SpectrumResult(ConvertToPercentIfSpectrumIsOfReflectionType(referenceStandardsInterpolated)),
                    ResultValidityPersistenceMode.ComputedByMathPackage, false);
                metaDataSpectrumCollection.Add(referenceStandardMetaDataSpectrum);

                TrySaveCalculationStepResults(metaDataSpectrumCollection, $"calcSteps_{verifyType}", dateTime);
            }

            // Both searches skip indices whose wavelength falls inside an exclusion window. The
            // returned indices are used only to log the wavelengths of the extremes.
            var (maxIdx, maxVal) = GetMax(differenceSpectrum, (valueIdx =>
                MustWaveLengthBeExcluded(valueIdx, differenceSpectrum.WavelengthArray.Data[0])));
            var (minIdx, minVal) = GetMin(differenceSpectrum, (valueIdx =>
                MustWaveLengthBeExcluded(valueIdx, differenceSpectrum.WavelengthArray.Data[0])));

            var wavelengthMax = differenceSpectrum.WavelengthArray[maxIdx];
            var wavelengthMin = differenceSpectrum.WavelengthArray[minIdx];
            LogInfo($"differenceSpectrum.WavelengthArray={differenceSpectrum.WavelengthArray.Data[0].Length}");
            LogInfo($"counter={verifyType} maxIdx={maxIdx} maxVal={maxVal} wavelength={wavelengthMax}");
            LogInfo($"counter={verifyType} minIdx={minIdx} minVal={minVal} wavelength={wavelengthMin}");

            return (min: minVal, max: maxVal, minmax: differenceSpectrum);
        }

        /// <summary>
        /// Leaves every type other than R unchanged, so spectra already in percent are not scaled
        /// again.
        /// </summary>
        private Spectrum ConvertToPercentIfSpectrumIsOfReflectionType(CALREFEN.Common.Data.Spectrum spectrum)
        {
            if (spectrum.Type != CALREFEN.Common.Data.SpectrumType.R)
            {
                return spectrum;
            }

            return ConvertToPercent(spectrum);
        }

        /// <summary>
        /// Tells whether the wavelength at valueIdx lies in one of two optional exclusion windows.
        /// A window counts only when both of its bounds are set, and both bounds are inclusive.
        /// Example: window 1 from 380 to 400 excludes 380, 390 and 400 but not 401.
        /// </summary>
        bool MustWaveLengthBeExcluded(int valueIdx, double[] waveLengthArray)
        {
            double waveLength = waveLengthArray[valueIdx];

            if (WaveLengthMinExclude1.HasValue && WaveLengthMaxExclude1.HasValue)
            {
                if (waveLength >= WaveLengthMinExclude1.Value && waveLength <= WaveLengthMaxExclude1.Value)
                {
                    return true;
                }
            }

            if (WaveLengthMinExclude2.HasValue && WaveLengthMaxExclude2.HasValue)
            {
                if (waveLength >= WaveLengthMinExclude2.Value && waveLength <= WaveLengthMaxExclude2.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When true, ExecutePhotometricCalculationSingleStandard saves intermediate spectra; the
        /// constructor sets it to false.
        /// </summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// Scans all rows of the spectrum's data for the largest value that mustBeExcluded does not
        /// reject; the filter receives the column index only. The row is tracked, but only the
        /// column index is returned. If every point is excluded or there is no data, the result is
        /// index 0 with double.MinValue. Ties keep the first occurrence because the comparison is
        /// strict.
        /// </summary>
        public (int maxIdx, double maxVal) GetMax(CALREFEN.Common.Data.Spectrum spectrum,
            Func<int, bool> mustBeExcluded = null)
        {
            int[] maxIdxArray = new int[2];
            double maxVal = double.MinValue;

            var data = (spectrum as CALREFEN.Common.Data.SpectralArgument).Data;
            for (int j = 0; j < data.Length; j++)
            {
                for (int i = 0; i < data[j].Length; i++)
                {
                    if (mustBeExcluded != null && mustBeExcluded(i))
                    {
                        continue;
                    }

                    double val = data[j][i];
                    if (val > maxVal)
                    {
                        maxVal = val;
                        maxIdxArray[0] = j;
                        maxIdxArray[1] = i;
                    }
                }
            }

            return (maxIdxArray[1], maxVal);
        }
        /// <summary>
        /// Mirror of GetMax for the smallest value. When nothing qualifies it returns index 0 with
        /// double.MaxValue, and ties keep the first occurrence.
        /// </summary>
        public (int minIdx, double minVal) GetMin(CALREFEN.Common.Data.Spectrum spectrum, Func<int, bool> mustBeExcluded = null)
        {
            int[] minIdxArray = new int[2];
            double minVal = double.MaxValue;

            var data = (spectrum as CALREFEN.Common.Data.SpectralArgument).Data;
            for (int j = 0; j < data.Length; j++)
            {
                for (int i = 0; i < data[j].Length; i++)
                {
                    if (mustBeExcluded != null && mustBeExcluded(i))
                    {
                        continue;
                    }
                    double val = data[j][i];
                    
                    if (val < minVal)
                    {
                        minVal = val;
                        minIdxArray[0] = j;
                        minIdxArray[1] = i;
                    }
                }
            }

            return (minIdxArray[1], minVal);
        }

        /// <summary>
        /// Scales the spectrum to fractions when it is typed RPercent or its maximum exceeds 1.5,
        /// and types the result R in either case; otherwise it is returned as given. The threshold
        /// lets percent values of another type be detected by magnitude, while a fractional
        /// spectrum with a maximum of 1.2 is left alone.
        /// </summary>
        protected static Spectrum ConvertFromPercentIfRequired(Spectrum spectrum)
        {
            if (spectrum.Type == CALREFEN.Common.Data.SpectrumType.RPercent ||
                spectrum.Type == CALREFEN.Common.Data.SpectrumType.RPercent || spectrum.Max > 1.5)
            {
                spectrum /= 100.0;
                spectrum.Type = spectrum.Type == CALREFEN.Common.Data.SpectrumType.RPercent
                    ? CALREFEN.Common.Data.SpectrumType.R
                    : CALREFEN.Common.Data.SpectrumType.R;
            }

            return spectrum;
        }

        /// <summary>
        /// Multiplies a spectrum typed R by 100 and retypes it RPercent. Any other type, including
        /// RPercent, is returned unchanged, so applying it twice does not scale twice.
        /// </summary>
        protected static Spectrum ConvertToPercent(Spectrum spectrum)
        {
            if (spectrum.Type == CALREFEN.Common.Data.SpectrumType.R ||
                spectrum.Type == CALREFEN.Common.Data.SpectrumType.R)
            {
                spectrum *= 100.0;
                spectrum.Type = spectrum.Type == CALREFEN.Common.Data.SpectrumType.R
                    ? CALREFEN.Common.Data.SpectrumType.RPercent
                    : CALREFEN.Common.Data.SpectrumType.RPercent;
            }

            return spectrum;
        }

        /// <summary>
        /// Builds the fixed compensation flag set that the measurement step requests from the
        /// spectral unit before each photometric scan; that step logs the set in hexadecimal.
        /// </summary>
        public static ModuleCompensationFlags GeModuleCompensationFlags()
        {
            var flags = (ModuleCompensationFlags)(0x20 | 0x8000 | 0x100000 | 0x400000 | 0x1000000 |
                                                  0x8000000 | 0x10000000 | 0x8);
            return flags;
        }

        /// <summary>
        /// Uses the first spectral measurement unit of the device. It deinitializes the unit, sets
        /// the compensation flags and an averaging of 10 samples on every spectrum source,
        /// initializes the unit again, and reads one channel scan. Returns false with channelScan
        /// null when the device has no such unit.
        /// </summary>
        private bool ExecuteMeasurementPhotometricVerification(ISpectrometerDevice dev, out ChannelScan channelScan, PhotometricVerificationStandardType verifyType, IReferencingService referenceService)
        {
            string strVerifyType = verifyType.ToString();

            IComposableCollection<IMeasurementUnit> measureModules = dev.MeasurementUnits;
            channelScan = null;
            foreach (var module in measureModules)
            {
                if (module is SpectralMeasurementUnitBase spectralMeasurementUnit)
                {
                    spectralMeasurementUnit.DeInit();
                    spectralMeasurementUnit.RequestedCompensations = GeModuleCompensationFlags();
                    spectralMeasurementUnit.SpectrumSources.ForEach(ss => ss.SampleMeasurementAverage = 10);
                    string strCompensationFlags = $"{{ {(int)spectralMeasurementUnit.RequestedCompensations:x} }}";
                    LogInfo("ChannelScan [" + strVerifyType + "] - ModuleCompensationFlags=" + strCompensationFlags);
                    spectralMeasurementUnit.Init();
                    channelScan = module.Read();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes a new internal reference on the device's measurement units and stores it in the
        /// reference database. Throws TestRunnerException if the service cannot be initialized, and
        /// TcTaskOperationException, carrying tolerance level and detail, when the reference was
        /// not used. DeInit runs in finally whenever Init succeeded.
        /// </summary>
        public void RefreshInternalReference(ISpectrometerDevice dev, IReferencingService referenceService)
        {
            if (!referenceService.Init())
                throw new TestRunnerException("Cannot Initialize reference service.");

            try
            {
                // Every unit name is passed, so the reference covers all measurement units, while
                // the scan that follows reads only the first spectral unit.
                var measureUnits = dev.MeasurementUnits.Select(unit => unit.Name).ToArray();
                var flags = ReferencingServiceExecutionContextFlags.ThrowOnExecute |
                            ReferencingServiceExecutionContextFlags.StoreInReferenceDatabase;
                var executionResults = referenceService.InternalReference(measureUnits, flags);
                // Single() requires exactly one spectral reference result and throws if there are
                // none or several.
                var result = executionResults.OfType<SpectralReferenceMeasurementResult>().Single();
                if (!result.Used)
                {
                    LocalizableText exText = new LocalizableText(
                        "ErrorReferenceWasIgnored_ToleranceLevel {0}{1}",
                        result.ToleranceLevel, result.DetailedError);
                    LogWarn(exText.Localize());
                    throw new TcTaskOperationException(TcTaskErrorNumber.ReferenceMeasurementNotUsed, exText);
                }

                LogInfo(
                    $"New internal reference (Tolerance level {result.ToleranceLevel}): {(new LazyLocalizationString(result.DetailedError))}");
            }
            finally
            {
                referenceService.DeInit();
            }
        }

        /// <summary>
        /// Measures one standard from start to finish. When a history path is set, it registers a
        /// reference history service. It then refreshes the internal reference, scans, validates
        /// the scan and appends the spectrum to MeasuredSpectralData. Returns false on a failed
        /// scan or a rejected check; exceptions propagate to the calling TriggerManualAction
        /// method.
        /// </summary>
        public bool ExecuteMeasurementStandard(PhotometricVerificationStandardType verifyMode)
        {
            string refServName = GetReferencingServiceName();
            // The history service gets one pair of referencing service name and measurement unit
            // for each unit of the device.
            if (!string.IsNullOrEmpty(_path2ReferenceMeasurementHistory))
            {
                ServiceLocator.Add(new DatabaseReferenceHistoryService(
                    _path2ReferenceMeasurementHistory,
                    _spectrometerDevice.MeasurementUnits.Select(x => (refServName, x))),
                    true);
            }

            var referenceService = TcHardwareDeviceManager.GetReferencingService(refServName,
                _spectrometerDevice.MeasurementUnits, out var eventManager);

            try
            {
                // The internal reference is renewed before every standard, so each scan is taken
                // against a fresh reference.
                RefreshInternalReference(_spectrometerDevice, referenceService);

                if (!ExecuteMeasurementPhotometricVerification(_spectrometerDevice, out var channelScan,
                        verifyMode, referenceService))
                {
                    LogError("Error during channel scan.");
                    return false;
                }

                LogInfo($"{verifyMode}: ExecuteMeasurementPhotometricVerification success.");

                GetWorkflowController();
                // This prefix uses the current time rather than the run's dateTime; with saving
                // disabled it names only the error file CheckAndSaveChannelScan may write.
                var resultFilenameNamePrefix = this.GetResultFilenameNamePrefix(CalrefenDateTime.Now);

                if (!CheckAndSaveChannelScan(channelScan, resultFilenameNamePrefix, verifyMode, false))
                {
                    return false;
                }

                // This is the same first channel that CheckAndSaveChannelScan has just found to be
                // present and valid.
                MeasuredSpectralData.Add(channelScan.GetSpectralChannelDataArray().FirstOrDefault()?.Data);
                return true;
            }
            finally
            {
                // The finally removes and disposes the registered history service, so none remains
                // in the ServiceLocator between standards or after a failure.
                var srv = ServiceLocator.TryGet<IReferenceHistoryServiceV2>();
                if (srv != null)
                {
                    ServiceLocator.Remove(srv);
                    srv.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks the operator to place the white standard; a declined prompt returns false without
        /// measuring. Otherwise it reports the start, measures, and reports the finish with an
        /// empty text. A failed measurement becomes an exception so that, like any other exception
        /// here, it is reported through _currentAction with its message and ends in false.
        /// </summary>
        private bool TriggerManualActionWhiteStandard()
        {
            string textRequestInput =
                GetInputRequestMsg(TcTaskCurrentAction
                    .RequestInputWhiteStandard);
            if (!_requestInputVerificationStepCanBeDone(textRequestInput))
            {
                return false;
            }

            try
            {
                string textExecuteMeasurement = GetActionMsg(TcTaskCurrentAction.ExecuteMeasurementWhiteStandard);
                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementWhiteStandard, textExecuteMeasurement,
                    null, false);
                if (!ExecuteMeasurementStandard(PhotometricVerificationStandardType.White))
                {
                    throw new TcTaskOperationException(TcTaskErrorNumber.ExecuteMeasurementWhiteStandardFailed,
                        GetLocalizableErrorMsg(TcTaskErrorNumber.RequestInputWhiteStandardFailed));
                }

                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementWhiteStandard, "", null, true);
                return true;
            }
            catch (Exception ex)
            {
                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementWhiteStandard, ex.Message, null, true);
                return false;
            }
        }

        /// <summary>
        /// Same sequence for the gray standard, which runs in both modes. Here the action text is
        /// built before the try block, so an exception from GetActionMsg reaches the catch in
        /// ExecuteMeasurementOperations instead of _currentAction.
        /// </summary>
        private bool TriggerManualActionGrayStandard()
        {
            string textRequestInput =
                GetInputRequestMsg(TcTaskCurrentAction
                    .RequestInputPhotometricStandard);
            if (!_requestInputVerificationStepCanBeDone(textRequestInput))
            {
                return false;
            }

            string textExecuteMeasurement = GetActionMsg(TcTaskCurrentAction.ExecuteMeasurementPhotometricStandard);

            try
            {
                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementPhotometricStandard, textExecuteMeasurement, null,
                    false);
                if (!ExecuteMeasurementStandard(PhotometricVerificationStandardType.Gray))
                {
                    throw new TcTaskOperationException(TcTaskErrorNumber.ExecuteMeasurementPhotometricStandardFailed,
                        GetLocalizableErrorMsg(TcTaskErrorNumber.RequestInputPhotometricStandardFailed));
                }

                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementPhotometricStandard, "", null, true);
                return true;
            }
            catch (Exception ex)
            {
                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementPhotometricStandard, ex.Message, null, true);
                return false;
            }
        }

        /// <summary>
        /// Same sequence for the black standard, which is measured first in full mode.
        /// </summary>
        private bool TriggerManualActionBlackStandard()
        {
            string textRequestInput =
                GetInputRequestMsg(TcTaskCurrentAction
                    .RequestInputBlackStandard);

            if (!_requestInputVerificationStepCanBeDone(textRequestInput))
            {
                return false;
            }

            try
            {
                string textExecuteMeasurement = GetActionMsg(TcTaskCurrentAction.ExecuteMeasurementBlackStandard);
                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, textExecuteMeasurement, null, false);

                if (!ExecuteMeasurementStandard(PhotometricVerificationStandardType.Black))
                {
                    throw new TcTaskOperationException(TcTaskErrorNumber.ExecuteMeasurementBlackStandardFailed,
                        GetLocalizableErrorMsg(TcTaskErrorNumber.ExecuteMeasurementBlackStandardFailed));
                }

                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, "", null, true);
                return true;
            }
            catch (Exception ex)
            {
                _currentAction?.Invoke(TcTaskCurrentAction.ExecuteMeasurementBlackStandard, ex.Message, null, true);
                return false;
            }
        }

        /// <summary>
        /// Builds the localized prompt for placing a standard, filled with the device name and the
        /// reference file name without extension. Black, gray and white read file-name indices 0, 1
        /// and 2, so the array needs three entries for full mode and at least two for gray-only
        /// mode. Without a file name, a format key containing only {0} is chosen. Any other action
        /// falls back to GetActionMsg.
        /// </summary>
        private string GetInputRequestMsg(TcTaskCurrentAction action)
        {
            string fn = null;
            string msg = null;

            switch (action)
            {
                case TcTaskCurrentAction.RequestInputBlackStandard:
                    fn = _fileNamesReferenceStandards[0];
                    msg = string.IsNullOrEmpty(fn) ? "MESSAGE_REFERENCE_BLACK_MANUAL {0}" : "MESSAGE_REFERENCE_BLACK_MANUAL {0}{1}";
                    break;

                case TcTaskCurrentAction.RequestInputPhotometricStandard:
                    fn = _fileNamesReferenceStandards[1];
                    msg = string.IsNullOrEmpty(fn) ? "MESSAGE_REFERENCE_GRAY_MANUAL {0}" : "MESSAGE_REFERENCE_GRAY_MANUAL {0}{1}";
                    break;

                case TcTaskCurrentAction.RequestInputWhiteStandard:
                    fn = _fileNamesReferenceStandards[2];
                    msg = string.IsNullOrEmpty(fn) ? "MESSAGE_REFERENCE_WHITE_MANUAL {0}" : "MESSAGE_REFERENCE_WHITE_MANUAL {0}{1}";
                    break;

                default:
                    return GetActionMsg(action);
            }

            if (fn != null)
            {
                fn = Path.GetFileNameWithoutExtension(fn);
            }

            return string.Format(msg.Localize(), _spectrometerDevice.Name, fn);
        }

        /// <summary>
        /// Writes every spectrum collected so far in this run into one file in
        /// _saveMeasurementsPath, converting R spectra to percent first. It runs after all
        /// standards are measured and also when a measurement is rejected; this method does not
        /// create the directory.
        /// </summary>
        private void TrySaveAllChannelScanResults(string fileNameWithoutPath)
        {
            MetaDataSpectrumCollection metaDataSpectrumCollection = new MetaDataSpectrumCollection();

            foreach (var spectrum in MeasuredSpectralData)
            {
                MetaDataSpectrum metaDataSpectrum = ResultWriter.PrepareMetaDataSpectrum(
                    new SpectrumResult(ConvertToPercentIfSpectrumIsOfReflectionType(spectrum)),
                    ResultValidityPersistenceMode.ComputedByMathPackage, false);
                metaDataSpectrumCollection.Add(metaDataSpectrum);
            }

            SpectralFileReadWriteExtensions.WriteSpectrumFile(Path.Combine(_saveMeasurementsPath, fileNameWithoutPath),
                metaDataSpectrumCollection);
        }

        /// <summary>
        /// Writes one calculation-step file into a CalculationSteps subfolder of the result
        /// directory, creating the folder when needed. Example: calcStepId calcSteps_Gray gives the
        /// name prefix_QV08_calcSteps_Gray.dat.
        /// </summary>
        private void TrySaveCalculationStepResults(MetaDataSpectrumCollection dataSpectrumCollection, string calcStepId, DateTime dateTime)
        {
            string dirCalcSteps = Path.Combine(_saveMeasurementsPath, "CalculationSteps");
            if (!Directory.Exists(dirCalcSteps))
            {
                Directory.CreateDirectory(dirCalcSteps);
            }

            GetWorkflowController();
            var resultFilenameNamePrefix = this.GetResultFilenameNamePrefix(dateTime);

            SpectralFileReadWriteExtensions.WriteSpectrumFile(Path.Combine(dirCalcSteps,
                $"{resultFilenameNamePrefix}_QV08_{calcStepId}.dat"), dataSpectrumCollection);
        }

        /// <summary>
        /// Builds the protocol parameter text from wl_min and wl_max. encodedChar selects the HTML
        /// numeric character reference for the delta sign instead of the literal character; the
        /// protocol template passes true. A missing bound leaves an empty gap. Example: bounds 400
        /// and 700 give the range 400 nm ... 700 nm.
        /// </summary>
        public string GetFormattedProtocolResultParameterString(bool encodedChar)
        {
            if (encodedChar)
                return $"|{"&#916;"}R| {WaveLengthMin} nm ... {WaveLengthMax} nm"; // encoded "∆"
            else
                return $"|∆R| {WaveLengthMin} nm ... {WaveLengthMax} nm";
        }

        #region IProtocolResultDataProvider Members

        /// <summary>
        /// Builds the empty protocol template for this test after loading the spec parameters for
        /// the block's spec name. TryUpdateProtocolForPdfAndIni later fills the entries created
        /// here by identifier. Gray-only mode creates qv8_act1 against qv8_nom; full mode creates
        /// qv8_act1 to qv8_act3 for black, gray and white. Each limit here comes from the max
        /// table, and the values stay null until a run measures them.
        /// </summary>
        public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
        {
            InitializeParameters(testBlock.SpecName);

            TestData photometricVerification = new TestData()
            {
                Name = TestDescription,
                Identifier = DatabaseIdentifier
            };

            photometricVerification.TestResultsList.Add(new StringTestResult
            {
                Identifier = "qv8_id_ref",
                Name = "White standard",
                ComparisonOperator = ComparisonOperator.Equal
            });
            photometricVerification.TestResultsList.Add(new StringTestResult
            {
                Identifier = "qv8_id",
                Name = "Grey standard",
                ComparisonOperator = ComparisonOperator.Equal
            });

            uint decimalPlaces = 1;
            if (!UseWhiteBlackStandardsAgain())
            {
                photometricVerification.TestResultsList.Add(new DoubleTestResult
                {
                    Name = Qv8Standard,
                    Identifier = $"qv8_act1",
                    Unit = Unit,
                    Parameter = GetFormattedProtocolResultParameterString(true),
                    ComparisonOperator = ComparisonOperator.LessThanOrEqual,
                    Nominal = Qv8NomMax,
                    DecimalPlaces = decimalPlaces,
                    Value = null
                });
            }
            else
            {
                photometricVerification.TestResultsList.Add(new DoubleTestResult
                {
                    Name = "Black cavity",
                    Identifier = $"qv8_act1",
                    Unit = Unit,
                    Parameter = GetFormattedProtocolResultParameterString(true),
                    ComparisonOperator = ComparisonOperator.LessThanOrEqual,
                    Nominal = Qv8NomMinRefMax,
                    DecimalPlaces = decimalPlaces,
                    Value = null
                });
                photometricVerification.TestResultsList.Add(new DoubleTestResult
                {
                    Name = "Grey standard",
                    Identifier = $"qv8_act2",
                    Unit = Unit,
                    Parameter = GetFormattedProtocolResultParameterString(true),
                    ComparisonOperator = ComparisonOperator.LessThanOrEqual,
                    Nominal = Qv8NomMax,
                    DecimalPlaces = decimalPlaces,
                    Value = null
                });
                photometricVerification.TestResultsList.Add(new DoubleTestResult
                {
                    Name = "White standard",
                    Identifier = $"qv8_act3",
                    Unit = Unit,
                    Parameter = GetFormattedProtocolResultParameterString(true),
                    ComparisonOperator = ComparisonOperator.LessThanOrEqual,
                    Nominal = Qv8NomMaxRefMax,
                    DecimalPlaces = decimalPlaces,
                    Value = null
                });
            }

            return photometricVerification;
        }

        #endregion

        /// <summary>
        /// Spec parameters bound by name and table through TestSpecParam. The _e1 and _e2 pairs
        /// form the two exclusion windows of MustWaveLengthBeExcluded; in this class wl_min and
        /// wl_max feed only the protocol parameter text.
        /// </summary>
        [TestSpecParam(Name = "Unit", Table = "param")]
        public string Unit { get; set; }
        [TestSpecParam(Name = "wl_min", Table = "param")]
        public double? WaveLengthMin { get; set; }
        [TestSpecParam(Name = "wl_max", Table = "param")]
        public double? WaveLengthMax { get; set; }
        [TestSpecParam(Name = "wl_min_e1", Table = "param")]
        public double? WaveLengthMinExclude1 { get; set; }
        [TestSpecParam(Name = "wl_max_e1", Table = "param")]
        public double? WaveLengthMaxExclude1 { get; set; }
        [TestSpecParam(Name = "wl_min_e2", Table = "param")]
        public double? WaveLengthMinExclude2 { get; set; }
        [TestSpecParam(Name = "wl_max_e2", Table = "param")]
        public double? WaveLengthMaxExclude2 { get; set; }
        [TestSpecParam(Name = "qv8_std", Table = "param")]
        public string Qv8Standard { get; set; }
        /// <summary>
        /// Read by UseWhiteBlackStandardsAgain, where the exact text 1 selects the three-standard
        /// run and anything else selects gray-only.
        /// </summary>
        [TestSpecParam(Name = "qv8_useRef", Table = "param")]
        public string Qv8Useref { get; set; }
        /// <summary>
        /// Each qv8 limit exists in a min table and a max table. GenerateProtocolData takes the
        /// min-table value when |min| exceeds |max| and the max-table value otherwise, always as an
        /// absolute value. qv8_nom applies to gray, qv8_nomMinRef to black and qv8_nomMaxRef to
        /// white.
        /// </summary>
        [TestSpecParam(Name = "qv8_nom", Table = "min")]
        public double? Qv8NomMin { get; set; }
        [TestSpecParam(Name = "qv8_nomMaxRef", Table = "min")]
        public double? Qv8NomMaxRefMin { get; set; }
        [TestSpecParam(Name = "qv8_nomMinRef", Table = "min")]
        public double? Qv8NomMinRefMin { get; set; }
        [TestSpecParam(Name = "qv8_nom", Table = "max")]
        public double? Qv8NomMax { get; set; }
        [TestSpecParam(Name = "qv8_nomMaxRef", Table = "max")]
        public double? Qv8NomMaxRefMax { get; set; }
        [TestSpecParam(Name = "qv8_nomMinRef", Table = "max")]
        public double? Qv8NomMinRefMax { get; set; }

        /// <summary>
        /// Copies the run's results into the quality data store and saves it. The qv8_id_ref entry
        /// gets the standard name with the white label, and the qv8_id entry gets the name with the
        /// gray row's label. Each measured value is written, and the store's formatted nominal,
        /// formatted value and comparison operator are copied back into the row. Any exception is
        /// logged and not rethrown, so the task still continues.
        /// </summary>
        private void TryUpdateProtocolForPdfAndIni(PhotometricVerificationResult pvResult)
        {
            try
            {
                var store = TcQualityDataStore;
                if (store == null)
                {
                    return;
                }

                var testData = store.GetTestDataByIdentifier(DatabaseIdentifier);
                if (store.GetTestResultByIdentifier("qv8_id_ref", testData) is StringTestResult tr1)
                {
                    tr1.Parameter = $"{pvResult.ReferenceStandardName} ({pvResult.CzIdentNoStandard})";
                }

                if (store.GetTestResultByIdentifier("qv8_id", testData) is StringTestResult tr2)
                {
                    // In gray-only mode the single row is also typed Gray, so this lookup finds a
                    // row in both modes.
                    var grayRow = pvResult.Rows.FirstOrDefault(r => r.StandardType == PhotometricVerificationStandardType.Gray);
                    tr2.Parameter = $"{pvResult.ReferenceStandardName} ({grayRow?.ReferenceStandardDescription})";
                }

                // Rows are matched by position: the first row goes to qv8_act1, which the template
                // names Black cavity in full mode, the second to qv8_act2, and the third to
                // qv8_act3.
                int rowCount = 1;
                foreach (PhotometricVerificationResultRow row in pvResult.Rows)
                {
                    string rowId = GetIdByResultRow(rowCount);
                    if (store.GetTestResultByIdentifier(rowId, testData) is DoubleTestResult tr3)
                    {
                        tr3.Value = row.Actual;
                        row.FormattedNominal = tr3.FormattedNominalValueWithUnit;
                        row.FormattedActual = tr3.FormattedValueWithUnit;
                        // The store supplies the operator HTML-encoded; decoding turns, for
                        // example, &lt;= into <= for the row.
                        string html = HttpUtility.HtmlDecode(tr3.HtmlEncodedComparisonOperator);
                        row.ComparisonOperator = html;

                        LogInfo($"TcQualityDataStore update testResult id={rowId} value={tr3.Value}");
                    }

                    rowCount++;
                }

                if (SaveQualityDataStore(store))
                {
                    LogInfo($"TcQualityDataStore saved.");
                }
            }
            catch (Exception ex)
            {
                LogError("UpdateProtocolForPdfAndIni failed");
                LogError(ex);
            }
        }

        /// <summary>
        /// Maps a 1-based row position to its protocol identifier. Gray-only mode always maps to
        /// qv8_act1; positions other than 1 to 3 give an empty identifier.
        /// </summary>
        private string GetIdByResultRow(int rowCount)
        {
            string id = string.Empty;
            if (!UseWhiteBlackStandardsAgain())
            {
                return $"qv8_act1";
            }

            switch (rowCount)
            {
                case 1:
                    id = $"qv8_act1";
                    break;

                case 2:
                    id = $"qv8_act2";
                    break;

                case 3:
                    id = $"qv8_act3";
                    break;
            }

            return id;
        }

        /// <summary>
        /// Returns true only for the exact text 1. Null, empty or any other text, including "true"
        /// or " 1", selects gray-only mode.
        /// </summary>
        protected bool UseWhiteBlackStandardsAgain()
        {
            if (string.IsNullOrEmpty(Qv8Useref))
            {
                return false;
            }

            if ("1".Equals(Qv8Useref))
            {
                return true;
            }

            return false;
        }
    }
}
