using System;
using CALREFEN.Math.Compensation;
using System.Collections.Generic;
using static CALREFEN.Math.Compensation.Merge;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Babel;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Data;
using System.Linq;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// There are two ways to construct this class. One takes a ready merger and leaves the
    /// transmission, reflection and emission channel names unset, so GetResultChannelName later
    /// derives them from the unit name. The other builds sources and merger from a measurement unit
    /// and takes that unit's result channel names.
    /// </summary>
    public class CalculationUnit
    {
        /// <summary>
        /// Owns the calculation sources, the destination wavelength grid, the merge cuts and the
        /// reference verification settings. Every method except RefreshWaveTraceTolerances and
        /// HasValuesForOrDoNotNeedAny4SampleMeasurement dereferences it directly.
        /// </summary>
        CalculationMerger _merger;

        /// <summary>
        /// Merged and interpolated spectra per channel type, each holding one slot per operation
        /// behaviour (see MergedInterpolatedBuffer for the mapping). CalculateMergeAndInterpolate
        /// fills them and ResetResults clears them.
        /// </summary>
        MergedInterpolatedBuffer _mergedInterpolatedBypass;
        MergedInterpolatedBuffer _mergedInterpolatedTransmission;
        MergedInterpolatedBuffer _mergedInterpolatedReflection;
        MergedInterpolatedBuffer _mergedInterpolatedEmission;

        // Komponenten, wenn bei Bypass Internal und External vertauscht sind fuer Transmission / Reflection ab HW-Rev 7
        MergedInterpolatedBuffer _mergedInterpolatedSwitchedBypass;

        /// <summary>
        /// Relative power of the external minimum reference is kept for reflection only;
        /// SetRelativePowerBuffer drops transmission and emission for that behaviour.
        /// </summary>
        public Spectrum RelativePowerMinimumReflection { get; private set; }

        /// <summary>
        /// Relative power of the external maximum reference per channel. CalculateNormalization
        /// reads it as the maximum reference, and CheckBlackValidity reads the reflection entry.
        /// </summary>
        public Spectrum RelativePowerMaximumTransmission { get; private set; }
        public Spectrum RelativePowerMaximumReflection { get; private set; }
        public Spectrum RelativePowerMaximumEmission { get; private set; }

        /// <summary>
        /// Relative power of the sample, computed under the internal maximum reference behaviour. A
        /// non-null RelativePowerTransmission is also what enables Rfb for transmission in
        /// GetAdditionalNormalizationSteps.
        /// </summary>
        public Spectrum RelativePowerTransmission { get; private set; }
        public Spectrum RelativePowerReflection { get; private set; }
        public Spectrum RelativePowerEmission { get; private set; }

        /// <summary>
        /// First stage of the chain Normalization, MinMax, Rfb, AdditionalCorrected; each later
        /// stage takes the stage before it as input.
        /// </summary>
        public Spectrum NormalizationTransmission { get; private set; }
        public Spectrum NormalizationReflection { get; private set; }
        public Spectrum NormalizationEmission { get; private set; }

        /// <summary>
        /// Certificate-compensated stage. There is no transmission variant: transmission goes from
        /// normalization straight to Rfb.
        /// </summary>
        public Spectrum MinMaxReflection { get; private set; }
        public Spectrum MinMaxEmission { get; private set; }

        /// <summary>
        /// Rfb-corrected stage. Transmission is derived from the reflection result and is null
        /// whenever the reflection result is null.
        /// </summary>
        public Spectrum RfbReflection { get; private set; }
        public Spectrum RfbTransmission { get; private set; }

        /// <summary>
        /// Last stage. When the correction is not requested, it is the same instance as its input
        /// stage.
        /// </summary>
        public Spectrum AdditionalCorrectedTransmission { get; private set; }
        public Spectrum AdditionalCorrectedReflection { get; private set; }

        /// <summary>
        /// Identifies the unit in thrown exceptions and serves as the source id of every merged,
        /// relative-power and normalized channel result.
        /// </summary>
        private readonly Guid _uniqueId;
        /// <summary>
        /// Used in exception texts, in certificate reading and as the prefix of default channel
        /// names.
        /// </summary>
        private string _name;
        /// <summary>
        /// Compared with the Rfb certificate's serial in LoadRfbDistanceCompensation; a mismatch
        /// throws.
        /// </summary>
        private readonly string _deviceSerial;

        /// <summary>
        /// Parallel to the merger's CalculationSources. Each bypass source is paired with the
        /// matching sample source of the same spectral range, and every other entry is null. The
        /// whole list is null when internal reference is not supported.
        /// </summary>
        private List<CalculationSource> _listCorrespondingSampleSource;
        /// <summary>
        /// Taken from the first calculation source only.
        /// </summary>
        private bool _supportsInternalReference;

        /// <summary>
        /// Destination wavelength grid of the merger. Every merged result and every adapted
        /// certificate holds one value per entry of this array.
        /// </summary>
        private double[] _destWavelengths;

        /// <summary>
        /// Threshold arrays for the interpolated netto signal of each channel type. They are
        /// computed once in Init and compared pixel by pixel in VerifyInterpolatedNettoSignal.
        /// </summary>
        private double[] _criticalNettoSignalLevelBypass;
        private double[] _criticalNettoSignalLevelTransmission;
        private double[] _criticalNettoSignalLevelReflection;

        private double[] _criticalNettoSignalLevelEmission;

        // bypass name
        private string _nameBypass;
        /// <summary>
        /// Result channel names. They may start null and are then filled lazily by
        /// GetResultChannelName, which is also the only place _nameBypass is assigned.
        /// </summary>
        private string _nameTransmission;
        private string _nameReflection;
        private string _nameEmission;

        /// <summary>
        /// Certificate values resampled onto the destination grid by CalculateAdaptedSpectrum. A
        /// null array means the certificate is absent, which switches the matching step off in
        /// GetAdditionalNormalizationSteps.
        /// </summary>
        private double[] _certificateMinimumReference;
        private double[] _certificateMaximumReference;
        /// <summary>
        /// Spectrum type of the maximum certificate, used as the output type of the emission
        /// min/max result; it is Unknown when no certificate was given.
        /// </summary>
        private SpectrumType _certificateMaximumReferenceSpectrumType;
        private double[] _certificateRfb;
        private double[] _certificateAdditionalCorrectionTransmission;
        private double[] _certificateAdditionalCorrectionReflection;

        /// <summary>
        /// Set only by LoadRfbDistanceCompensation and null until then. The distance step is
        /// enabled only when this reports IsAvailable.
        /// </summary>
        private DistanceCompensationInfo _infoDistanceCompensation;

        /// <summary>
        /// When true, the external minimum reference is skipped: no relative power is computed for
        /// it, reflection normalization gets no minimum reference, and CheckBlackValidity returns
        /// at once.
        /// </summary>
        private readonly bool _ignoresMinimumReferenceForNormalization;
        /// <summary>
        /// Fixed to true by the first constructor. It only matters for units without bypass, where
        /// false enables the minimum certificate.
        /// </summary>
        private readonly bool _autoDarkReference;
        /// <summary>
        /// Makes CalculateNormalization take the square root of non-reflection results.
        /// </summary>
        private readonly bool _calcSquareRootOfTransmission;
        /// <summary>
        /// When true, the transmission channel's external minimum reference measurement, together
        /// with the bypass measured in the same run, is stored and used as its maximum reference;
        /// see CalculateMergeAndInterpolate.
        /// </summary>
        private bool _switchExternalMinAndMaxRefForTransmission;

        /// <summary>
        /// Wavelength shift is applied in merges only when this is true and the WavelengthShift
        /// flag is requested.
        /// </summary>
        private bool _supportsWavelengthShift;

        #region Constructor

        /// <summary>
        /// Uses a prepared merger. No certificates are loaded here, so the certificate steps stay
        /// off until LoadCertificates is called. Auto dark reference is always true on this path.
        /// </summary>
        public CalculationUnit(CalculationMerger merger, string name, Guid uniqueId, bool ignoresMinimumReferenceForNormalization, bool switchExternalMinAndMaxRefForTransmission, bool calcSquareRootOfTransmission, bool supportsWavelengthShift, string deviceSerial = null)
        {
            // Init runs before the readonly fields are assigned; it only reads the merger and its
            // own arguments.
            Init(merger, name, switchExternalMinAndMaxRefForTransmission, supportsWavelengthShift);
            _uniqueId = uniqueId;
            _deviceSerial = deviceSerial;
            _ignoresMinimumReferenceForNormalization = ignoresMinimumReferenceForNormalization;
            _autoDarkReference = true;
            _calcSquareRootOfTransmission = calcSquareRootOfTransmission;
        }

        /// <summary>
        /// Builds the calculation sources and the merger from a measurement unit. smu must be a
        /// SpectralMeasurementUnitBase and an IInterpolationSettings, since both casts are
        /// dereferenced without a null check.
        /// </summary>
        public CalculationUnit(ISpectralMeasurementUnit smu)
        {
            var smUnit = smu as SpectralMeasurementUnitBase;

            // An uninitialized unit runs CheckOperationBehaviourMapping before any of its
            // properties are read here.
            if (!smUnit.IsInitialized)
                smUnit.CheckOperationBehaviourMapping();

            var interpolationSettings = smu as IInterpolationSettings;
            var referenceVerification = smu as IReferenceMeasurementVerificationSettings;

            _uniqueId = smUnit.UniqueID;
            _deviceSerial = smUnit.DeviceSerial;
            _ignoresMinimumReferenceForNormalization = smUnit.IgnoresMinimumReferenceForNormalization;
            _autoDarkReference = smUnit.AutoDarkReference;
            _calcSquareRootOfTransmission = smUnit.CalcSquareRootOfTransmission;

            var listSrcSource = new List<CalculationSource>();

            // Creates one CalculationSource per spectrum source, in the unit's order.
            // HasValuesForOrDoNotNeedAny4SampleMeasurement uses positions in the merger's source
            // list to index the integration time arrays of the unit parameters.
            foreach (var item in smUnit.SpectrumSources)
            {
                var module = item.Module as SpectralModuleBase;
                var calcSrcSource = new CalculationSource(item.UniqueID, item.WavelengthArray, item.ReversedOrder, item.ResultRows,
                    item.ModuleSerial, item.Name, item.OrderIndex, item.AdcMax, item.AdcMin,
                    item.SpectralType, item.SpectralRange,
                    smUnit.RequiresInternalMaximumReference, smUnit.IgnoresMinimumReferenceForNormalization,
                    referenceVerification, module?.CheckWavelengthOrig, module?.CheckWavelengthCurrent, interpolationSettings);
                var srcModule = item.Module;
                bool hasModuleSpecificData;

                // The second output of LoadReferences is discarded.
                calcSrcSource.LoadReferences(item.ReferenceData, out _);
                // For each of the three compensation kinds, module-specific data is preferred. The
                // on-device copy is used only when the module data is empty, and the second
                // argument tells the loader that this fallback was taken.
                hasModuleSpecificData = CALREFEN.Common.Data.NamedByteData.HasData(srcModule.CompensationInfoData);
                calcSrcSource.LoadGeneralCompensation(hasModuleSpecificData ? srcModule.CompensationInfoData : srcModule.CompensationInfoDataOnDevice, !hasModuleSpecificData);
                hasModuleSpecificData = CALREFEN.Common.Data.NamedByteData.HasData(srcModule.CompensationMatrixData);
                calcSrcSource.LoadMatrixCompensation(hasModuleSpecificData ? srcModule.CompensationMatrixData : srcModule.CompensationMatrixOnDevice, !hasModuleSpecificData);
                hasModuleSpecificData = CALREFEN.Common.Data.NamedByteData.HasData(srcModule.SpectralSensitivityInfoData);
                calcSrcSource.LoadSpectralSensitivityCompensation(
                    hasModuleSpecificData ? srcModule.SpectralSensitivityInfoData : srcModule.SpectralSensitivityInfoOnDevice, !hasModuleSpecificData);
                listSrcSource.Add(calcSrcSource);
            }

            // The merger is built with a single merge wavelength and the unit's wave trace
            // tolerances; RefreshWaveTraceTolerances can change those tolerances later.
            var merger = new CalculationMerger(listSrcSource, interpolationSettings.UseInterpolatedResultWavelengths, interpolationSettings.InterpolatedStartWave,
                interpolationSettings.InterpolatedEndWave, interpolationSettings.InterpolatedStepWidth, new[] { interpolationSettings.MergeWavelength },
                smUnit.MaxAllowedWavelengthShift, smUnit.MaxAllowedWavelengthExtrapolation, smUnit.CheckWavelengthToleranceOrig);

            // Channel names are set before Init, which leaves them untouched.
            _nameTransmission = smUnit.TransmissionResultChannelName;
            _nameReflection = smUnit.ReflectionResultChannelName;
            _nameEmission = smUnit.EmissionResultChannelName;

            // ApplyWaveTrace is passed as the wavelength-shift support flag.
            Init(merger, smUnit.Name, smUnit.SwitchExternalMinAndMaxRefForTransmission, smUnit.ApplyWaveTrace);
            // Certificate range adaptation is skipped as soon as any source is an emission
            // channel. For example, a unit with a reflection and an emission head loads its
            // certificates unscaled and leaves the minimum certificate null.
            var adaptMinMaxCertRange = !smUnit.SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Emission);
            LoadCertificates(
                smUnit.MaximumCertificateData,
                smUnit.MinimumCertificateData,
                smUnit.RfbCertificateData,
                smUnit.AdditionalCorrectionDataT,
                smUnit.AdditionalCorrectionDataR,
                adaptMinMaxCertRange);
        }

        #endregion

        /// <summary>
        /// Does nothing when no merger is set.
        /// </summary>
        public void RefreshWaveTraceTolerances(double maxAllowedWavelengthShift, double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
        {
            _merger?.RefreshWaveTraceTolerances(maxAllowedWavelengthShift, maxAllowedWavelengthExtrapolation, checkWavelengthToleranceOrig);
        }

        #region ApplyCompensations, LoadCertificates, GetResult, GetPixelRange

        /// <summary>
        /// All four lists are indexed by calculation source. listRawData must have exactly one
        /// entry per source or a ProgrammableChannelException is thrown, and the timestamp and info
        /// lists must be at least that long.
        /// </summary>
        public void ApplyCompensations(List<SpectralArgument> listRawData, List<DateTime> listTimestamps, List<SpectrumInformation> listInfo,
            SpectralOperationBehavior opBeh, ModuleCompensationFlags compensationsToApply, DateTime checkTimeAsUtc)
        {
            // Clears every merged buffer and result property, so results of a behaviour computed
            // in an earlier call are gone after this one.
            ResetResults();
            int numSrcSpectra = _merger.CalculationSources.Count;

            // set raw data in source spectra
            if (listRawData?.Count != numSrcSpectra)
                throw new ProgrammableChannelException(_uniqueId, "Wrong number of raw spectra", _name);

            for (int i = 0; i < numSrcSpectra; i++)
            {
                var spectrum = listRawData[i];
                // A null or empty raw spectrum (no rows, or an empty first row) leaves that source
                // without new data instead of failing.
                if (spectrum?.Data?.Length > 0 && spectrum.Data[0].Length > 0)
                    _merger.CalculationSources[i].SetSpectrum(opBeh, spectrum, listTimestamps[i], listInfo[i]);
            }

            // The same flag set is passed both as the compensations to apply and as the requested
            // sample compensations.
            var modCompSpectraCorrectWl = CalculateModuleCompensation(opBeh, compensationsToApply, compensationsToApply, checkTimeAsUtc);
            CalculateMergeAndInterpolate(opBeh, compensationsToApply, modCompSpectraCorrectWl);

            // for every operation behaviour
            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
            {
                // Only the internal maximum reference run fills the bypass and external reference
                // buffers that relative power and normalization need. It must run before
                // CalculateRelativePower below.
                CalculateMissingModuleCompensationsForOtherOperationBehaviours(compensationsToApply, checkTimeAsUtc);
            }

            // Works on the netto-signal stage of the sources; its outcome does not stop the
            // calculation.
            CheckInterpolatedNettoSignal(opBeh, compensationsToApply);

            // calculate relative power
            var hasMergeCompensation = (compensationsToApply & ModuleCompensationFlags.Normalized) > 0;

            // Normalization needs relative power, so requesting Normalized forces the
            // RelativePower flag on for the rest of this call.
            if (hasMergeCompensation)
            {
                compensationsToApply |= ModuleCompensationFlags.RelativePower;
            }

            // Fills the relative power properties for this behaviour; dark and bypass behaviours
            // produce nothing.
            CalculateRelativePower(opBeh, compensationsToApply);

            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
            {
                // On the internal maximum reference run, the external references just merged by
                // CalculateMissingModuleCompensationsForOtherOperationBehaviours are also turned
                // into relative power, so the normalization below finds them.
                CalculateRelativePower(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, compensationsToApply);

                if (!_ignoresMinimumReferenceForNormalization)
                {
                    CalculateRelativePower(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, compensationsToApply);
                }
            }

            // The certificate chain runs only for the internal maximum reference behaviour with
            // normalization requested. Otherwise the properties from here on stay null after
            // ResetResults.
            if (opBeh != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern || !hasMergeCompensation)
                return;

            // Decides each chain step from the requested flags and from which certificates are
            // loaded.
            GetAdditionalNormalizationSteps(compensationsToApply, out bool calcMinCert, out bool calcMaxCert,
                out bool calcRfb, out bool calcRfb4Transmission, out bool calcDistanceCompensation, out bool calcAdditionalCorrectionT, out bool calcAdditionalCorrectionR);

            // Must run before normalization. It sets or clears the unsafe flag on the minimum
            // reference, and CalculateNormalization then copies that flag into the reflection
            // result.
            CheckBlackValidity(calcMinCert, calcMaxCert);

            // calculate others normalize
            NormalizationReflection = CalculateNormalization(true, RelativePowerReflection, RelativePowerMaximumReflection, RelativePowerMinimumReflection);
            // Only reflection passes a minimum reference; transmission and emission are normalized
            // against their maximum reference alone.
            NormalizationTransmission = CalculateNormalization(false, RelativePowerTransmission, RelativePowerMaximumTransmission, null);
            NormalizationEmission = CalculateNormalization(false, RelativePowerEmission, RelativePowerMaximumEmission, null);

            // Emission never uses the minimum certificate, and it takes its spectrum type from the
            // maximum certificate.
            MinMaxReflection = CalculateMinMaxCertificateCompensation(calcMinCert, calcMaxCert, NormalizationReflection, false);
            MinMaxEmission = CalculateMinMaxCertificateCompensation(false, calcMaxCert, NormalizationEmission, true);

            // Rfb reflection needs the Rfb certificate; Rfb transmission also needs the Rfb
            // reflection result, which is why reflection is computed first.
            RfbReflection = calcRfb ? CalculateRfbReflection(calcMinCert, calcDistanceCompensation, MinMaxReflection) : null;
            RfbTransmission = CalculateRfbTransmission(calcRfb4Transmission, calcMaxCert, NormalizationTransmission, RfbReflection);

            // Additional correction is applied to the latest available stage: Rfb if it was
            // computed, otherwise the min/max result for reflection or the normalized result for
            // transmission.
            AdditionalCorrectedReflection = CalculateAdditionalCorrection(true, calcAdditionalCorrectionR, RfbReflection ?? MinMaxReflection);
            AdditionalCorrectedTransmission = CalculateAdditionalCorrection(false, calcAdditionalCorrectionT, RfbTransmission ?? NormalizationTransmission);
        }

        /// <summary>
        /// Builds the three parallel lists from one list of spectra, taking TimeStamp and
        /// ExtendedInfo from each element, and forwards them to the main overload.
        /// </summary>
        public void ApplyCompensations(List<Spectrum> listRawSpectra, SpectralOperationBehavior opBeh,
            ModuleCompensationFlags compensationsToApply, DateTime checkTimeAsUtc)
        {
            ApplyCompensations(
                    listRawSpectra.OfType<SpectralArgument>().ToList(),
                                        listRawSpectra.Select(x => x.TimeStamp).ToList(),
                    listRawSpectra.Select(x => x.ExtendedInfo).ToList(),
                    opBeh, compensationsToApply, checkTimeAsUtc);
        }

        /// <summary>
        /// Reads each certificate file into a spectrum and stores it. The Rfb certificate's two
        /// info strings then drive the serial check and the distance compensation.
        /// </summary>
        public void LoadCertificates(NamedByteData upperReferenceStandard, NamedByteData lowerReferenceStandard,
            NamedByteData rfbValues,
            NamedByteData additionalCorrectionTransmission,
            NamedByteData additionalCorrectionReflection,
            bool adaptMinMaxCertRange)
        {
            string rfbInfoShort;
            string rfbInfoLong;
            string infoMinRef;
            string infoMaxRef;


            // Only the Rfb info strings are used afterwards; the other info outputs go into shared
            // scratch variables.
            LoadCertificates(
                SpectralMeasurementUnitBase.ReadCertificateFile(upperReferenceStandard, _name, _uniqueId, out infoMinRef, out infoMaxRef),
                SpectralMeasurementUnitBase.ReadCertificateFile(lowerReferenceStandard, _name, _uniqueId, out infoMaxRef, out infoMinRef),
                SpectralMeasurementUnitBase.ReadCertificateFile(rfbValues, _name, _uniqueId, out rfbInfoShort, out rfbInfoLong),
                SpectralMeasurementUnitBase.ReadCertificateFile(additionalCorrectionTransmission, _name, _uniqueId, out infoMinRef, out infoMaxRef),
                SpectralMeasurementUnitBase.ReadCertificateFile(additionalCorrectionReflection, _name, _uniqueId, out infoMaxRef, out infoMinRef),
                adaptMinMaxCertRange);

            // Runs after the certificates are stored, because distance compensation is initialised
            // with the adapted Rfb certificate. It throws when the certificate's serial does not
            // match the device.
            LoadRfbDistanceCompensation(rfbInfoShort, rfbInfoLong);
        }

        /// <summary>
        /// Collects results in stages, each gated by flags and behaviour. Per-module spectra come
        /// first, then merged spectra (needs Interlink), then relative power (not for dark or
        /// bypass), then the normalized chain (internal maximum reference only).
        /// </summary>
        public void GetResults(ChannelScan allRequestedResults,
                               SpectralOperationBehavior opBeh,
                               ModuleResultFlags resultMode, ModuleCompensationFlags requestedCompensations)
        {
            // A unit without bypass returns no bypass results at all.
            if (opBeh == SpectralOperationBehavior.BypassReference && !_merger.HasBypass)
                return;

            // Without bypass there is no relative power, so that flag is removed for every
            // following stage.
            if (!_merger.HasBypass)
                requestedCompensations &= ~ModuleCompensationFlags.RelativePower;

            AddModuleResults(allRequestedResults, opBeh, resultMode, requestedCompensations);

            if ((requestedCompensations & ModuleCompensationFlags.Interlink) == 0)
                return;

            AddMergedResults(allRequestedResults, opBeh, resultMode, requestedCompensations);

            if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour || opBeh == SpectralOperationBehavior.BypassReference)
                return;

            AddRelativePowerResults(allRequestedResults, opBeh, resultMode, requestedCompensations);

            if (opBeh != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                return;

            AddNormalizedResults(allRequestedResults, resultMode, requestedCompensations);
        }

        /// <returns>True if the merge range is available. False if not.</returns>
        public bool GetPixelRange(int ssIndex, out PixelRange pixelRange)
        {
            // Delegates unchanged to the merger.
            return _merger.GetPixelRange(ssIndex, out pixelRange);
        }

        #endregion ApplyCompensations,

        #region Init + load

        /// <summary>
        /// Shared by both constructors, and the order matters. The merger and internal reference
        /// support must be set before InitCorrespondingSampleSources, and the merger must be set
        /// before CalculateCriticalNettoSignalLevel reads its settings.
        /// </summary>
        private void Init(CalculationMerger merger, string name, bool switchExternalMinAndMaxRefForTransmission, bool supportsWavelengthShift)
        {
            _merger = merger;
            _name = name;
            _supportsWavelengthShift = supportsWavelengthShift;

            // Internal reference support is taken from the first source only; with no sources it
            // is false.
            _supportsInternalReference = _merger?.CalculationSources?.FirstOrDefault()?.SupportsInternalReference ?? false;
            _destWavelengths = _merger?.DestWavelengths;

            _switchExternalMinAndMaxRefForTransmission = switchExternalMinAndMaxRefForTransmission;

            InitCorrespondingSampleSources();
            CalculateCriticalNettoSignalLevel();

            _mergedInterpolatedBypass = new MergedInterpolatedBuffer();
            // The switched bypass buffer exists only when transmission min/max references are
            // switched; it is otherwise null and accessed with null-conditional calls or only in
            // that mode.
            _mergedInterpolatedSwitchedBypass = switchExternalMinAndMaxRefForTransmission ? new MergedInterpolatedBuffer() : null;
            _mergedInterpolatedTransmission = new MergedInterpolatedBuffer();
            _mergedInterpolatedReflection = new MergedInterpolatedBuffer();
            _mergedInterpolatedEmission = new MergedInterpolatedBuffer();
        }

        /// <summary>
        /// Builds a list parallel to the sources. For example, sources ordered as VIS bypass, VIS
        /// reflection, NIR bypass and NIR reflection give VIS reflection, null, NIR reflection,
        /// null.
        /// </summary>
        private void InitCorrespondingSampleSources()
        {
            // bind correspond sample source to reference source -> by spectral range
            // theoretically dark and sample like from merger automatically are bound to reference source also from merger
            // reference to self isn't possible
            if (!_supportsInternalReference)
            {
                _listCorrespondingSampleSource = null;
                return;
            }

            _listCorrespondingSampleSource = new List<CalculationSource>();

            foreach (var sampleSource in _merger.CalculationSources)
            {
                // Only bypass sources get a partner: the first non-bypass source with the same
                // spectral range, or null when none matches.
                var referenceSource = (sampleSource.SpectralType != SpectralMeasurementChannelType.Bypass)
                    ? null
                    : _merger.CalculationSources.FirstOrDefault(x => x.SpectralType != SpectralMeasurementChannelType.Bypass && x.SpectralRange == sampleSource.SpectralRange);
                _listCorrespondingSampleSource.Add(referenceSource);
            }
        }

        /// <summary>
        /// The interpolation-range percentage defaults to 0 when no reference verification is
        /// configured. The merger turns it into a threshold array per channel type.
        /// </summary>
        private void CalculateCriticalNettoSignalLevel()
        {
            var criticalNettoSignalLevelInterpol = _merger.ReferenceVerification?.CriticalNettoSignalInInterpolRangeLevelPercent ?? 0;
            _criticalNettoSignalLevelBypass = _merger.CalculateCriticalNettoSignalLevel(SpectralMeasurementChannelType.Bypass, criticalNettoSignalLevelInterpol);
            _criticalNettoSignalLevelTransmission = _merger.CalculateCriticalNettoSignalLevel(SpectralMeasurementChannelType.Transmission, criticalNettoSignalLevelInterpol);
            _criticalNettoSignalLevelReflection = _merger.CalculateCriticalNettoSignalLevel(SpectralMeasurementChannelType.Reflection, criticalNettoSignalLevelInterpol);
            _criticalNettoSignalLevelEmission = _merger.CalculateCriticalNettoSignalLevel(SpectralMeasurementChannelType.Emission, criticalNettoSignalLevelInterpol);
        }

        /// <summary>
        /// Stores every certificate resampled onto the destination grid. A null spectrum gives a
        /// null array, which disables the matching step.
        /// </summary>
        private void LoadCertificates(Spectrum upperReferenceStandard, Spectrum lowerReferenceStandard,
            Spectrum rfbValues,
            Spectrum additionalCorrectionTransmission,
            Spectrum additionalCorrectionReflection,
            bool adaptMinMaxCertRange)
        {
            // A certificate whose maximum exceeds 1.5 is treated as percent and divided by 100.
            // For example, a white certificate peaking at 98 becomes 0.98, while one peaking at
            // 0.98 is kept.
            if (adaptMinMaxCertRange)
            {
                if ((lowerReferenceStandard?.Max ?? 0) > 1.5)
                    lowerReferenceStandard /= 100;

                // The minimum certificate is only loaded in this branch; otherwise the field keeps
                // its previous value.
                _certificateMinimumReference = CalculateAdaptedSpectrum(lowerReferenceStandard);

                if ((upperReferenceStandard?.Max ?? 0) > 1.5)
                    upperReferenceStandard /= 100;
            }

            _certificateMaximumReference = CalculateAdaptedSpectrum(upperReferenceStandard);
            _certificateMaximumReferenceSpectrumType = upperReferenceStandard?.Type ?? SpectrumType.Unknown;
            _certificateRfb = CalculateAdaptedSpectrum(rfbValues);

            _certificateAdditionalCorrectionTransmission = CalculateAdaptedSpectrum(additionalCorrectionTransmission);
            _certificateAdditionalCorrectionReflection = CalculateAdaptedSpectrum(additionalCorrectionReflection);
        }

        /// <summary>
        /// Checks the Rfb certificate's serial and sets up distance compensation from its long info
        /// text.
        /// </summary>
        private void LoadRfbDistanceCompensation(string rfbInfoShort, string rfbInfoLong)
        {
            // A mismatch aborts here; the certificates stored just before remain loaded.
            if (!ModuleCompensationInfo.DoesSerialMatch(rfbInfoShort, _deviceSerial))
            {
                throw new ArgumentException(string.Format("Device serial number of rfb certificate '{0}' does not match.".Localize(), _name));
            }

            // The merge wavelength is the first merge cut, or the default value when the merger
            // has none.
            _infoDistanceCompensation = new DistanceCompensationInfo(rfbInfoLong, _name) { MergeWavelength = _merger.WaveCut.FirstOrDefault() };

            // Initialised only when the info describes distance compensation. Otherwise
            // calcDistanceCompensation stays false and CalculateRfbReflection never takes the
            // distance branch.
            if (_infoDistanceCompensation.IsAvailable)
            {
                _infoDistanceCompensation.Init(_destWavelengths, _certificateRfb);
            }
        }

        #endregion Initialization

        #region ApplyCompensations - subroutines

        /// <summary>
        /// The buffer objects are kept; only their slots and the result properties are cleared.
        /// </summary>
        private void ResetResults()
        {
            _mergedInterpolatedBypass.ResetResults();
            _mergedInterpolatedSwitchedBypass?.ResetResults();
            _mergedInterpolatedTransmission.ResetResults();
            _mergedInterpolatedReflection.ResetResults();
            _mergedInterpolatedEmission.ResetResults();

            RelativePowerMinimumReflection = null;

            RelativePowerMaximumTransmission = null;
            RelativePowerMaximumReflection = null;
            RelativePowerMaximumEmission = null;

            RelativePowerTransmission = null;
            RelativePowerReflection = null;
            RelativePowerEmission = null;

            NormalizationTransmission = null;
            NormalizationReflection = null;
            NormalizationEmission = null;

            MinMaxReflection = null;
            MinMaxEmission = null;

            RfbReflection = null;
            RfbTransmission = null;

            AdditionalCorrectedTransmission = null;
            AdditionalCorrectedReflection = null;
        }

        // When the device uses SequenceMode=AllHeads then there are for some heads spectra not measured,
        // additionally required due to the check wavelengths of lamp/lamphead (Emission)
        // and internalReference/bypass (for the lamp head with internalReference).
        // Therefore we have to calculate the module compensation.
        // Also additional are the spectra for not selected behaviors needed (if merge wchich works for every behaviour)
        // because the GetResult(s) can also be called for those additional behaviours.
        private void CalculateMissingModuleCompensationsForOtherOperationBehaviours(ModuleCompensationFlags compensationsToApply, DateTime checkTimeAsUtc)
        {
            // Units with internal reference also merge the bypass reference behaviour.
            if (_supportsInternalReference)
            {
                const SpectralOperationBehavior opBeh = SpectralOperationBehavior.BypassReference;
                var modCompSpectraCorrectWl = CalculateModuleCompensation(opBeh, compensationsToApply, compensationsToApply, checkTimeAsUtc);
                CalculateMergeAndInterpolate(opBeh, compensationsToApply, modCompSpectraCorrectWl);
            }

            // This is a numeric comparison on the flag value. Any combination whose value is below
            // Normalized stops here, before the external references are merged.
            if (compensationsToApply < ModuleCompensationFlags.Normalized)
                return;

            {
                const SpectralOperationBehavior opBeh = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                var listModuleCompensatedSpectra = CalculateModuleCompensation(opBeh, compensationsToApply, compensationsToApply, checkTimeAsUtc);
                CalculateMergeAndInterpolate(opBeh, compensationsToApply, listModuleCompensatedSpectra);
            }

            // The external minimum reference is merged only when it takes part in normalization.
            if (!_ignoresMinimumReferenceForNormalization)
            {
                const SpectralOperationBehavior opBeh = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                var listModuleCompensatedSpectra = CalculateModuleCompensation(opBeh, compensationsToApply, compensationsToApply, checkTimeAsUtc);
                CalculateMergeAndInterpolate(opBeh, compensationsToApply, listModuleCompensatedSpectra);
            }
        }

        /// <summary>
        /// Returns one compensated spectrum per source, in source order, so positions line up with
        /// the merger's inputs. Each source gets its corresponding sample source, which is null for
        /// non-bypass sources or without internal reference.
        /// </summary>
        private List<Spectrum> CalculateModuleCompensation(SpectralOperationBehavior opBeh, ModuleCompensationFlags compensationsToApply, ModuleCompensationFlags requestedCompensationsSample, DateTime checkTimeAsUtc)
        {
            var numSrcSpectra = _merger.CalculationSources.Count;
            var listCompSpectra = new List<Spectrum>();

            for (var index = 0; index < numSrcSpectra; index++)
            {
                var src = _merger.CalculationSources[index];
                src.ApplyCompensation(opBeh, compensationsToApply, requestedCompensationsSample, checkTimeAsUtc, _listCorrespondingSampleSource?[index]);

                // Reads the result back with the mFB0_UnsafeMask flag value.
                listCompSpectra.Add(src.GetCompensatedSpectrum(opBeh, ModuleCompensationFlags.mFB0_UnsafeMask));
            }

            return listCompSpectra;
        }

        /// <summary>
        /// Does nothing without Interlink. Otherwise every channel type is merged from the same
        /// module list and stored under the behaviour.
        /// </summary>
        private void CalculateMergeAndInterpolate(SpectralOperationBehavior opBeh, ModuleCompensationFlags compensationsToApply, List<Spectrum> listModuleCompensatedSpectra)
        {
            if ((compensationsToApply & ModuleCompensationFlags.Interlink) == 0)
                return;

            var applyWavelengthShift = _supportsWavelengthShift && (compensationsToApply & ModuleCompensationFlags.WavelengthShift) != 0;
            var mergedCompensatedSpectrumBypass = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Bypass, applyWavelengthShift);
            var mergedCompensatedSpectrumTransmission = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Transmission, applyWavelengthShift);
            var mergedCompensatedSpectrumReflection = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Reflection, applyWavelengthShift);
            var mergedCompensatedSpectrumEmission = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Emission, applyWavelengthShift);

            // With switched transmission references, a minimum-reference run stores its
            // transmission (relabelled) and its bypass under the maximum reference slot, and a
            // maximum-reference run stores no transmission at all. All other behaviours store
            // transmission normally.
            if (_switchExternalMinAndMaxRefForTransmission)
            {
                if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour || opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                {
                    if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        mergedCompensatedSpectrumTransmission.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                        _mergedInterpolatedTransmission.SetBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, mergedCompensatedSpectrumTransmission);
                        _mergedInterpolatedSwitchedBypass.SetBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, mergedCompensatedSpectrumBypass);
                    }
                }
                else
                {
                    _mergedInterpolatedTransmission.SetBuffer(opBeh, mergedCompensatedSpectrumTransmission);
                }
            }
            else
            {
                _mergedInterpolatedTransmission.SetBuffer(opBeh, mergedCompensatedSpectrumTransmission);
            }

            // Reflection, bypass and emission always go to their own behaviour slot.
            _mergedInterpolatedReflection.SetBuffer(opBeh, mergedCompensatedSpectrumReflection);
            _mergedInterpolatedBypass.SetBuffer(opBeh, mergedCompensatedSpectrumBypass);

            _mergedInterpolatedEmission.SetBuffer(opBeh, mergedCompensatedSpectrumEmission);
        }

        /// <summary>
        /// Reads the merged buffers of one behaviour and writes relative power per channel through
        /// SetRelativePowerBuffer. Transmission and reflection are computed against a bypass;
        /// emission has none.
        /// </summary>
        private void CalculateRelativePower(SpectralOperationBehavior opBeh, ModuleCompensationFlags compensationsToApply)
        {
            if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour || opBeh == SpectralOperationBehavior.BypassReference)
                return;

            if ((compensationsToApply & ModuleCompensationFlags.RelativePower) == 0)
                return;

            var mergedSpectrumT = _mergedInterpolatedTransmission.GetBuffer(opBeh);
            var mergedSpectrumR = _mergedInterpolatedReflection.GetBuffer(opBeh);
            var mergedSpectrumB = _mergedInterpolatedBypass.GetBuffer(opBeh);
            var mergedSpectrumE = _mergedInterpolatedEmission.GetBuffer(opBeh);
            Spectrum relPowerCalcTransmission;

            // In switched mode, a minimum-reference run pairs the transmission buffer with the
            // switched bypass and stores the result as maximum reference transmission. A
            // maximum-reference run computes no transmission.
            if (_switchExternalMinAndMaxRefForTransmission)
            {
                if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour || opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                {
                    if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        var switchedMergedBypass = _mergedInterpolatedSwitchedBypass.GetBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
                        relPowerCalcTransmission = CalculateRelativePower(mergedSpectrumT, switchedMergedBypass);
                        SetRelativePowerBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, SpectralMeasurementChannelType.Transmission, relPowerCalcTransmission);
                    }
                }
                else
                {
                    relPowerCalcTransmission = CalculateRelativePower(mergedSpectrumT, mergedSpectrumB);
                    SetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Transmission, relPowerCalcTransmission);
                }
            }
            else
            {
                relPowerCalcTransmission = CalculateRelativePower(mergedSpectrumT, mergedSpectrumB);
                SetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Transmission, relPowerCalcTransmission);
            }

            // Reflection always uses the bypass of the same behaviour, and emission is computed
            // without one.
            var relPowerCalcReflection = CalculateRelativePower(mergedSpectrumR, mergedSpectrumB);
            SetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Reflection, relPowerCalcReflection);

            var relPowerCalcEmission = CalculateRelativePower(mergedSpectrumE, null);
            SetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Emission, relPowerCalcEmission);
        }

        /// <summary>
        /// Returns null for a missing sample. The sample must carry the NettoSignal step. Without a
        /// bypass, the sample is copied instead, which is the emission path.
        /// </summary>
        private Spectrum CalculateRelativePower(Spectrum srcSample, Spectrum srcBypass)
        {
            if (null == srcSample)
                return null;

            if ((srcSample.ExtendedInfo.ExecutionStep & ModuleCompensationFlags.NettoSignal) == 0)
                throw new ProgrammableChannelException(_uniqueId, "Missing dark compensation for sample", _name);

            // A null bypass falls back to NettoSignal, so this check passes.
            if ((srcBypass?.ExtendedInfo.ExecutionStep ?? ModuleCompensationFlags.NettoSignal) == 0)
                throw new ProgrammableChannelException(_uniqueId, "Missing dark compensation for bypass", _name);

            var metaInfo = srcSample.ExtendedInfo.Clone();
            SpectralArgument relPow;

            if (srcBypass != null)
            {
                relPow = RelativePower.Calculate(srcSample, srcBypass, false);

                // Unsafe and invalid flags of the bypass carry over, along with its module, lamp
                // and head meta infos.
                CopyStatusFlags(srcBypass.ExtendedInfo, metaInfo);

                metaInfo.AddModuleMetaInfos(srcBypass.ExtendedInfo);
                metaInfo.AddLampMetaInfos(srcBypass.ExtendedInfo);
                metaInfo.AddHeadMetaInfos(srcBypass.ExtendedInfo);
            }
            else
            {
                relPow = srcSample.Clone();
            }

            // The result is marked with the RelativePower step and placed on the destination grid.
            metaInfo.ExecutionStep |= ModuleCompensationFlags.RelativePower;

            var result = new Spectrum(relPow, _destWavelengths)
            {
                ExtendedInfo = metaInfo,
                Type = SpectrumType.RelativePower
            };

            return result;
        }

        /// <summary>
        /// Verification runs only for non-dark behaviours, and only with netto signal level
        /// verification enabled, interpolation active and NettoSignal requested.
        /// </summary>
        private void CheckInterpolatedNettoSignal(SpectralOperationBehavior opBeh, ModuleCompensationFlags compensationsToApply)
        {
            if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour)
                return;

            if (!(_merger.ReferenceVerification?.VerifyNettoSignalLevel ?? false))
                return;

            if (!_merger.DoInterpol)
                return;

            if ((compensationsToApply & ModuleCompensationFlags.NettoSignal) == 0)
                return;

            var applyWavelengthShift = _supportsWavelengthShift && ((compensationsToApply & ModuleCompensationFlags.WavelengthShift) != 0);
            // Uses each source's netto-signal stage rather than its highest compensated stage.
            var listModuleCompensatedSpectra = new List<Spectrum>();

            {
                var numSrcSpectra = _merger.CalculationSources.Count;

                for (var index = 0; index < numSrcSpectra; index++)
                {
                    var src = _merger.CalculationSources[index];
                    listModuleCompensatedSpectra.Add(src.GetCompensatedSpectrum(opBeh, ModuleCompensationFlags.NettoSignal));
                }
            }

            {
                // Bypass is verified for every such behaviour; transmission, reflection and
                // emission only for the external maximum reference.
                var spectrum = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Bypass, applyWavelengthShift);
                VerifyInterpolatedNettoSignal(spectrum, SpectralMeasurementChannelType.Bypass);

                if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                {
                    spectrum = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Transmission, applyWavelengthShift);
                    VerifyInterpolatedNettoSignal(spectrum, SpectralMeasurementChannelType.Transmission);
                    spectrum = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Reflection, applyWavelengthShift);
                    VerifyInterpolatedNettoSignal(spectrum, SpectralMeasurementChannelType.Reflection);
                    spectrum = _merger.MergeAndInterpolate(listModuleCompensatedSpectra, SpectralMeasurementChannelType.Emission, applyWavelengthShift);
                    VerifyInterpolatedNettoSignal(spectrum, SpectralMeasurementChannelType.Emission);
                }
            }
        }

        /// <summary>
        /// Skipped unless both the maximum and minimum reflection relative power exist and the
        /// minimum reference is used.
        /// </summary>
        private void CheckBlackValidity(bool calcMinCert, bool calcMaxCert)
        {
            if (RelativePowerMaximumReflection == null || RelativePowerMinimumReflection == null || _ignoresMinimumReferenceForNormalization)
                return;

            var mergedMaxRef = RelativePowerMaximumReflection;
            var mergedMinRef = RelativePowerMinimumReflection;
            // Only the pixels the merger returns for the merge ranges are tested, and the first
            // failing pixel decides.
            var outMaxIds = _merger.GetMaximumIndexFromAllMergeRanges(SpectralMeasurementChannelType.Reflection, mergedMaxRef);
            var isBlackValid = true;

            foreach (var inMax in outMaxIds)
            {
                var minRef = mergedMinRef[inMax];
                var maxRef = mergedMaxRef[inMax];
                // Without certificates, the minimum certificate counts as 0 and the maximum as 1.
                var minCert = calcMinCert ? _certificateMinimumReference[inMax] : 0d;
                var maxCert = calcMaxCert ? _certificateMaximumReference[inMax] : 1d;
                var deltaMaxMin = maxRef - minRef;

                // A maximum not clearly above the minimum (difference below 0.00001) marks black
                // invalid at once. This also avoids dividing by that difference below.
                if (deltaMaxMin < 0.00001)
                {
                    isBlackValid = false;
                    break;
                }

                // Scaled black value. For example, minRef 0.02, maxRef 0.9, minCert 0.01 and
                // maxCert 0.99 give 0.02 * 0.98 / 0.88 - 0.01 ≈ 0.0123, which is compared with
                // CriticalBlackLevelPercent.
                deltaMaxMin = minRef * (maxCert - minCert) / deltaMaxMin - minCert;

                if (deltaMaxMin >= _merger.ReferenceVerification.CriticalBlackLevelPercent)
                {
                    isBlackValid = false;
                    break;
                }
            }

            // The flag is applied both to the relative power and to the merged minimum reflection
            // spectrum, so the two result stages agree.
            var minRefInterpol = _mergedInterpolatedReflection.GetBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);

            if (isBlackValid)
            {
                RelativePowerMinimumReflection.ExtendedInfo.ClearUnsafeFlag(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_General);
                minRefInterpol.ExtendedInfo.ClearUnsafeFlag(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_General);
            }
            else
            {
                RelativePowerMinimumReflection.ExtendedInfo.SetUnsafeFlag(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_General);
                minRefInterpol.ExtendedInfo.SetUnsafeFlag(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, SpectralStatusFlags.Unsafe_General);
            }
        }

        /// <summary>
        /// Returns null without a sample. Otherwise maxRef must be non-null, because its info is
        /// read.
        /// </summary>
        private Spectrum CalculateNormalization(bool isReflection, Spectrum sample, Spectrum maxRef, Spectrum minRef)
        {
            if (null == sample)
                return null;

            var hasMinRef = isReflection && !_ignoresMinimumReferenceForNormalization;
            var applySquareRootOfTransmission = !isReflection && _calcSquareRootOfTransmission;
            // A minimum reference is used only for reflection, and only when the minimum reference
            // takes part in normalization.
            var compSpectra = TransmissionOrReflection.Calculate(sample, maxRef, hasMinRef ? minRef : null, false);

            // Applies to transmission and emission when the square root option is set.
            if (applySquareRootOfTransmission)
                CalculateSquareRoot(compSpectra);

            var newMetaInfo = sample.ExtendedInfo.Clone();
            // Status flags of the references carry into the result, so an unsafe reference also
            // marks the sample unsafe.
            CopyStatusFlags(maxRef.ExtendedInfo, newMetaInfo);

            if (hasMinRef)
                CopyStatusFlags(minRef.ExtendedInfo, newMetaInfo);

            newMetaInfo.ExecutionStep |= ModuleCompensationFlags.Normalized;

            var result = new Spectrum(compSpectra, _destWavelengths)
            {
                ExtendedInfo = newMetaInfo,
                Type = isReflection ? SpectrumType.R : SpectrumType.T
            };

            return result;
        }

        /// <summary>
        /// Works in place on every row: 0.25 becomes 0.5, 0 stays 0, and any negative value becomes
        /// -0.0001.
        /// </summary>
        private void CalculateSquareRoot(SpectralArgument spectrum)
        {
            for (var index = 0; index < spectrum.Data.Length; index++)
            {
                for (var i = 0; i < spectrum.Data[index].Length; i++)
                {
                    if (spectrum.Data[index][i] >= 0)
                        spectrum.Data[index][i] = System.Math.Sqrt(spectrum.Data[index][i]);
                    else
                        spectrum.Data[index][i] = -0.0001; // sqrt of negative value should not be NaN but a negative value because we want to find negative/NaN value pixels later
                }
            }
        }

        /// <summary>
        /// Applies the white and black certificates to a normalized spectrum; it is used for both
        /// reflection and emission.
        /// </summary>
        private Spectrum CalculateMinMaxCertificateCompensation(bool calcMinCert, bool calcMaxCert, Spectrum normalizationReflection, bool applyMaxCertSpectralType)
        {
            if (normalizationReflection == null)
                return null;

            // A missing white certificate marks the input spectrum itself unsafe, before it is
            // cloned below, so both the normalization and this result carry the flag.
            if (!calcMaxCert)
                normalizationReflection.ExtendedInfo.SetUnsafeFlag(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, SpectralStatusFlags.Unsafe_MissingWhiteCertificate);

            // With neither certificate the input instance is returned, so MinMax and Normalization
            // are then the same object.
            if (!calcMaxCert && !calcMinCert)
                return normalizationReflection;

            var spectrumType = SpectrumType.R;
            // Certificates are passed only for enabled steps; null means that step is skipped.
            var minMax = MinMaxCertificateCompensation.Calculate(normalizationReflection, calcMaxCert ? _certificateMaximumReference : null, calcMinCert ? _certificateMinimumReference : null, false);

            var metaInfo = normalizationReflection.ExtendedInfo.Clone();

            // The execution step flags record only certificates that were both enabled and loaded.
            if (calcMinCert && _certificateMinimumReference != null)
                metaInfo.ExecutionStep |= ModuleCompensationFlags.Black;

            if (calcMaxCert && _certificateMaximumReference != null)
            {
                metaInfo.ExecutionStep |= ModuleCompensationFlags.White;

                if (applyMaxCertSpectralType)
                {
                    // Emission takes the maximum certificate's spectrum type, or KjSr when that
                    // type is Unknown; reflection stays R.
                    spectrumType = _certificateMaximumReferenceSpectrumType == SpectrumType.Unknown ? SpectrumType.KjSr : _certificateMaximumReferenceSpectrumType;
                }
            }

            var result = new Spectrum(minMax, _destWavelengths)
            {
                ExtendedInfo = metaInfo,
                Type = spectrumType
            };

            return result;
        }

        /// <summary>
        /// Applies the Rfb certificate to the min/max reflection result, with or without distance
        /// compensation.
        /// </summary>
        private Spectrum CalculateRfbReflection(bool requiresMinimumReference, bool doDistanceCompensation,
            Spectrum minMaxReflection)
        {
            if (minMaxReflection == null)
                return null;

            var metaInfo = minMaxReflection.ExtendedInfo.Clone();
            SpectralArgument rfb;

            // The distance branch needs both the doDistanceCompensation flag and a distance in
            // the metadata.
            if (doDistanceCompensation && minMaxReflection.ExtendedInfo.DistanceInMm is int distance && distance > 0)
            {
                // Computes the distance-dependent Rfb and F values for the measured distance
                // before they are read on the next line.
                _infoDistanceCompensation.CalcRfbAndF(metaInfo.DistanceInMm.GetValueOrDefault());
                rfb = RfbCorrection.Calculate4ReflectionDistanceCompensated(minMaxReflection, _certificateRfb, _certificateMaximumReference, requiresMinimumReference ? _certificateMinimumReference : null, false, _infoDistanceCompensation.RfbZ, _infoDistanceCompensation.F);
                metaInfo.ExecutionStep |= ModuleCompensationFlags.Distance;
                var reflCompCheck = _merger.ReferenceVerification;

                // An out-of-range distance marks the result invalid, and the bounds are inclusive:
                // with 10 to 30 mm allowed, 30 passes and 31 fails.
                if (reflCompCheck.VerifyDistanceRange)
                {
                    var distanceMinRef = reflCompCheck.AllowedMinDistanceMm;
                    var distanceMaxRef = reflCompCheck.AllowedMaxDistanceMm;

                    if (metaInfo.DistanceInMm < distanceMinRef || metaInfo.DistanceInMm > distanceMaxRef)
                    {
                        metaInfo.SetInvalidFlag(metaInfo.OperationBehaviour, SpectralStatusFlags.Invalid_DistanceOutOfRange);
                    }
                }

                // Records which distance compensation version was applied as an extra property: 2
                // when V2 data were loaded, otherwise 1.
                var rfbComp = _infoDistanceCompensation.V2Loaded ? 2 : 1;
                const string propName = "DistanceCompensationVersion";
                metaInfo.AdditionalProperties.Add(new Property(propName, rfbComp) { Category = "DistanceCompensation" });
            }
            else
            {
                // Without distance data, the plain Rfb correction runs with the same certificates.
                rfb = RfbCorrection.Calculate4Reflection(minMaxReflection, _certificateRfb, _certificateMaximumReference, requiresMinimumReference ? _certificateMinimumReference : null, false);
            }

            metaInfo.ExecutionStep |= ModuleCompensationFlags.RfbCorrected;

            var result = new Spectrum(rfb, _destWavelengths)
            {
                ExtendedInfo = metaInfo,
                Type = SpectrumType.R
            };

            return result;
        }

        /// <summary>
        /// Returns null unless the normalized transmission exists, Rfb for transmission is enabled
        /// and the Rfb reflection result exists.
        /// </summary>
        private Spectrum CalculateRfbTransmission(bool calcRfb4Transmission, bool calcMaxCert,
            Spectrum normalizationTransmission, Spectrum rfbReflection)
        {
            if (normalizationTransmission == null)
                return null;

            if (!calcRfb4Transmission || rfbReflection == null)
                return null;

            // The Rfb reflection values feed the transmission correction.
            var rfb = RfbCorrection.Calculate4Transmission(normalizationTransmission, _certificateRfb, (double[])rfbReflection, false);
            var metaInfo = normalizationTransmission.ExtendedInfo.Clone();

            // A missing white certificate marks the normalized transmission unsafe.
            if (!calcMaxCert)
                normalizationTransmission.ExtendedInfo.SetUnsafeFlag(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, SpectralStatusFlags.Unsafe_MissingWhiteCertificateForRfb);

            CopyStatusFlags(rfbReflection.ExtendedInfo, metaInfo);

            metaInfo.ExecutionStep |= ModuleCompensationFlags.RfbCorrected;

            var result = new Spectrum(rfb, _destWavelengths)
            {
                ExtendedInfo = metaInfo,
                Type = SpectrumType.T
            };

            return result;
        }

        /// <summary>
        /// Returns null for a missing input and returns the input itself when the correction is not
        /// requested.
        /// </summary>
        private Spectrum CalculateAdditionalCorrection(bool isReflection, bool calcAdditionalCorrection, Spectrum rfb)
        {
            if (rfb == null)
                return null;

            if (!calcAdditionalCorrection)
                return rfb;

            var rfbTmpSource = rfb.Clone();
            var additionalCorrection = isReflection ? _certificateAdditionalCorrectionReflection : _certificateAdditionalCorrectionTransmission;

            // Every row is multiplied pixel by pixel by the certificate value at the same
            // destination index, so 0.5 with factor 1.02 gives 0.51. The certificate must be at
            // least as long as each row.
            for (int i = 0; i < rfbTmpSource.Data.Length; i++)
                for (int j = 0; j < rfbTmpSource.Data[i].Length; j++)
                    rfbTmpSource.Data[i][j] = rfbTmpSource.Data[i][j] * additionalCorrection[j];

            var metaInfo = rfb.ExtendedInfo.Clone();
            metaInfo.ExecutionStep |= ModuleCompensationFlags.AdditionalCorrection;

            var result = new Spectrum(rfbTmpSource, _destWavelengths)
            {
                ExtendedInfo = metaInfo,
                Type = isReflection ? SpectrumType.R : SpectrumType.T
            };

            return result;
        }

        #endregion ApplyCompensations - subroutines

        #region GetResult - subroutines

        /// <summary>
        /// Adds the per-source spectra straight from the calculation sources, independent of the
        /// merged buffers.
        /// </summary>
        private void AddModuleResults(ChannelScan allRequestedResults,
                                      SpectralOperationBehavior opBeh,
                                      ModuleResultFlags resultMode, ModuleCompensationFlags requestedCompensations)
        {
            // Only Irradiance, None and Module modes produce per-module results.
            if (resultMode != ModuleResultFlags.Irradiance && resultMode != ModuleResultFlags.None && resultMode != ModuleResultFlags.Module)
                return;

            // Interlink concerns merged results, so it is dropped before module stages are picked.
            requestedCompensations &= ~ModuleCompensationFlags.Interlink;

            // None mode adds module results only when no compensation remains requested; the
            // highest flag is then None.
            if (resultMode == ModuleResultFlags.None && requestedCompensations != 0)
                return;

            foreach (var source in _merger.CalculationSources)
            {
                var name = GetResultChannelName(source.SpectralType);

                if (resultMode != ModuleResultFlags.Irradiance)
                {
                    // Non-Irradiance modes add one spectrum per source at the highest requested
                    // stage. For example, a mask with bits 1 and 8 set yields the stage with value
                    // 8.
                    var highestFlag = GetHighestFlagFromMask(requestedCompensations);
                    var highestCompSpectrum = source.GetCompensatedSpectrum(opBeh, highestFlag);

                    if (null == highestCompSpectrum)
                        continue;

                    var result = new SpectralChannelData(source.UniqueId, name, highestCompSpectrum);
                    allRequestedResults.Add(result);
                    continue;
                }

                // Irradiance adds every stage whose bits are all requested. A flag value of 0
                // matches any mask, and a source without a given stage is skipped.
                var compensationsFlagArr = (ModuleCompensationFlags[])Enum.GetValues(typeof(ModuleCompensationFlags));

                foreach (var flag in compensationsFlagArr)
                {
                    if ((requestedCompensations & flag) != flag)
                        continue;

                    var smInfo = source.GetCompensatedSpectrum(opBeh, flag);

                    if (null == smInfo)
                        continue;

                    var result = new SpectralChannelData(source.UniqueId, name, smInfo);
                    allRequestedResults.Add(result);
                }
            }
        }

        /// <summary>
        /// Adds the merged and interpolated spectra of the behaviour under the unit id.
        /// </summary>
        private void AddMergedResults(ChannelScan allRequestedResults,
                                      SpectralOperationBehavior opBeh,
                                      ModuleResultFlags resultMode, ModuleCompensationFlags requestedCompensations)
        {
            bool isBypassOrDarkMeasurement = opBeh == SpectralOperationBehavior.BypassReference || opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour;

            // Outside Irradiance mode, a requested relative power or normalization replaces the
            // merged spectra for sample and reference behaviours, so none are added. Bypass and
            // dark runs always add them.
            if (resultMode != ModuleResultFlags.Irradiance &&
                !isBypassOrDarkMeasurement &&
                (requestedCompensations & (ModuleCompensationFlags.RelativePower | ModuleCompensationFlags.Normalized)) != 0)
            {
                return;
            }

            {
                var spectrumMI = _mergedInterpolatedBypass.GetBuffer(opBeh);

                if (spectrumMI != null)
                {
                    var channelData = new SpectralChannelData(_uniqueId, _nameBypass, spectrumMI);
                    allRequestedResults.Add(channelData);
                }

                // The switched bypass adds a second entry under the bypass name when present.
                spectrumMI = _mergedInterpolatedSwitchedBypass?.GetBuffer(opBeh);

                if (spectrumMI != null)
                {
                    var channelData = new SpectralChannelData(_uniqueId, _nameBypass, spectrumMI);
                    allRequestedResults.Add(channelData);
                }

                spectrumMI = _mergedInterpolatedTransmission.GetBuffer(opBeh);

                if (spectrumMI != null)
                {
                    var channelData = new SpectralChannelData(_uniqueId, _nameTransmission, spectrumMI);
                    allRequestedResults.Add(channelData);
                }

                spectrumMI = _mergedInterpolatedReflection.GetBuffer(opBeh);

                if (spectrumMI != null)
                {
                    var channelData = new SpectralChannelData(_uniqueId, _nameReflection, spectrumMI);
                    allRequestedResults.Add(channelData);
                }

                spectrumMI = _mergedInterpolatedEmission.GetBuffer(opBeh);

                if (spectrumMI != null)
                {
                    var channelData = new SpectralChannelData(_uniqueId, _nameEmission, spectrumMI);
                    allRequestedResults.Add(channelData);
                }
            }
        }

        /// <summary>
        /// Adds the relative power spectra of the behaviour per channel.
        /// </summary>
        private void AddRelativePowerResults(ChannelScan allRequestedResults,
                                             SpectralOperationBehavior opBeh,
                                             ModuleResultFlags resultMode, ModuleCompensationFlags requestedCompensations)
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (resultMode)
            {
                // Irradiance and Processed always list relative power.
                case ModuleResultFlags.Irradiance:
                case ModuleResultFlags.Processed:
                    break;
                default:
                    // In other modes, normalization replaces relative power for the internal
                    // maximum reference, and for other behaviours relative power must be
                    // requested.
                    if ((opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && (requestedCompensations & ModuleCompensationFlags.Normalized) != 0) ||
                        (opBeh != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && (requestedCompensations & ModuleCompensationFlags.RelativePower) == 0))
                    {
                        return;
                    }
                    break;

            }

            // Missing channels are skipped; for the external minimum reference only reflection can
            // be present.
            var spectrum = GetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Transmission);

            if (spectrum != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameTransmission, spectrum);
                allRequestedResults.Add(result);
            }

            spectrum = GetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Reflection);

            if (spectrum != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameReflection, spectrum);
                allRequestedResults.Add(result);
            }

            spectrum = GetRelativePowerBuffer(opBeh, SpectralMeasurementChannelType.Emission);

            if (spectrum != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameEmission, spectrum);
                allRequestedResults.Add(result);
            }
        }

        /// <summary>
        /// Irradiance lists every chain stage that exists. Other modes list only the last stage per
        /// channel, decided from the requested flags. For example, with White and RfbCorrected
        /// enabled, reflection lists only RfbReflection.
        /// </summary>
        private void AddNormalizedResults(ChannelScan allRequestedResults,
                                          ModuleResultFlags resultMode, ModuleCompensationFlags requestedCompensations)
        {
            GetAdditionalNormalizationSteps(requestedCompensations, out var calcMinCert, out var calcMaxCert,
                out var calcRfb, out var calcRfb4Transmission, out _, out var calcAdditionalCorrectionT, out var calcAdditionalCorrectionR);

            if ((resultMode == ModuleResultFlags.Irradiance || (!calcMinCert && !calcMaxCert && !calcRfb && !calcAdditionalCorrectionR)) &&
                NormalizationReflection != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameReflection, NormalizationReflection);
                allRequestedResults.Add(result);
            }

            if (
                (resultMode == ModuleResultFlags.Irradiance || (!calcRfb4Transmission && !calcAdditionalCorrectionT)) &&
                NormalizationTransmission != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameTransmission, NormalizationTransmission);
                allRequestedResults.Add(result);
            }

            // Emission follows the reflection rule, since MinMaxEmission below is also skipped
            // whenever Rfb or additional reflection correction is enabled.
            if ((resultMode == ModuleResultFlags.Irradiance || (!calcMinCert && !calcMaxCert && !calcRfb && !calcAdditionalCorrectionR)) &&
                NormalizationEmission != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameEmission, NormalizationEmission);
                allRequestedResults.Add(result);
            }

            // MinMax reflection is listed only if a certificate step ran; without one it is the
            // same instance as the normalization.
            if ((resultMode == ModuleResultFlags.Irradiance || (!calcRfb && !calcAdditionalCorrectionR)) &&
                MinMaxReflection != null &&
                (calcMaxCert || calcMinCert))
            {
                var result = new SpectralChannelData(_uniqueId, _nameReflection, MinMaxReflection);
                allRequestedResults.Add(result);
            }

            if ((resultMode == ModuleResultFlags.Irradiance || (!calcRfb && !calcAdditionalCorrectionR)) &&
                MinMaxEmission != null &&
                calcMaxCert)
            {
                var result = new SpectralChannelData(_uniqueId, _nameEmission, MinMaxEmission);
                allRequestedResults.Add(result);
            }

            if ((resultMode == ModuleResultFlags.Irradiance || !calcAdditionalCorrectionR) &&
                RfbReflection != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameReflection, RfbReflection);
                allRequestedResults.Add(result);
            }

            // Rfb transmission in non-Irradiance modes needs calcRfb4Transmission, which depends
            // on RelativePowerTransmission existing.
            if ((resultMode == ModuleResultFlags.Irradiance || (calcRfb4Transmission && !calcAdditionalCorrectionT)) &&
                RfbTransmission != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameTransmission, RfbTransmission);
                allRequestedResults.Add(result);
            }

            if (calcAdditionalCorrectionR && AdditionalCorrectedReflection != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameReflection, AdditionalCorrectedReflection);
                allRequestedResults.Add(result);
            }

            if (calcAdditionalCorrectionT && AdditionalCorrectedTransmission != null)
            {
                var result = new SpectralChannelData(_uniqueId, _nameTransmission, AdditionalCorrectedTransmission);
                allRequestedResults.Add(result);
            }
        }

        /// <summary>
        /// Each step needs its flag and its loaded certificate; ApplyCompensations and
        /// AddNormalizedResults both decide the chain through this method.
        /// </summary>
        private void GetAdditionalNormalizationSteps(ModuleCompensationFlags requestedCompensations,
                                                     out bool calcMinCert, out bool calcMaxCert,
                                                     out bool calcRfb, out bool calcRfb4Transmission, out bool calcDistanceCompensation,
                                                     out bool calcAdditionalCorrectionT, out bool calcAdditionalCorrectionR)
        {
            var hasBypass = _merger.HasBypass;

            // With bypass, the minimum certificate applies only when the minimum reference is
            // used; without bypass, only when auto dark reference is off.
            calcMinCert = (requestedCompensations & ModuleCompensationFlags.Black) != 0 && _certificateMinimumReference != null &&
                ((!_ignoresMinimumReferenceForNormalization && hasBypass) || (!hasBypass && !_autoDarkReference));
            calcMaxCert = (requestedCompensations & ModuleCompensationFlags.White) != 0 && _certificateMaximumReference != null;
            calcRfb = (requestedCompensations & ModuleCompensationFlags.RfbCorrected) != 0 && _certificateRfb != null;
            // Distance compensation also needs Rfb and available distance data.
            calcDistanceCompensation = ((requestedCompensations & ModuleCompensationFlags.Distance) != 0) && _infoDistanceCompensation?.IsAvailable == true && calcRfb;
            // Rfb for transmission also needs a sample transmission relative power in the current
            // results.
            calcRfb4Transmission = calcRfb && RelativePowerTransmission != null;
            calcAdditionalCorrectionR = (requestedCompensations & ModuleCompensationFlags.AdditionalCorrection) != 0 && _certificateAdditionalCorrectionReflection != null;
            calcAdditionalCorrectionT = (requestedCompensations & ModuleCompensationFlags.AdditionalCorrection) != 0 && _certificateAdditionalCorrectionTransmission != null;
        }

        #endregion GetResult - subroutines

        #region Common utilities

        /// <summary>
        /// Falls back to the unit name plus the channel type and caches the result in the name
        /// field, so a unit named Head1 gives "Head1 Reflection". Unknown types get the bare unit
        /// name.
        /// </summary>
        private string GetResultChannelName(SpectralMeasurementChannelType type)
        {
            switch (type)
            {
                case SpectralMeasurementChannelType.Reflection: return _nameReflection ?? (_nameReflection = _name + " Reflection");
                case SpectralMeasurementChannelType.Transmission: return _nameTransmission ?? (_nameTransmission = _name + " Transmission");
                case SpectralMeasurementChannelType.Bypass: return _nameBypass ?? (_nameBypass = _name + " Bypass");
                case SpectralMeasurementChannelType.Emission: return _nameEmission ?? (_nameEmission = _name + " Emission");
            }

            return _name;
        }

        /// <summary>
        /// Maps behaviour and channel type to the relative power properties; the internal maximum
        /// reference maps to the sample properties.
        /// </summary>
        private Spectrum GetRelativePowerBuffer(SpectralOperationBehavior opBeh, SpectralMeasurementChannelType type)
        {
            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
            {
                if (type == SpectralMeasurementChannelType.Reflection)
                    return RelativePowerReflection;

                if (type == SpectralMeasurementChannelType.Transmission)
                    return RelativePowerTransmission;

                if (type == SpectralMeasurementChannelType.Emission)
                    return RelativePowerEmission;

                return null;
            }

            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
            {
                if (type == SpectralMeasurementChannelType.Reflection)
                    return RelativePowerMaximumReflection;

                if (type == SpectralMeasurementChannelType.Transmission)
                    return RelativePowerMaximumTransmission;

                if (type == SpectralMeasurementChannelType.Emission)
                    return RelativePowerMaximumEmission;

                return null;
            }

            if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && type == SpectralMeasurementChannelType.Reflection)
                return RelativePowerMinimumReflection;

            return null;
        }

        /// <summary>
        /// Counterpart of GetRelativePowerBuffer; combinations without a property are discarded.
        /// </summary>
        private void SetRelativePowerBuffer(SpectralOperationBehavior opBeh, SpectralMeasurementChannelType type, Spectrum spectrum)
        {
            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
            {
                if (type == SpectralMeasurementChannelType.Reflection)
                {
                    RelativePowerReflection = spectrum;
                }
                else if (type == SpectralMeasurementChannelType.Transmission)
                {
                    RelativePowerTransmission = spectrum;
                }
                else if (type == SpectralMeasurementChannelType.Emission)
                {
                    RelativePowerEmission = spectrum;
                }
            }
            else if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
            {
                if (type == SpectralMeasurementChannelType.Reflection)
                {
                    RelativePowerMaximumReflection = spectrum;
                }
                else if (type == SpectralMeasurementChannelType.Transmission)
                {
                    RelativePowerMaximumTransmission = spectrum;
                }
                else if (type == SpectralMeasurementChannelType.Emission)
                {
                    RelativePowerMaximumEmission = spectrum;
                }
            }
            else if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && type == SpectralMeasurementChannelType.Reflection)
            {
                RelativePowerMinimumReflection = spectrum;
            }
        }

        /// <summary>
        /// Cubic resampling of the first data row onto the destination grid, so certificate index i
        /// belongs to the same wavelength as merged pixel i. Extra rows are ignored.
        /// </summary>
        private double[] CalculateAdaptedSpectrum(Spectrum src)
        {
            if (src == null)
                return null;

            return AdaptSpectrumToTargetLambdas.CalculateCubic(src.Data[0], src.WavelengthArray, _destWavelengths, true);
        }

        /// <summary>
        /// Returns true whenever there is nothing to verify: no spectrum, verification off, no
        /// NettoSignal step, or no threshold for the channel type.
        /// </summary>
        private bool VerifyInterpolatedNettoSignal(Spectrum srcInterpolatedNettoSignal, SpectralMeasurementChannelType spectralType)
        {
            if (srcInterpolatedNettoSignal == null)
                return true;

            if (!(_merger.ReferenceVerification?.VerifyNettoSignalLevel ?? false))
                return true;

            var executionStep = srcInterpolatedNettoSignal?.ExtendedInfo?.ExecutionStep ?? ModuleCompensationFlags.None;

            if ((executionStep & ModuleCompensationFlags.NettoSignal) == 0)
                return true;

            // Interlink is removed first. If the remaining flags other than NettoSignal then
            // compare greater than NettoSignal as a number, the spectrum is not checked.
            executionStep &= ~ModuleCompensationFlags.Interlink;

            if ((executionStep & ~ModuleCompensationFlags.NettoSignal) > ModuleCompensationFlags.NettoSignal)
                return true;

            double[] criticalNettoSignalLevelInterpol;

            switch (spectralType)
            {
                case SpectralMeasurementChannelType.Bypass:
                    criticalNettoSignalLevelInterpol = _criticalNettoSignalLevelBypass;
                    break;
                case SpectralMeasurementChannelType.Transmission:
                    criticalNettoSignalLevelInterpol = _criticalNettoSignalLevelTransmission;
                    break;
                case SpectralMeasurementChannelType.Reflection:
                    criticalNettoSignalLevelInterpol = _criticalNettoSignalLevelReflection;
                    break;
                case SpectralMeasurementChannelType.Emission:
                    criticalNettoSignalLevelInterpol = _criticalNettoSignalLevelEmission;
                    break;
                default:
                    criticalNettoSignalLevelInterpol = null;
                    break;
            }

            if (criticalNettoSignalLevelInterpol == null)
                return true;

            var verificationResult = true;

            var spectrumData = srcInterpolatedNettoSignal.Data;
            var spectralRowsCount = spectrumData.GetLength(0);

            // Each row is compared pixel by pixel with the same threshold array. A pixel below its
            // threshold, such as 120 against 150, fails the spectrum and ends that row's scan.
            for (var row = 0; row < spectralRowsCount; row++) //each row loop
            {
                var rowSpectralData = spectrumData[row];
                var pixelsCount = rowSpectralData.Length;

                for (var pixelIndex = 0; pixelIndex < pixelsCount; pixelIndex++) //all pixels of a row
                {
                    var nettoValue = rowSpectralData[pixelIndex];
                    var labelValue = criticalNettoSignalLevelInterpol[pixelIndex];

                    if (nettoValue >= labelValue)
                        continue;

                    verificationResult = false;
                    break;
                }
            }

            var info = srcInterpolatedNettoSignal.ExtendedInfo;

            // A failure sets the netto-too-low unsafe flag for the spectrum's own behaviour.
            if (!verificationResult && info != null)
            {
                info.SetUnsafeFlag(info.OperationBehaviour, SpectralStatusFlags.Unsafe_NettoTooLowInInterpolationRange);
            }

            return verificationResult;
        }

        /// <summary>
        /// Copies only the flag categories that are set on the source.
        /// </summary>
        private void CopyStatusFlags(SpectrumInformation srcInfo, SpectrumInformation destInfo)
        {
            if (srcInfo.IsUnsafe)
                destInfo.CopyUnsafeFlags(srcInfo);

            if (srcInfo.IsInvalid)
                destInfo.CopyInvalidFlags(srcInfo);
        }

        /// <summary>
        /// Counts how far the value can be shifted right before it reaches zero. For example, 11
        /// (binary 1011) takes four shifts, numberOfShifts ends at 3 and the result is 1 &lt;&lt; 3
        /// = 8.
        /// </summary>
        private ModuleCompensationFlags GetHighestFlagFromMask(ModuleCompensationFlags srcFlag)
        {
            if (srcFlag == 0)
                return ModuleCompensationFlags.None;

            var numberOfShifts = -1;

            for (uint flagReminder = (uint)srcFlag; flagReminder > 0; flagReminder >>= 1)
                numberOfShifts++;

            return (ModuleCompensationFlags)(1 << numberOfShifts);
        }

        /// <summary>
        /// Checks four prerequisites in fixed order: bypass, external minimum, external maximum,
        /// dark. The first missing one returns false when ignoreMissingReferences is set, and
        /// otherwise throws with a message naming that measurement.
        /// </summary>
        public bool CheckAvailableReferences4Normalization(
            ModuleCompensationFlags requestedCompensations,
            bool ignoreMissingReferences, UnitParameter unitParameter)
        {
            if (!HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.BypassReference, requestedCompensations, unitParameter))
            {
                if (ignoreMissingReferences)
                    return false;

                throw new MissingInternalMaximumReferenceException(_uniqueId, "Please measure internal maximum reference before.".Localize(), _name);
            }

            if (!HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, requestedCompensations, unitParameter))
            {
                if (ignoreMissingReferences)
                    return false;

                throw new ProgrammableChannelException(_uniqueId, "Please measure external minimum reference before.".Localize(), _name);
            }

            if (!HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, requestedCompensations, unitParameter))
            {
                if (ignoreMissingReferences)
                    return false;

                throw new ProgrammableChannelException(_uniqueId, "Please measure external maximum reference before.".Localize(), _name);
            }

            if (!HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior.DarkMeasurementBehaviour, requestedCompensations, unitParameter))
            {
                if (ignoreMissingReferences)
                    return false;

                throw new ProgrammableChannelException(_uniqueId, "Please measure dark values before.".Localize(), _name);
            }

            return true;
        }

        /// <summary>
        /// Returns true when the behaviour is not needed for the requested compensations, or when
        /// every relevant source has it with a matching integration time. Returns false when no
        /// sources exist.
        /// </summary>
        public bool HasValuesForOrDoNotNeedAny4SampleMeasurement(SpectralOperationBehavior opBeh,
            ModuleCompensationFlags requestedCompensations, UnitParameter unitParameter)
        {
            if (_merger?.CalculationSources == null)
                return false;

            // Behaviours other than the four reference kinds never block.
            if (opBeh != SpectralOperationBehavior.DarkMeasurementBehaviour &&
                opBeh != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour &&
                opBeh != SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour &&
                opBeh != SpectralOperationBehavior.BypassReference)
            {
                return true;
            }

            if (opBeh == SpectralOperationBehavior.BypassReference && !_supportsInternalReference)
            {
                return true;
            }

            var lastStepNormalize = (requestedCompensations & ModuleCompensationFlags.Normalized) != 0;

            // The minimum reference is needed only with normalization, a bypass, and the minimum
            // reference in use.
            if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                if (_ignoresMinimumReferenceForNormalization || !lastStepNormalize || !_merger.HasBypass)
                    return true;
            }

            if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && !lastStepNormalize)
                return true;

            var lastStepDark = (requestedCompensations & ModuleCompensationFlags.NettoSignal) != 0;

            if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour && !lastStepDark)
                return true;

            // Without a SpectralUnitParameter nothing is checked and the behaviour counts as
            // available.
            var measurementMissing = false;
            var spectralParam = unitParameter as SpectralUnitParameter;

            if (null != spectralParam)
            {
                var useNettoSignal = (requestedCompensations & ModuleCompensationFlags.NettoSignal) != 0;
                // The first non-bypass source serves as the sample for the bypass checks.
                var sample = _merger.CalculationSources.FirstOrDefault(x => x.SpectralType != SpectralMeasurementChannelType.Bypass);

                for (var index = 0; index < _merger.CalculationSources.Count; index++)
                {
                    var src = _merger.CalculationSources[index];

                    // Per-source filters: bypass checks look at bypass sources only, minimum
                    // reference checks skip transmission sources, and with internal reference the
                    // bypass sources are skipped for external references.
                    if (opBeh == SpectralOperationBehavior.BypassReference &&
                        src.SpectralType != SpectralMeasurementChannelType.Bypass)
                    {
                        continue;
                    }

                    if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour &&
                        src.SpectralType == SpectralMeasurementChannelType.Transmission)
                    {
                        continue;
                    }

                    if (_supportsInternalReference &&
                        src.SpectralType == SpectralMeasurementChannelType.Bypass &&
                        (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour || opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
                    {
                        continue;
                    }

                    var behaviorToCheck = opBeh;

                    // In switched mode, the transmission source's maximum reference is looked up
                    // under the minimum reference behaviour, where CalculateMergeAndInterpolate
                    // takes it from.
                    if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && src.SpectralType == SpectralMeasurementChannelType.Transmission && _switchExternalMinAndMaxRefForTransmission)
                        behaviorToCheck = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;

                    measurementMissing = !src.IsAvailable(behaviorToCheck);
                    if (measurementMissing) break;

                    // The integration time to compare is derived from the unit parameters at this
                    // source index.
                    var timeToCheck = GetIntegrationTimeMsToCheck(spectralParam, index, behaviorToCheck, lastStepDark, useNettoSignal);
                    var hasDifferentIntegrationTime = !src.HasMatchingIntegrationTime(behaviorToCheck, timeToCheck);

                    // For bypass, beyond its own integration time: when the sample source has an
                    // external reference, the bypass must have it too, with a matching integration
                    // time unless netto signal is used.
                    if (opBeh == SpectralOperationBehavior.BypassReference)
                    {
                        measurementMissing = hasDifferentIntegrationTime;

                        if (!measurementMissing && lastStepNormalize && sample != null)
                        {
                            if (!_ignoresMinimumReferenceForNormalization)
                            {
                                behaviorToCheck = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;

                                if (sample.IsAvailable(behaviorToCheck) &&
                                    (!src.IsAvailable(behaviorToCheck) || (!useNettoSignal && !src.HasMatchingIntegrationTime(behaviorToCheck, timeToCheck))))
                                {
                                    measurementMissing = true;
                                }
                            }

                            if (!measurementMissing)
                            {
                                behaviorToCheck = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;

                                if (sample.IsAvailable(behaviorToCheck) &&
                                    (!src.IsAvailable(behaviorToCheck) || (!useNettoSignal && !src.HasMatchingIntegrationTime(behaviorToCheck, timeToCheck))))
                                {
                                    measurementMissing = true;
                                }
                            }
                        }
                    }
                    else if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour)
                    {
                        // For dark, beyond its own integration time, a source counts as missing a
                        // reference only when it has neither a dark for it nor a matching
                        // integration time. The transmission maximum check is skipped in switched
                        // mode.
                        measurementMissing = hasDifferentIntegrationTime;

                        if (!measurementMissing && lastStepNormalize)
                        {
                            if (!_ignoresMinimumReferenceForNormalization)
                            {
                                behaviorToCheck = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                                if (!src.HasDark(behaviorToCheck) && !src.HasMatchingIntegrationTime(behaviorToCheck, timeToCheck))
                                {
                                    measurementMissing = true;
                                }
                            }

                            if (!measurementMissing && (!_switchExternalMinAndMaxRefForTransmission || src.SpectralType != SpectralMeasurementChannelType.Transmission))
                            {
                                behaviorToCheck = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                                if (!src.HasDark(behaviorToCheck) && !src.HasMatchingIntegrationTime(behaviorToCheck, timeToCheck))
                                {
                                    measurementMissing = true;
                                }
                            }
                        }
                    }
                    else if (!useNettoSignal)
                    {
                        // Other reference behaviours compare integration time only when netto
                        // signal is not requested.
                        measurementMissing = hasDifferentIntegrationTime;
                    }

                    if (measurementMissing) break;
                }
            }

            var hasSampleMeasurement = !measurementMissing;
            return hasSampleMeasurement;
        }

        /// <summary>
        /// Returns one entry per source, paired with its module serial.
        /// </summary>
        public IEnumerable<SpectrumSourceCompensationData> GetReferences()
        {
            var result = new List<SpectrumSourceCompensationData>();

            foreach (var source in _merger.CalculationSources)
            {
                result.Add(new SpectrumSourceCompensationData(source.ModuleSerial, source.GetReferences()));
            }

            return result;
        }

        /// <summary>
        /// Uses the sample integration time when useNettoSignal is set without useNettoSignalrate.
        /// Otherwise it uses reference times for external min/max and sample times for other
        /// behaviours. For flash lamp modules the time is multiplied by FlashIntegrationTime, so 5
        /// ms with factor 3 gives 15.
        /// </summary>
        private double GetIntegrationTimeMsToCheck(SpectralUnitParameter sup, int ssIndex, SpectralOperationBehavior opBeh, bool useNettoSignal, bool useNettoSignalrate)
        {
            double integrationTimeMs;

            if (useNettoSignal && !useNettoSignalrate)
                integrationTimeMs = sup.SampleMeasurementModuleIntegrationTimesMs[ssIndex];
            else
            {
                switch (opBeh)
                {
                    case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                        integrationTimeMs = sup.ReferenceMeasurementModuleIntegrationTimesMs[ssIndex];
                        break;
                    default:
                        integrationTimeMs = sup.SampleMeasurementModuleIntegrationTimesMs[ssIndex];
                        break;
                }
            }

            var ssParam = sup.ModuleParameters[ssIndex];

            if (ssParam.HasFlashLamp)
                integrationTimeMs *= ssParam.FlashIntegrationTime;

            return integrationTimeMs;
        }

        #endregion Common utilities

        /// <summary>
        /// Four slots per channel type. The internal maximum reference and the bypass reference
        /// share one slot; other behaviours have no slot, so SetBuffer ignores them and GetBuffer
        /// returns null.
        /// </summary>
        private class MergedInterpolatedBuffer
        {
            private Spectrum _darkRef;
            private Spectrum _extMaxRef;
            private Spectrum _extMinRef;
            private Spectrum _intMaxRefOrSample;

            public void ResetResults()
            {
                _darkRef = null;
                _extMaxRef = null;
                _extMinRef = null;
                _intMaxRefOrSample = null;
            }

            public Spectrum GetBuffer(SpectralOperationBehavior opBeh)
            {
                switch (opBeh)
                {
                    case SpectralOperationBehavior.DarkMeasurementBehaviour: return _darkRef;
                    case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour: return _extMinRef;
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour: return _extMaxRef;
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    case SpectralOperationBehavior.BypassReference: return _intMaxRefOrSample;
                    default: return null;
                }
            }

            public void SetBuffer(SpectralOperationBehavior opBeh, Spectrum spectrum)
            {
                switch (opBeh)
                {
                    case SpectralOperationBehavior.DarkMeasurementBehaviour: _darkRef = spectrum; break;
                    case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour: _extMinRef = spectrum; break;
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour: _extMaxRef = spectrum; break;
                    case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    case SpectralOperationBehavior.BypassReference: _intMaxRefOrSample = spectrum; break;
                }
            }
        }
    }
}
