/*
 * Runs one spectral module's raw spectrum through an ordered chain of calibration compensations
 * and keeps each intermediate result in its own BufferWithStepInfo, so any step can be returned as
 * a Spectrum with matching status information. Input enters through SetSpectrum or CloneRawData,
 * and the dark enters through the Dark setter. Apply and CloneRawData call DoApply, where each
 * step reads Processed, writes its own buffer and points Processed at it. VerifyReference then
 * compares the results with the reference-verification thresholds and records unsafe and invalid
 * flags in fields and in the held SpectrumInformation. Most members lock one object, and the
 * private step and check helpers rely on a caller that already holds it.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Clone gives the copy its own step buffers and extended info. MemberwiseClone still shares
    /// every other reference field, such as _info, _dark, _processedDark and
    /// _referenceVerification, with this instance.
    /// </summary>
    public class ModuleCompensationBuffer : ICloneable
    {
        #region [ Fields ]

        /// <summary>
        /// Combines the flag of every step that has a dedicated BufferWithStepInfo below, from
        /// revision-pixel correction through net signal rate.
        /// </summary>
        public const ModuleCompensationFlags ModuleSpecific =
            ModuleCompensationFlags.RevisionPixelCompensated
            | ModuleCompensationFlags.Correction3S
            | ModuleCompensationFlags.NettoSignal
            | ModuleCompensationFlags.Nonlinearity
            | ModuleCompensationFlags.StraylightDiffuse
            | ModuleCompensationFlags.Matrix
            | ModuleCompensationFlags.ExternalInfluence
            | ModuleCompensationFlags.InternalDetectorTemperature
            | ModuleCompensationFlags.SpectralSensitivity
            | ModuleCompensationFlags.NettoSignalRate;

        /// <summary>
        /// Calibration data of the module: original wavelengths, revision pixels and coefficient
        /// sets. Its Has*Info properties decide which steps SupportedCompensationsMask offers. It
        /// is set by UpdateReferenceVerification, or taken from the source in CloneRawData while it
        /// is still null.
        /// </summary>
        private ModuleCompensationInfo _info;
        /// <summary>
        /// True for a dark-measurement channel. DoApply then stops after 3S correction, and
        /// SupportedCompensationsMask offers no step from NettoSignal onward.
        /// </summary>
        private readonly bool _isDark;
        /// <summary>
        /// Behaviour under which this buffer's own unsafe and invalid flags are written into the
        /// extended info. The constructor turns MinMaxSequential into UnknownBehaviour for bypass
        /// channels.
        /// </summary>
        private readonly SpectralOperationBehavior _opBeh;

        /// <summary>
        /// Mode of the last DoApply, already masked to the supported steps. Apply compares it with
        /// the requested mode to decide whether a recalculation is needed. ResetResults sets it
        /// back to None.
        /// </summary>
        private ModuleCompensationFlags _lastDestinationMode;

        /// <summary>
        /// Keeps only the revision-pixel and 3S bits that were used to prepare _processedDark.
        /// ApplyNettoSignal compares it with the current mode to decide whether the cached dark
        /// must be rebuilt.
        /// </summary>
        private ModuleCompensationFlags _lastDarkDestinationMode;

        /// <summary>
        /// True after new raw data or a new dark arrives. It forces Apply(mode, behaviour, time) to
        /// recalculate even when a result exists for the same mode. The ResetResults inside each
        /// DoApply clears it.
        /// </summary>
        private bool _darkChanged;
        /// <summary>
        /// Dark spectrum subtracted in the NettoSignal step. The Dark setter stores an all-zero
        /// spectrum as null.
        /// </summary>
        private Spectrum _dark;

        /// <summary>
        /// Cache of the dark after the same revision-pixel and 3S corrections as the raw data. Null
        /// means ApplyNettoSignal must rebuild it.
        /// </summary>
        private SpectralArgument _processedDark;

        /// <summary>
        /// Status flags of the dark. They are loaded from its extended info, then changed by
        /// UpdateDarkTemperatureFlag and the Update*DarkFlag helpers. They are copied into every
        /// step whose flags include NettoSignal.
        /// </summary>
        private SpectralStatusFlags _darkStatusFlags;

        /// <summary>
        /// Dark timestamp in UTC. CheckMaxInternalRefreshTime measures the dark's age against the
        /// raw stamp with it.
        /// </summary>
        private DateTime _timeOfDarkAsUtc;

        /// <summary>
        /// Whether the dark counts as invalid. It is set together with _darkStatusFlags and decides
        /// whether the dark's invalid flags are shown on net-signal steps.
        /// </summary>
        private bool _darkIsInvalid;

        /// <summary>
        /// Whether the dark counts as unsafe. It is recomputed from the unsafe-class bits of
        /// _darkStatusFlags whenever one of them changes.
        /// </summary>
        private bool _darkIsUnsafe;

        /// <summary>
        /// Lowest ExecutionStep value, compared numerically, whose extended info receives this
        /// buffer's unsafe state. ResetResults sets mFB0_UnsafeMask; a check lowers it to None so
        /// that every step, raw included, carries the flag, or to NettoSignal.
        /// </summary>
        private ModuleCompensationFlags _minCompensationLevel4Unsafe;
        /// <summary>
        /// Same threshold as the field above, applied to the invalid state, and lowered to None by
        /// the invalid checks.
        /// </summary>
        private ModuleCompensationFlags _minCompensationLevel4Invalid;

        // for exceptions
        private Guid _ssID;
        private string _ssName;

        /// <summary>
        /// SpectralRange attached to each Spectrum built in CompensationStepSpectrum.
        /// </summary>
        private SpectralRange _range;

        /// <summary>
        /// Last device temperature inside the accepted range. ApplyInternalDetectorTemperature
        /// reuses it when the current reading is missing or out of range.
        /// </summary>
        private float? _lastTemperature;
        /// <summary>
        /// Raw stamp at which _lastTemperature was recorded; a reused temperature may be at most 60
        /// minutes older than the current raw stamp.
        /// </summary>
        private DateTime _temperatureTimeOfLast;

        /// <summary>
        /// Switches and thresholds for every check in the Verification region; CloneRawData takes
        /// over the source's instance.
        /// </summary>
        protected IReferenceMeasurementVerificationSettings _referenceVerification;
        private IInterpolationSettings _iis;

        /// <summary>
        /// One percent of the ADC span, (AdcMax - AdcMin) / 100, computed at the start of
        /// VerifyReference. With AdcMin 0 and AdcMax 65535 it is 655.35, so a 90 percent level
        /// becomes 58981.5.
        /// </summary>
        private double _onePercentOfAdcRange;
        /// <summary>
        /// Integration time of the current raw data. A change of more than 0.001 ms drops the dark,
        /// and ApplyNettoSignalRate requires it to be positive.
        /// </summary>
        private double _lastIntegrationTimeMs;
        private uint _lastAverage;
        /// <summary>
        /// Timestamp of the raw data. It is the stamp of every returned Spectrum and the base for
        /// the age and temperature-reuse checks.
        /// </summary>
        private DateTime _stampOfRaw;
        /// <summary>
        /// Union of every unsafe, invalid and neutral flag currently set by this buffer; IsUnsafe
        /// and IsInvalid are derived from it when a flag is cleared.
        /// </summary>
        private SpectralStatusFlags _statusFlags;
        /// <summary>
        /// Lower and upper ADC limits. They start at +infinity and -infinity so that CloneRawData
        /// can tell that they were never set.
        /// </summary>
        private double _adcMin;
        private double _adcMax;
        private bool _isUnsafe;
        private bool _isInvalid;

        /// <summary>
        /// Inclusive index window into OrigWavelengths used by the level and ADC checks.
        /// _endVerifyIndex of -1 marks an empty window, and then nothing is checked.
        /// </summary>
        private int _startVerifyIndex;
        private int _endVerifyIndex;

        /// <summary>
        /// Each step buffer holds the result of its step plus the cumulative flags of the steps run
        /// up to it; ResetResults nulls every result but keeps Raw's data.
        /// </summary>
        private BufferWithStepInfo _raw;
        private BufferWithStepInfo _revisionPixelCorrected;
        private BufferWithStepInfo _compensated3S;
        private BufferWithStepInfo _nonlinearityCorrected;
        private BufferWithStepInfo _nettoSignal;
        private BufferWithStepInfo _straylightDiffuseCorrected;
        private BufferWithStepInfo _matrixCompensated;
        private BufferWithStepInfo _nettoSignalRate;
        private BufferWithStepInfo _externalInfluenceCorrected;
        private BufferWithStepInfo _internalDetectorTemperatureCorrected;
        private BufferWithStepInfo _spectralSensitivity;
        /// <summary>
        /// Points to the buffer of the last step that ran, or to the raw data itself when no step
        /// applied; its Buffer being non-null is what IsResultAvailable reports.
        /// </summary>
        private BufferWithStepInfo _processed;

        /// <summary>
        /// Monitor used by almost every public member. Monitor locks are re-entrant, so nested
        /// calls from locked methods on the same thread do not deadlock.
        /// </summary>
        private readonly object CalculationLockObject = new object();

        /// <summary>
        /// Clone of the incoming spectrum's SpectrumInformation. Flag updates are written here, and
        /// every returned step gets its own clone of it. UpdateUnsafeFlag and UpdateInvalidFlag
        /// require it to be non-null.
        /// </summary>
        private SpectrumInformation _extendedInfo { get; set; }

        #endregion

        #region [ Creation ]

        /// <summary>
        /// Creates an empty buffer with no raw data. ResetResults runs while _extendedInfo is still
        /// null, so it only clears the step buffers and sets both minimum levels.
        /// </summary>
        public ModuleCompensationBuffer()
        {
            Raw = new BufferWithStepInfo();
            RevisionPixelCorrected = new BufferWithStepInfo();
            Compensated3S = new BufferWithStepInfo();
            NonlinearityCorrected = new BufferWithStepInfo();
            NettoSignal = new BufferWithStepInfo();
            StraylightDiffuseCorrected = new BufferWithStepInfo();
            MatrixCompensated = new BufferWithStepInfo();
            SpectralSensitivity = new BufferWithStepInfo();
            NettoSignalRate = new BufferWithStepInfo();
            ExternalInfluenceCorrected = new BufferWithStepInfo();
            InternalDetectorTemperatureCorrected = new BufferWithStepInfo();
            Processed = new BufferWithStepInfo();
            // Infinite sentinels, not real limits; CloneRawData only adopts the source's ADC
            // limits while these are still infinite.
            AdcMin = double.PositiveInfinity;
            AdcMax = double.NegativeInfinity;
            _lastDarkDestinationMode = ModuleCompensationFlags.None;
            _processedDark = null;
            _temperatureTimeOfLast = DateTime.MinValue;
            _timeOfDarkAsUtc = DateTime.MinValue;
            _lastTemperature = null;
            ResetResults();
        }

        /// <summary>
        /// Builds a buffer for one channel. A null info throws before anything else is configured.
        /// The verification window is computed from info and iis, and the operation behaviour
        /// decides whether this is a dark channel.
        /// </summary>
        public ModuleCompensationBuffer(ModuleCompensationInfo info, SpectralRange range,
            IReferenceMeasurementVerificationSettings referenceVerification,
            SpectralMeasurementChannelType spectralType, Guid ssID, string ssName,
            SpectralOperationBehavior opBeh, IInterpolationSettings iis)
        : this()
        {
            // Stored before the null check so that the exception already carries the channel's
            // identity.
            _ssID = ssID;
            _ssName = ssName;
            if (info == null)
                throw new ProgrammableChannelException(_ssID, $"missing module compensation info", _ssName);
            // Also assigns _info, which the rest of the buffer reads without null checks.
            UpdateReferenceVerification(referenceVerification, info, iis);
            SpectralType = spectralType;
            IsBypass = (SpectralType == SpectralMeasurementChannelType.Bypass);
            _opBeh = opBeh;
            // After this replacement _opBeh is never MinMaxSequential for a bypass channel, and
            // ClearSequentialBypassFlag clears flags under that behaviour as well.
            if (IsBypass && _opBeh == SpectralOperationBehavior.MinMaxSequential)
            {
                _opBeh = SpectralOperationBehavior.UnknownBehaviour;     // replace this behaviour for free channels
            }
            // Evaluated after the bypass replacement, so only DarkMeasurementBehaviour makes a
            // dark channel.
            _isDark = (_opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour);
            _range = range;
        }

        /// <summary>
        /// nur bei Verifikation
        /// </summary>
        public void UpdateReferenceVerification(IReferenceMeasurementVerificationSettings referenceVerification,
            ModuleCompensationInfo info, IInterpolationSettings iis)
        {
            // Replaces the settings and module info, then narrows the verify window to the
            // interpolated result range when iis asks for interpolated wavelengths with external
            // ranges ignored. The index logic treats OrigWavelengths as ascending. Example:
            // wavelengths 400 to 500 in steps of 10 with range 423 to 467 give 3 values at or
            // below 423, so start is index 2 (420), and 4 values at or above 467, so end is 11 - 4
            // = 7 (470).
            lock (CalculationLockObject)
            {
                _referenceVerification = referenceVerification;
                _info = info;
                var origWavelengths = _info.OrigWavelengths;
                _startVerifyIndex = 0;
                // Without interpolation settings the window covers every wavelength.
                _endVerifyIndex = origWavelengths.Length - 1;
                if (iis != null && iis.UseInterpolatedResultWavelengths && iis.IgnoreExternalRanges)
                {
                    // No overlap between the module and the interpolated range: the window becomes
                    // empty and every later max search reports no value.
                    if (origWavelengths[_endVerifyIndex] < iis.InterpolatedStartWave ||
                        origWavelengths[0] > iis.InterpolatedEndWave)
                    {
                        _endVerifyIndex = -1;
                        return;
                    }
                    var shift = origWavelengths.Where(x => x <= iis.InterpolatedStartWave).Count();
                    // When the start wave lies below the first wavelength no value qualifies, and
                    // the window keeps starting at index 0.
                    if (shift > 0)
                        _startVerifyIndex = shift - 1;
                    shift = origWavelengths.Where(x => x >= iis.InterpolatedEndWave).Count();
                    if (shift > 0)
                    {
                        // Index of the first wavelength at or above the interpolated end, so one
                        // sample just outside the range is included on each side.
                        _endVerifyIndex = origWavelengths.Length - shift;
                    }
                }
            }
        }

        #endregion

        #region [ Public Methods ]

        /// <summary>
        /// Kopiert die Rohdaten in den eigenen Puffer
        /// </summary>
        /// <param name="src"></param>
        /// <param name="mode">Wenn Null werden die Berechnungen mit den Behalteneinstellungen durchgerechnet. 
        /// Dies ist beim Kopieren von Referenzszenarios notwendig.</param>
        public void CloneRawData(ModuleCompensationBuffer src, ModuleCompensationFlags? mode = null)
        {
            // Takes over another buffer's raw data, dark and status and recalculates. With a null
            // mode the source's last mode is used, masked by this buffer's supported steps.
            lock (CalculationLockObject)
            {
                // Nothing to do when both already share the same raw buffer object and the darks
                // compare equal.
                if (ReferenceEquals(Raw.Buffer, src.Raw.Buffer) && Dark == src.Dark)
                    return;
                // Results are cleared before the empty check, so an empty source leaves this
                // buffer with its old raw data but no result.
                ResetResults();
                if (src.IsEmpty)
                    return;
                Raw.Buffer = src.Raw.Buffer.Clone();
                StampOfRaw = src.StampOfRaw;
                // Kept so that, when the source has no dark, a change of integration time can
                // still be detected after the new value is copied.
                var oldIntegrationTimeMs = LastIntegrationTimeMs;
                LastIntegrationTimeMs = src.LastIntegrationTimeMs;
                LastAverage = src.LastAverage;
                if (double.IsInfinity(AdcMin))
                    AdcMin = src.AdcMin;
                if (double.IsInfinity(AdcMax))
                    AdcMax = src.AdcMax;
                // Own module info wins; the source's is used only when none was given.
                _info = _info ?? src._info;
                if (src.Dark != null)
                {
                    // Goes through the Dark setter, which compares the dark's integration time
                    // with the one just copied and drops Raw.Buffer if they differ by more than
                    // 0.001 ms. The two lines after it then take the source's tracked dark state
                    // instead of the state the setter read from the dark's extended info.
                    Dark = src.Dark.Clone();
                    _darkIsInvalid = src._darkIsInvalid;
                    _darkIsUnsafe = src._darkIsUnsafe;
                }
                else if (System.Math.Abs(oldIntegrationTimeMs - src.LastIntegrationTimeMs) > 0.001)
                {
                    Dark = null;
                }
                _extendedInfo = src._extendedInfo.Clone();
                IsInvalid = src.IsInvalid;
                IsUnsafe = src.IsUnsafe;
                _minCompensationLevel4Unsafe = src._minCompensationLevel4Unsafe;
                _minCompensationLevel4Invalid = src._minCompensationLevel4Invalid;
                StatusFlags = src.StatusFlags;
                _referenceVerification = src._referenceVerification;
                _extendedInfo?.CheckCorrectness();
                // DoApply starts with ResetResults, which rebuilds IsUnsafe, IsInvalid and
                // StatusFlags from the copied extended info and restores both minimum levels
                // before the steps run.
                DoApply(mode ?? src.LastDestinationMode);
            }
        }

        public void Apply(Spectrum toProcess, ModuleCompensationFlags mode)
        {
            // Sets a new spectrum and calculates at once without running VerifyReference. A
            // missing extended info throws before any state changes.
            lock (CalculationLockObject)
            {
                if (toProcess.ExtendedInfo == null)
                    throw new ProgrammableChannelException(_ssID, $"missing extended info of spectrum", _ssName);
                SetSpectrum(toProcess);
                // Requested steps without calibration data, or NettoSignal without a dark, are
                // dropped here silently instead of raising an error.
                mode &= SupportedCompensationsMask;
                DoApply(mode);
            }
        }

        /// <summary>
        /// Liefert true, wenn es zu einer Berechnung gekommen ist
        /// </summary>
        public bool Apply(ModuleCompensationFlags mode, SpectralOperationBehavior behaviour, DateTime checkTimeAsUtc)
        {
            // Recalculates only when needed and then verifies. It returns true when a calculation
            // ran or the buffer is empty. With an unchanged cached result it returns whether the
            // external-reference age check changed the unsafe state, and false for other
            // behaviours.
            lock (CalculationLockObject)
            {
                var newMode = mode & SupportedCompensationsMask;
                // NettoSignal was requested but is not supported, which for a non-dark channel
                // means no dark is present; the caller gets a localized hint to measure the dark
                // first.
                if ((mode & ModuleCompensationFlags.NettoSignal) == ModuleCompensationFlags.NettoSignal &&
                    (newMode & ModuleCompensationFlags.NettoSignal) != ModuleCompensationFlags.NettoSignal &&
                    !_isDark)
                    throw new ProgrammableChannelException(_ssID,
                        $"{"Please measure dark values before.".Localize()} ({behaviour.ToDescription().Localize()})",
                        _ssName);
                // All three conditions must hold to reuse the result: a result exists, the masked
                // mode equals the last one, and neither raw data nor dark changed since then.
                if (IsResultAvailable && newMode == LastDestinationMode && !_darkChanged)
                {
                    if (behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour ||
                        behaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                        return CheckMaxExternalRefreshTime(checkTimeAsUtc);
                    return false;
                }
                // True here reports that no cached result can exist, although nothing was
                // calculated.
                if (IsEmpty)
                    return true;
                DoApply(newMode);
                // Passed on for VerifyReference's optional extra net-signal calculation, which
                // only runs when forceNettoCheck is true.
                var forceRevisionPixelCompensation = (newMode & ModuleCompensationFlags.RevisionPixelCompensated) != 0;
                VerifyReference(behaviour, false, forceRevisionPixelCompensation, checkTimeAsUtc);
                return true;
            }
        }

        /// <summary>
        /// Legt das Spectrum als Eingangswert fest. Führt aber noch keine Berechnung aus.
        /// </summary>
        public void SetSpectrum(Spectrum toProcess)
        {
            // Sets a new input spectrum without calculating. A null spectrum clears results and
            // raw data, so IsEmpty becomes true. A spectrum without extended info throws.
            lock (CalculationLockObject)
            {
                if (null == toProcess)
                {
                    ResetResults();
                    Raw.Buffer = null;
                    return;
                }
                if (toProcess.ExtendedInfo == null)
                    throw new ProgrammableChannelException(_ssID, $"missing extended info of spectrum", _ssName);
                SetSpectrum(toProcess, toProcess.TimeStamp, toProcess.ExtendedInfo);
            }
        }

        /// <summary>
        /// Legt das Spectrum als Eingangswert fest. Führt aber noch keine Berechnung aus.
        /// </summary>
        public void SetSpectrum(SpectralArgument data, DateTime timeStamp, SpectrumInformation info)
        {
            // Stores the raw data, stamp and a clone of info, and takes integration time, average
            // and check wavelength from the first module meta info. Results of the previous raw
            // data stay in place, but _darkChanged forces the next Apply(mode, behaviour, time) to
            // recalculate.
            lock (CalculationLockObject)
            {
                info?.CheckCorrectness();
                StatusFlags = info.StatusFlags;
                IsInvalid = info.IsInvalid;
                IsUnsafe = info.IsUnsafe;
                Raw.Buffer = data.ToFloatPrecision();
                StampOfRaw = timeStamp;
                // Assigned before the integration-time check, so a ResetResults triggered by
                // dropping the dark rebuilds the flags from this new info.
                _extendedInfo = info.Clone();
                var miInfo = info.ListMetaInfoModule.First();
                // Must compare with the previous integration time before it is overwritten below;
                // a difference above 0.001 ms makes the stored dark unusable.
                if (System.Math.Abs(LastIntegrationTimeMs - miInfo.IntegTimeMs) > 0.001)
                {
                    Dark = null;
                }
                LastIntegrationTimeMs = miInfo.IntegTimeMs;
                LastAverage = miInfo.Average;
                CheckWavelengthCurrent = miInfo.CheckWavelengthCurrent;
                _darkChanged = true;
            }
        }

        #endregion

        #region [ Verification ]

        /// <summary>
        /// Only measuring behaviours are checked; dark and unknown behaviours leave the flag as it
        /// is. A value above CriticalIntegrationTime marks every step unsafe by lowering the unsafe
        /// level to None.
        /// </summary>
        private void CheckIntegrationTime(SpectralOperationBehavior opBeh)
        {
            if (!_referenceVerification.VerifyIntegrationTime)
                return;
            if (opBeh != SpectralOperationBehavior.DarkMeasurementBehaviour && opBeh != SpectralOperationBehavior.UnknownBehaviour)
            {
                if (LastIntegrationTimeMs > _referenceVerification.CriticalIntegrationTime)
                {
                    _minCompensationLevel4Unsafe = ModuleCompensationFlags.None;
                    UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_IntegrationTimeTooHigh, true);
                }
                else
                {
                    UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_IntegrationTimeTooHigh, false);
                }
            }
        }

        /// <summary>
        /// Largest value inside the inclusive verify window, starting from double.MinValue. Returns
        /// false with check left at double.MinValue when the window is empty. The array must be at
        /// least _endVerifyIndex + 1 long.
        /// </summary>
        private bool GetMaxOfVerifyRange(double[] toCheck, out double check)
        {
            check = double.MinValue;
            if (_endVerifyIndex < 0)
                return false;
            for (var x = _startVerifyIndex; x <= _endVerifyIndex; x++)
            {
                if (toCheck[x] > check)
                    check = toCheck[x];
            }
            return true;
        }

        /// <summary>
        /// Largest windowed value over all rows. It returns false as soon as a row reports an empty
        /// window. With zero rows it returns true and check stays double.MinValue.
        /// </summary>
        private bool GetMaxOfVerifyRange(double[][] toCheck, out double check)
        {
            check = double.MinValue;
            for (var d = 0; d < toCheck.GetLength(0); d++)
            {
                if (!GetMaxOfVerifyRange(toCheck[d], out var thisCheck))
                    return false;
                if (thisCheck > check)
                    check = thisCheck;
            }
            return true;
        }

        /// <summary>
        /// Checks the revision-pixel corrected dark: the channel's own raw data on a dark channel,
        /// the stored dark otherwise. The flag is written under this channel's behaviour, not into
        /// the dark spectrum.
        /// </summary>
        private void CheckDarkLevel()
        {
            if (!_referenceVerification.VerifyDarkLevel)
                return;
            var buffer = _isDark ? Raw.Buffer : _dark;
            var checkValues = (double[])RevisionPixelCompensation.Calculate(buffer, _info.OrigWavelengths,
                _info.RevisionPixels, true);
            // A null calculation result leaves the dark-level flag untouched.
            if (checkValues == null)
                return;
            var correct = GetMaxOfVerifyRange(checkValues, out var check);

            // The threshold is an offset above AdcMin. With CriticalDarkLevelPercent 10, AdcMin 0
            // and 655.35 per percent it is 6553.5. A maximum above it makes all steps unsafe.
            var criticalDarkLevel = _referenceVerification.CriticalDarkLevelPercent * _onePercentOfAdcRange + AdcMin;

            if (correct && check > criticalDarkLevel)
            {
                _minCompensationLevel4Unsafe = ModuleCompensationFlags.None;
                UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_DarkTooHigh, true);
            }
            else
                UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_DarkTooHigh, false);
        }

        /// <summary>
        /// Applies to external maximum references and bypass channels. Outside the error band
        /// the result is invalid and the warning band is skipped; bypass channels get no warning
        /// band.
        /// </summary>
        private void CheckSignalLevel(SpectralOperationBehavior opBeh)
        {
            if (_referenceVerification.VerifySignalLevel &&
                (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour || IsBypass))
            {
                // The level is judged on the revision-pixel corrected raw data, not on Processed,
                // so later compensation steps do not shift it.
                var compensatedRaw = Raw;
                var checkValues = (double[])RevisionPixelCompensation.Calculate(compensatedRaw.Buffer,
                    _info.OrigWavelengths, _info.RevisionPixels, true);
                var correct = GetMaxOfVerifyRange(checkValues, out var check);

                // Example with AdcMin 100 and AdcMax 4095, so 39.95 per percent: error bounds of 2
                // and 98 percent give 179.9 and 4015.1. A windowed maximum outside that band makes
                // every step invalid.
                var minInvalidSignalLevel = _referenceVerification.ErrorMinSignalLevelPercent * _onePercentOfAdcRange + AdcMin;
                var maxInvalidSignalLevel = _referenceVerification.ErrorMaxSignalLevelPercent * _onePercentOfAdcRange + AdcMin;
                if (correct && (check > maxInvalidSignalLevel || check < minInvalidSignalLevel))
                {
                    _minCompensationLevel4Invalid = ModuleCompensationFlags.None;
                    UpdateInvalidFlag(SpectralStatusFlags.Invalid_SignalLevel, true);
                    // Invalid_SignalLevel is set for both directions, with the specific
                    // too-much or too-weak flag beside it.
                    UpdateInvalidFlag(check > maxInvalidSignalLevel
                        ? SpectralStatusFlags.EnergyOverflow
                        : SpectralStatusFlags.InsufficientEnergy, true);
                    return;
                }
                else
                {
                    // This branch also clears the EnergyOverflow and InsufficientEnergy flags that
                    // CheckAdcRange may have set during DoApply. It runs when the window is empty,
                    // too.
                    UpdateInvalidFlag(SpectralStatusFlags.Invalid_SignalLevel, false);
                    UpdateInvalidFlag(SpectralStatusFlags.EnergyOverflow, false);
                    UpdateInvalidFlag(SpectralStatusFlags.InsufficientEnergy, false);
                }
                // The warning band marks all steps unsafe and adds ClippingMax or ClippingMin for
                // the side that was exceeded.
                if (!IsBypass)
                {
                    var minSignalLevel = _referenceVerification.WarningMinSignalLevelPercent * _onePercentOfAdcRange +
                                         AdcMin;
                    var maxSignalLevel = _referenceVerification.WarningMaxSignalLevelPercent * _onePercentOfAdcRange +
                                         AdcMin;
                    if (correct && (check > maxSignalLevel || check < minSignalLevel))
                    {
                        _minCompensationLevel4Unsafe = ModuleCompensationFlags.None;
                        UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_SignalLevel, true);
                        UpdateUnsafeFlag(check > maxSignalLevel ? SpectralStatusFlags.ClippingMax : SpectralStatusFlags.ClippingMin, true);
                    }
                    else
                    {
                        UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_SignalLevel, false);
                        UpdateUnsafeFlag(SpectralStatusFlags.ClippingMax, false);
                        UpdateUnsafeFlag(SpectralStatusFlags.ClippingMin, false);
                    }
                }
            }
        }

        public bool CheckTemperature(double? temperatureToCheck, double[] lastTemperatures)
        {
            // Returns true when temperature drift is detected. The check only counts when it is
            // enabled, a temperature is given and at least three earlier values exist. It then
            // passes if any earlier value lies strictly within DeltaTemperatureInGrad. Example:
            // earlier 25.0, 25.4 and 26.1 against 27.0 with a delta of 0.5 give differences 2.0,
            // 1.6 and 0.9, so all steps become unsafe.
            lock (CalculationLockObject)
            {
                // Abweichung der Detektorkavitätstemperatur
                var tempValid = !(_referenceVerification.VerifyDeltaTemperature && temperatureToCheck.HasValue &&
                                  lastTemperatures.Length >= 3) || lastTemperatures.Any(ttt =>
                                      System.Math.Abs(ttt - temperatureToCheck.Value) <
                                      _referenceVerification.DeltaTemperatureInGrad);
                var tempMask = SpectralStatusFlags.Unsafe_TemperatureDrift;
                if (!tempValid)
                {
                    _minCompensationLevel4Unsafe = ModuleCompensationFlags.None;
                    UpdateUnsafeFlag(tempMask, true);
                }
                else
                {
                    UpdateUnsafeFlag(tempMask, false);
                }
                return !tempValid;
            }
        }

        public void UpdateDarkTemperatureFlag(bool isValid)
        {
            // Changes only the tracked dark state, not the dark spectrum's extended info, and does
            // nothing without a dark. A valid temperature removes the drift flag and recomputes
            // _darkIsUnsafe from the remaining unsafe-class bits; an invalid one forces it.
            lock (CalculationLockObject)
            {
                if (_dark == null)
                    return;
                if (isValid)
                {
                    _darkStatusFlags &= ~SpectralStatusFlags.Unsafe_TemperatureDrift;
                    _darkIsUnsafe = (
                        (_darkStatusFlags & ~(FlagsExtension.AllPossibleInvalidFlags |
                                              FlagsExtension.NotUnsafeOrInvalidFlags)) != 0);
                }
                else
                {
                    _darkIsUnsafe = true;
                    _darkStatusFlags |= SpectralStatusFlags.Unsafe_TemperatureDrift;
                }
            }
        }

        private bool CheckMaxRefreshTimeInternal(DateTime timeToCheckAsUtc, DateTime refTimeAsUtc, int maxDiffInSeconds, int karenzTimeInSeconds,
            SpectralStatusFlags flagToSet)
        {
            // Returns true and sets flagToSet with all steps unsafe when the time since
            // refTimeAsUtc exceeds maxDiffInSeconds plus the grace time. Example: limits 3600 and
            // 60 s, so 3650 s passes and 3661 s fails. A limit of zero or less disables the check
            // and clears the flag, and a reference in the future never counts as too old.
            lock (CalculationLockObject)
            {
                var totalSeconds = (timeToCheckAsUtc - refTimeAsUtc).TotalSeconds;
                if (maxDiffInSeconds > 0 && totalSeconds > maxDiffInSeconds + karenzTimeInSeconds)
                {
                    _minCompensationLevel4Unsafe = ModuleCompensationFlags.None;
                    UpdateUnsafeFlag(flagToSet, true);
                    return true;
                }
                UpdateUnsafeFlag(flagToSet, false);
                return false;
            }
        }

        public bool CheckMaxRefreshTime(DateTime currentTimeAsUtc, DateTime refTimeAsUtc, int maxDiffInSeconds,
            int karenzTimeInSeconds, SpectralStatusFlags flagToSet)
        {
            lock (CalculationLockObject)
            {
                var returnValue = CheckMaxRefreshTimeInternal(currentTimeAsUtc, refTimeAsUtc, maxDiffInSeconds, karenzTimeInSeconds, flagToSet);
                // A reference more than 60 s ahead of the current time, for example 90 s, marks
                // all steps invalid. Then the method returns true even if the age check passed.
                var invalid = (refTimeAsUtc - currentTimeAsUtc).TotalSeconds > 60;
                if (invalid)
                {
                    returnValue = true;     // Unabhängig vom gesetzten Flag soll es hier wieder herausreichen
                    _minCompensationLevel4Invalid = ModuleCompensationFlags.None;
                    UpdateInvalidFlag(SpectralStatusFlags.Invalid_SystemTime, true);
                }
                else
                {
                    UpdateInvalidFlag(SpectralStatusFlags.Invalid_SystemTime, false);
                }
                return returnValue;
            }
        }

        private bool CheckMaxExternalRefreshTime(DateTime checkTimeAsUtc)
        {
            // Applies only to non-dark, non-empty, non-bypass channels. ToUniversalTime treats a
            // stamp of unspecified kind as local time.
            if (_isDark || IsEmpty || IsBypass)
                return false;
            // Flag bereits unsicher?
            var wasUnsafe = IsUnsafe;
            var stampOfDataAsUtc = StampOfRaw.ToUniversalTime();
            CheckMaxRefreshTimeInternal(checkTimeAsUtc, stampOfDataAsUtc,
                _referenceVerification.MaxRefreshTimeInSecondsForExternalReference,
                _referenceVerification.DefermentPeriodForExternalReference,
                SpectralStatusFlags.Unsafe_ExternalReferenceTooOld);

            // Reports whether the check switched the unsafe state in either direction, not whether
            // the data is too old.
            return (wasUnsafe != IsUnsafe);
        }

        /// <summary>
        /// A dark channel checks its own age. Other channels check the dark's age relative to the
        /// raw stamp and, for the internal maximum reference, the raw age itself; a too-old value caps the
        /// unsafe level at dark subtraction.
        /// </summary>
        private bool CheckMaxInternalRefreshTime(bool isInternalMaximum, DateTime checkTimeAsUtc)
        {
            if (IsEmpty)
                return false;
            // A dark channel returns whether its own data is too old, not whether the unsafe state
            // changed.
            if (_isDark)
            {
                var stampOfDataAsUtc = StampOfRaw.ToUniversalTime();
                return CheckMaxRefreshTimeInternal(checkTimeAsUtc, stampOfDataAsUtc,
                    _referenceVerification.MaxRefreshTimeInSecondsForInternalReference,
                    _referenceVerification.DefermentPeriodForInternalReference,
                    SpectralStatusFlags.Unsafe_DarkMeasurementTooOld);
            }
            
            // Flag bereits unsicher?
            var wasUnsafe = IsUnsafe;
            var oldMinCompensationLevel4Unsafe = _minCompensationLevel4Unsafe;

            var returnValue = false;
            if (_dark != null)
            {
                var stampOfDataAsUtc = StampOfRaw.ToUniversalTime();
                // The dark's age is measured against the raw stamp, not the check time: a dark
                // taken long before the raw data is flagged even if both are recent.
                returnValue |= CheckMaxRefreshTimeInternal(stampOfDataAsUtc, _timeOfDarkAsUtc,
                    _referenceVerification.MaxRefreshTimeInSecondsForInternalReference,
                    _referenceVerification.DefermentPeriodForInternalReference, SpectralStatusFlags.Unsafe_DarkMeasurementTooOld);
            }
            if (isInternalMaximum)
            {
                var stampOfRefAsUtc = StampOfRaw.ToUniversalTime();
                // Only for the internal maximum reference: the raw data's own age against the
                // check time, reported as Unsafe_BypassTooOld.
                returnValue |= CheckMaxRefreshTimeInternal(checkTimeAsUtc, stampOfRefAsUtc,
                    _referenceVerification.MaxRefreshTimeInSecondsForInternalReference,
                    _referenceVerification.DefermentPeriodForInternalReference, SpectralStatusFlags.Unsafe_BypassTooOld);
            }
            // Either age failure limits the unsafe marking to the steps from NettoSignal upward.
            // Any step whose flags include NettoSignal is numerically at least that value and gets
            // the flag, while earlier steps stay unmarked.
            if (returnValue && oldMinCompensationLevel4Unsafe >= ModuleCompensationFlags.NettoSignal)
            {
                _minCompensationLevel4Unsafe = ModuleCompensationFlags.NettoSignal;
            }

            return (wasUnsafe != IsUnsafe);
        }

        private void CheckNettoSignal(SpectralOperationBehavior opBeh)
        {
            // Requires that the last calculation included the dark subtraction, that the check is
            // enabled, and that the channel is a maximum reference or a bypass.
            if ((Processed.PerformedCompensationSteps & ModuleCompensationFlags.NettoSignal) == 0)
                return;
            if (!_referenceVerification.VerifyNettoSignalLevel)
                return;
            if (opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour)
                return;
            if (opBeh != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && !IsBypass)
                return;

            // No AdcMin offset here because the dark is already subtracted. With 20 percent and
            // 655.35 per percent the minimum is 13107. A lower maximum in the NettoSignal buffer
            // marks the net-signal steps unsafe.
            var criticalNettoSignal = _referenceVerification.CriticalNettoSignalAtMaxLevelPercent * _onePercentOfAdcRange;
            if (GetMaxOfVerifyRange(NettoSignal.Buffer.Data, out var max) && max < criticalNettoSignal)
            {
                if (_minCompensationLevel4Unsafe >= ModuleCompensationFlags.NettoSignal)
                {
                    _minCompensationLevel4Unsafe = ModuleCompensationFlags.NettoSignal;
                }
                UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_NettoTooLowAtMaximum, true);
            }
            else
            {
                UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_NettoTooLowAtMaximum, false);
            }
        }

        /// <summary>
        /// Ermittelt die Abweichungen zum Referenzverhalten für die ausgewählte Operation
        /// Anpassung der Parameter typischerweise über das Firmware-Menu
        /// Bei erfordernis können auch die bereits kompensierten Daten verwendet werden.
        /// </summary>
        public void VerifyReference(SpectralOperationBehavior opBeh, bool forceNettoCheck,
            bool forceRevisionPixelCompensation, DateTime checkTimeAsUtc)
        {
            // Order matters. The behaviour swap comes first, then an optional extra calculation,
            // then the ADC scale, the age checks and finally the level checks that use the scale.
            // Dark measurements skip the signal and net-signal checks.
            lock (CalculationLockObject)
            {
                // When configured for transmission channels, minimum and maximum external
                // references are checked with each other's rules.
                if (_referenceVerification.SwitchExternalMinAndMaxRefForTransmission && SpectralType == SpectralMeasurementChannelType.Transmission)
                {
                    // RO-140 - "MinRefTrans" und "MaxRefTrans" können für Transmission getauscht werden
                    if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                        opBeh = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    else if (opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                        opBeh = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                }
                // Adds a dark subtraction when the caller asks for a net-signal check on a
                // non-dark channel that has a dark but whose last calculation skipped it.
                // CheckNettoSignal then has a NettoSignal buffer to inspect.
                if (_referenceVerification.VerifyNettoSignalLevel &
                    forceNettoCheck
                    && !_isDark && Dark != null &&
                    (Processed.PerformedCompensationSteps & ModuleCompensationFlags.NettoSignal) == 0)
                {
                    var compensation =
                        (LastDestinationMode | ModuleCompensationFlags.NettoSignal);

                    if (forceRevisionPixelCompensation)
                    {
                        compensation |=  ModuleCompensationFlags.RevisionPixelCompensated;
                    }
                    // LastDestinationMode now includes NettoSignal, so a later Apply with the
                    // original mode no longer matches and calculates again. DoApply's reset also
                    // rebuilds flags from the extended info.
                    DoApply(compensation);
                }
                // Every percent-based threshold below depends on this value, so AdcMin and AdcMax
                // must be set before verification.
                _onePercentOfAdcRange = (AdcMax - AdcMin) / 100;
                var refresh = opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                CheckMaxInternalRefreshTime(refresh, checkTimeAsUtc);
                refresh = opBeh == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour ||
                                         opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                if (refresh)
                    CheckMaxExternalRefreshTime(checkTimeAsUtc);
                if (_referenceVerification == null)
                    return;

                CheckIntegrationTime(opBeh);
                CheckDarkLevel();
                if (opBeh != SpectralOperationBehavior.DarkMeasurementBehaviour)
                {
                    CheckSignalLevel(opBeh);
                    CheckNettoSignal(opBeh);
                }
            }
        }
        #endregion

        #region [ Cloning Support ]

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public object Clone()
        {
            lock (CalculationLockObject)
            {
                // MemberwiseClone also copies the reference to CalculationLockObject, so the clone
                // locks on the same monitor as this instance.
                var result = (ModuleCompensationBuffer)MemberwiseClone();
                result.Raw = Raw.Clone() as BufferWithStepInfo;
                result.RevisionPixelCorrected = RevisionPixelCorrected.Clone() as BufferWithStepInfo;
                result.Compensated3S = Compensated3S.Clone() as BufferWithStepInfo;
                result.NonlinearityCorrected = NonlinearityCorrected.Clone() as BufferWithStepInfo;
                result.NettoSignal = NettoSignal.Clone() as BufferWithStepInfo;
                result.StraylightDiffuseCorrected = StraylightDiffuseCorrected.Clone() as BufferWithStepInfo;
                result.MatrixCompensated = MatrixCompensated.Clone() as BufferWithStepInfo;
                result.NettoSignalRate = NettoSignalRate.Clone() as BufferWithStepInfo;
                result.ExternalInfluenceCorrected = ExternalInfluenceCorrected.Clone() as BufferWithStepInfo;
                result.InternalDetectorTemperatureCorrected =
                    InternalDetectorTemperatureCorrected.Clone() as BufferWithStepInfo;
                result.Processed = Processed.Clone() as BufferWithStepInfo;
                // The extended info needs its own clone, because flag updates write into it.
                result._extendedInfo = _extendedInfo?.Clone();
                return result;
            }
        }

        #endregion

        #region [ Private Methods ]

        /// <summary>
        /// Führt die Spektrenberechnung durch, steht noch unter Beobachtung
        /// </summary>
        private void DoApply(ModuleCompensationFlags mode)
        {
            // Reset comes first, so no result or flag from a previous mode survives. The mode is
            // stored masked to the supported steps, and each Apply* helper tests its bit against
            // that stored mode.
            ResetResults();
            LastDestinationMode = mode;
            Processed.PerformedCompensationSteps = ModuleCompensationFlags.None;
            // Processed starts as the raw buffer object itself. With mode None nothing replaces
            // it, yet IsResultAvailable becomes true.
            Processed.Buffer = Raw.Buffer;
            if (Processed.Buffer == null)
            {
                Logger.Warning("Missing raw values in ModuleCompensationBuffer");
                return;
            }
            ApplyRevisionPixel();
            // Runs on the revision-pixel corrected data when that step ran, and before 3S
            // correction. It runs for every mode, dark channels included.
            CheckAdcRange();
            Apply3SCompensation();
            // bei Modus 0 oder bei Verifikation eines Darks, wird die Bearbeitung abgebrochen
            if (mode == ModuleCompensationFlags.None || _isDark)
                return;
            // Fixed order: dark subtraction, nonlinearity, straylight, matrix, external influence,
            // detector temperature, spectral sensitivity, and the rate last, on fully compensated
            // data.
            ApplyNettoSignal();
            ApplyNonlinearity();
            ApplyStraylightDiffuse();
            ApplyMatrixCompensation();
            ApplyExternalInfluence();
            ApplyInternalDetectorTemperature();
            ApplySpectralSensitivityCompensation();
            ApplyNettoSignalRate();
        }

        public void ResetResults()
        {
            // Clears all step results and this buffer's flags. When extended info exists, its
            // neutral status bits are kept and four time and wave-trace flags are stripped. The
            // overall unsafe and invalid state is then rebuilt from whatever remains in its flag
            // lists and mirrored into this instance.
            lock (CalculationLockObject)
            {
                StatusFlags = SpectralStatusFlags.None;
                IsInvalid = false;
                IsUnsafe = false;
                if (_extendedInfo != null)
                {
                    var mask = _extendedInfo.StatusFlags & FlagsExtension.NotUnsafeOrInvalidFlags;
                    var removalMask = (SpectralStatusFlags.Unsafe_DarkMeasurementTooOld |
                                       SpectralStatusFlags.Unsafe_BypassTooOld |
                                       SpectralStatusFlags.Unsafe_WaveTrace |
                                       SpectralStatusFlags.Invalid_WaveTrace
                    );
                    _extendedInfo.UnsafeFlags.Clear(removalMask);
                    _extendedInfo.InvalidFlags.Clear(removalMask);
                    _extendedInfo.StatusFlags = mask | _extendedInfo.GetOverallState(out var isUnsafe,
                                                    out var isInvalid);
                    _extendedInfo.IsUnsafe = isUnsafe;
                    _extendedInfo.IsInvalid = isInvalid;
                    IsUnsafe = isUnsafe;
                    IsInvalid = isInvalid;
                    StatusFlags = _extendedInfo.StatusFlags;
                    CheckWavelengthCurrent = _extendedInfo.ListMetaInfoModule.FirstOrDefault()?.CheckWavelengthCurrent;
                    _extendedInfo?.CheckCorrectness();
                }
                // Until a check lowers them, only steps whose ExecutionStep reaches
                // mFB0_UnsafeMask numerically receive this buffer's unsafe and invalid state.
                _minCompensationLevel4Unsafe = ModuleCompensationFlags.mFB0_UnsafeMask;
                _minCompensationLevel4Invalid = ModuleCompensationFlags.mFB0_UnsafeMask;
                Processed.PerformedCompensationSteps = ModuleCompensationFlags.None;
                // Raw keeps its data; only its step flags are reset.
                Raw.PerformedCompensationSteps = ModuleCompensationFlags.None;
                RevisionPixelCorrected.Buffer = null;
                Compensated3S.Buffer = null;
                NettoSignal.Buffer = null;
                NonlinearityCorrected.Buffer = null;
                StraylightDiffuseCorrected.Buffer = null;
                MatrixCompensated.Buffer = null;
                ExternalInfluenceCorrected.Buffer = null;
                InternalDetectorTemperatureCorrected.Buffer = null;
                SpectralSensitivity.Buffer = null;
                NettoSignalRate.Buffer = null;
                Processed.Buffer = null;
                _lastDestinationMode = ModuleCompensationFlags.None;
                // Cleared here, so the Dark setter stores its own change flag only after calling
                // this method.
                _darkChanged = false;
            }
        }

        private void ApplyRevisionPixel()
        {
            // Each step follows one pattern: skip unless the mode asks for it and the calibration
            // data exists. It then writes its own buffer, points Processed at it, adds its flag
            // and stamps its buffer with the cumulative flags.
            if ((LastDestinationMode & ModuleCompensationFlags.RevisionPixelCompensated) == 0)
                return;
            if (!_info.HasRevisionPixelInfo)
                return;
            RevisionPixelCorrected.Buffer = RevisionPixelCompensation.Calculate(Processed.Buffer,
                _info.OrigWavelengths, _info.RevisionPixels, true);
            Processed.Buffer = RevisionPixelCorrected.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.RevisionPixelCompensated;
            RevisionPixelCorrected.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void CheckAdcRange()
        {
            // Scans the verify window of every row. A value at or above AdcMax flags
            // EnergyOverflow, and a value at or below AdcMin + 0.00001 flags InsufficientEnergy;
            // with AdcMin 0, a value of 0.00001 already counts. An empty window clears both flags.
            var data = Processed.Buffer.Data;
            var lowerLimit = AdcMin + 0.00001;
            var isMax = false;
            var isMin = false;
            for (var n = 0; n < data.GetLength(0); n++)
                for (var x = _startVerifyIndex; x <= _endVerifyIndex; x++)
                    if (data[n][x] >= AdcMax)
                        isMax = true;
                    else if (data[n][x] <= lowerLimit)
                        isMin = true;
            UpdateInvalidFlag(SpectralStatusFlags.InsufficientEnergy, isMin);
            UpdateInvalidFlag(SpectralStatusFlags.EnergyOverflow, isMax);
        }

        private void Apply3SCompensation()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.Correction3S) == 0)
                return;
            if (!_info.Has3SCompensationInfo)
                return;
            // Uses the module's adapted compensation fields as rows together with Grad3S.
            Compensated3S.Buffer = Nonlinear3SCompensation.Calculate(Processed.Buffer,
                (double[][])_info.InfoNonlinearity.AdaptedCompensationFields, _info.InfoNonlinearity.Grad3S, true);

            Processed.Buffer = Compensated3S.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.Correction3S;
            Compensated3S.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void ApplyNettoSignal()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.NettoSignal) == 0)
                return;
            // NettoSignal survives the mode mask only when a dark is present, so this error is
            // reached when the dark disappears between masking and this step.
            if (Dark == null)
                throw new ProgrammableChannelException(_ssID, "Please measure dark values before.".Localize(), _ssName);
            // Dunkelergebnis ggf. erneut kompensieren
            var oldDark = LastDarkDestinationMode;
            LastDarkDestinationMode = LastDestinationMode;
            // The cached dark is rebuilt only when the revision-pixel or 3S choice changed or no
            // cache exists. This keeps the corrections of dark and raw data identical before
            // subtraction.
            if (oldDark != LastDarkDestinationMode || _processedDark == null)
            {
                _processedDark = Dark;
                if ((LastDestinationMode & ModuleCompensationFlags.RevisionPixelCompensated) != 0 &&
                    _info.HasRevisionPixelInfo)
                {
                    _processedDark = RevisionPixelCompensation.Calculate(_processedDark,
                        _info.OrigWavelengths, _info.RevisionPixels, true);
                }
                // No Has3SCompensationInfo test is needed: the stored mode carries the 3S bit only
                // when SupportedCompensationsMask offered it.
                if ((LastDestinationMode & ModuleCompensationFlags.Correction3S) != 0)
                {
                    _processedDark = Nonlinear3SCompensation.Calculate(_processedDark,
                        (double[][])_info.InfoNonlinearity.AdaptedCompensationFields,
                        _info.InfoNonlinearity.Grad3S, true);
                }
            }
            // ggf. jetziges Dunkelergebnis kompensieren
            NettoSignal.Buffer = DarkSignalCompensation.Calculate(Processed.Buffer, _processedDark, true);
            Processed.Buffer = NettoSignal.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.NettoSignal;
            NettoSignal.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void ApplyNonlinearity()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.Nonlinearity) == 0)
                return;
            if (!_info.HasNonLinearityInfo)
                return;
            // Four consecutive rows of the adapted fields hold the coefficients; with
            // NonLinCycleOffset 8 they are rows 8, 9, 10 and 11, used together with A0.
            var nonLinCycleOffset = _info.InfoNonlinearity.NonLinCycleOffset;
            var a0V = _info.InfoNonlinearity.AdaptedCompensationFields.Data[nonLinCycleOffset];
            var a1V = _info.InfoNonlinearity.AdaptedCompensationFields.Data[nonLinCycleOffset + 1];
            var a2V = _info.InfoNonlinearity.AdaptedCompensationFields.Data[nonLinCycleOffset + 2];
            var a3V = _info.InfoNonlinearity.AdaptedCompensationFields.Data[nonLinCycleOffset + 3];
            NonlinearityCorrected.Buffer = NonlinearDetectorCompensation.Calculate(Processed.Buffer,
                a0V, a1V, a2V, a3V,
                _info.InfoNonlinearity.A0, true);
            Processed.Buffer = NonlinearityCorrected.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.Nonlinearity;
            NonlinearityCorrected.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void ApplyStraylightDiffuse()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.StraylightDiffuse) == 0)
                return;
            if (!_info.HasStraylightDiffuseInfo)
                return;
            StraylightDiffuseCorrected.Buffer = _info.InfoStraylightDiffuse.Info.Calculate(Processed.Buffer, true);
            Processed.Buffer = StraylightDiffuseCorrected.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.StraylightDiffuse;
            StraylightDiffuseCorrected.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void ApplyMatrixCompensation()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.Matrix) == 0)
                return;
            if (!_info.HasMatrixCompensationInfo)
                return;
            MatrixCompensated.Buffer = MatrixCompensation.Calculate(Processed.Buffer, _info.Matrix);
            Processed.Buffer = MatrixCompensated.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.Matrix;
            MatrixCompensated.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void ApplySpectralSensitivityCompensation()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.SpectralSensitivity) == 0)
                return;
            // Missing sensitivity data is tolerated only when the mode's numeric value reaches
            // Normalized; otherwise the channel raises an error naming the step.
            if (!_info.HasSpectralSensitivityInfo)
            {
                if(LastDestinationMode >= ModuleCompensationFlags.Normalized)
                    return;
                throw new ProgrammableChannelException(_ssID, $"Missing {ModuleCompensationFlags.SpectralSensitivity.ToDescription()}",
                    _ssName);
            }
            SpectralSensitivity.Buffer = SpectralSensitivityCompensation.Calculate(Processed.Buffer, _info.InfoSpectralSensitivity.Weight);
            Processed.Buffer = SpectralSensitivity.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.SpectralSensitivity;
            SpectralSensitivity.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }
        private void ApplyNettoSignalRate()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.NettoSignalRate) == 0)
                return;
            // Zero or negative integration time cannot give a rate and throws;
            // SupportedCompensationsMask offers this step to every non-dark channel.
            if (LastIntegrationTimeMs <= 0)
                throw new ProgrammableChannelException(_ssID, $"Invalid integration time for compensation", _ssName);
            NettoSignalRate.Buffer = NettoSignalRates.Calculate(Processed.Buffer, null, LastIntegrationTimeMs, true);
            Processed.Buffer = NettoSignalRate.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.NettoSignalRate;
            NettoSignalRate.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        private void ApplyExternalInfluence()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.ExternalInfluence) == 0)
                return;
        }

        private void ApplyInternalDetectorTemperature()
        {
            if ((LastDestinationMode & ModuleCompensationFlags.InternalDetectorTemperature) == 0)
                return;
            if (!_info.HasTemperatureCompensationInfo)
                return;
            // A missing reading counts as 0. Values near 0, below -20 or above 100 are treated as
            // unusable, and a valid reading is remembered with the raw stamp.
            var tempValue = _extendedInfo.DeviceTemperature ?? 0;
            if (System.Math.Abs(tempValue) < 0.00001 || tempValue < -20 || tempValue > 100)
            {
                // letzte gültige Temperatur verwenden
                if (!_lastTemperature.HasValue)
                    return;
                // The last valid temperature is reused only within 60 minutes of the current raw
                // stamp; at 45 minutes it is used, at 75 minutes the step is skipped. The reused
                // value is written back into the extended info.
                var diffTime = StampOfRaw - _temperatureTimeOfLast;
                if (diffTime.TotalMinutes > 60)
                    return;
                _extendedInfo.DeviceTemperature = (float)_lastTemperature.Value;
            }
            else
            {
                _lastTemperature = tempValue;
                _temperatureTimeOfLast = StampOfRaw;
            }
            InternalDetectorTemperatureCorrected.Buffer = TemperatureCompensation.Calculate(Processed.Buffer,
                _info.OrigWavelengths, _info.InfoTemperatureCompensation.Eps0,
                _info.InfoTemperatureCompensation.LambdaMax, _info.InfoTemperatureCompensation.LambdaLim,
                _info.InfoTemperatureCompensation.A2Eg, _extendedInfo.DeviceTemperature.Value, true);
            Processed.Buffer = InternalDetectorTemperatureCorrected.Buffer;
            Processed.PerformedCompensationSteps |= ModuleCompensationFlags.InternalDetectorTemperature;
            InternalDetectorTemperatureCorrected.PerformedCompensationSteps = Processed.PerformedCompensationSteps;
        }

        #endregion

        #region [ Public Properties ]

        public SpectralMeasurementChannelType SpectralType { get; }

        public bool IsBypass { get; }

        /// <summary>
        /// Reference check wavelength from the module info; null when no info is present.
        /// </summary>
        public double? CheckWavelengthOrig => _info?.CheckWavelengthOrig;

        /// <summary>
        /// Measured check wavelength. It is taken from the first module meta info by SetSpectrum
        /// and ResetResults, or set through SetCheckWavelengthCurrent.
        /// </summary>
        public double? CheckWavelengthCurrent { get; private set; }

        public void SetWaveTraceFlag(SpectralStatusFlags? flag)
        {
            // A null flag clears both wave-trace flags. Each flag is updated on this buffer and,
            // through includeDark, on the dark. ResetResults strips these flags again, so they
            // must be reapplied after every calculation.
            var unsafeFlag = (flag ?? SpectralStatusFlags.None) & SpectralStatusFlags.Unsafe_WaveTrace;
            var invalidFlag = (flag ?? SpectralStatusFlags.None) & SpectralStatusFlags.Invalid_WaveTrace;

            var unsafeSet = unsafeFlag != 0;
            var invalidSet = invalidFlag != 0;

            UpdateUnsafeFlag(SpectralStatusFlags.Unsafe_WaveTrace, unsafeSet, true);
            UpdateInvalidFlag(SpectralStatusFlags.Invalid_WaveTrace, invalidSet, true);
        }

        public void SetCheckWavelengthCurrent(double? value, SpectralStatusFlags? flag)
        {
            // The value goes to this buffer, to the first module meta info of its extended info
            // and to that of the dark, so every spectrum returned later reports the same value.
            CheckWavelengthCurrent = value;
            var moduleInfo = _extendedInfo?.ListMetaInfoModule.FirstOrDefault();
            if (moduleInfo != null)
                moduleInfo.CheckWavelengthCurrent = value;
            var darkModuleInfo = Dark?.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault();
            if (darkModuleInfo != null)
                darkModuleInfo.CheckWavelengthCurrent = value;
            SetWaveTraceFlag(flag);
        }

        public ModuleCompensationFlags LastDestinationMode
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _lastDestinationMode;
                }
            }
            private set
            {
                // Masking here keeps unsupported steps out of every stored mode, whichever caller
                // sets it.
                _lastDestinationMode = value & SupportedCompensationsMask;
            }
        }

        private ModuleCompensationFlags LastDarkDestinationMode
        {
            get
            {
                return _lastDarkDestinationMode;
            }
            set
            {
                // Only the two corrections that are also applied to the dark are kept, so changes
                // in later steps do not force a rebuild of the cached dark.
                _lastDarkDestinationMode = value & SupportedCompensationsMask &
                                           (ModuleCompensationFlags.RevisionPixelCompensated | ModuleCompensationFlags.Correction3S);
            }
        }

        protected SpectrumType GetSpectrumType(ModuleCompensationFlags processedSteps)
        {
            lock (CalculationLockObject)
            {
                // Energy unless spectral sensitivity ran; then the sensitivity label decides the
                // type. When the rate also ran, L, Y, B and R become their Rate variants; for
                // example, a Y label with both steps gives YRate, and other label types stay
                // unchanged.
                var result = SpectrumType.Energy;
                if((processedSteps & ModuleCompensationFlags.SpectralSensitivity) == ModuleCompensationFlags.SpectralSensitivity)
                {
                    result = _info.InfoSpectralSensitivity.Label.GetLabelType();
                    if ((processedSteps & ModuleCompensationFlags.NettoSignalRate) == ModuleCompensationFlags.NettoSignalRate)
                    {
                        switch (result)
                        {
                            case SpectrumType.L:
                                result = SpectrumType.LRate;
                                break;
                            case SpectrumType.Y:
                                result = SpectrumType.YRate;
                                break;
                            case SpectrumType.B:
                                result = SpectrumType.BRate;
                                break;
                            case SpectrumType.R:
                                result = SpectrumType.RRate;
                                break;
                        }
                    }
                }
                return result;
            }
        }

        public double LastIntegrationTimeMs
        {
            // Reads are locked; the private setter takes no lock and is only called from methods
            // that already hold it.
            get
            {
                lock (CalculationLockObject)
                {
                    return _lastIntegrationTimeMs;
                }
            }
            private set
            {
                _lastIntegrationTimeMs = value;
            }
        }

        /// <summary>
        /// Alle Messungen enthalten einen Mittelwert, sodass auch dunkle Daten letztendlich gemittelt wurden
        /// </summary>
        public uint LastAverage
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _lastAverage;
                }
            }
            private set
            {
                _lastAverage = value;
            }
        }

        public DateTime StampOfRaw
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _stampOfRaw;
                }
            }
            private set
            {
                _stampOfRaw = value;
            }
        }

        public SpectralStatusFlags StatusFlags
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _statusFlags;
                }
            }
            private set
            {
                _statusFlags = value;
            }
        }

        private bool IsUnsafe
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _isUnsafe;
                }
            }
            set
            {
                _isUnsafe = value;
            }
        }

        private bool IsInvalid
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _isInvalid;
                }

            }
            set
            {
                _isInvalid = value;
            }
        }

        /// <summary>
        /// Offset for every level threshold and floor of the ADC check. It starts at positive
        /// infinity until a caller or CloneRawData supplies a value.
        /// </summary>
        public double AdcMin
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _adcMin;
                }
            }
            set
            {
                lock (CalculationLockObject)
                {
                    _adcMin = value;
                }
            }
        }

        /// <summary>
        /// Upper ADC limit. A sample at or above it counts as overflow in CheckAdcRange, and it
        /// sets the span for the percent thresholds.
        /// </summary>
        public double AdcMax
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _adcMax;
                }
            }
            set
            {
                lock (CalculationLockObject)
                {
                    _adcMax = value;
                }
            }
        }

        public Spectrum Dark
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _dark;
                }
            }
            set
            {
                // Setting a new dark resets all results and the cached dark, and keeps
                // _darkChanged true so the next Apply recalculates. Setting the same dark again
                // does this only while a change is still pending.
                lock (CalculationLockObject)
                {
                    // A dark whose maximum and minimum are both zero is treated as no dark.
                    if (value != null && value.Max == 0 && value.Min == 0)
                        value = null;
                    var darkChanged = _darkChanged || (_dark != value);
                    _darkIsInvalid = false;
                    _darkIsUnsafe = false;
                    _darkStatusFlags = SpectralStatusFlags.None;
                    if (null != value)
                    {
                        _timeOfDarkAsUtc = value.TimeStamp.ToUniversalTime();
                        if (value.ExtendedInfo != null)
                        {
                            value.ExtendedInfo.CheckCorrectness();
                            var miInfo = value.ExtendedInfo.ListMetaInfoModule.FirstOrDefault();
                            // A dark with a different integration time makes the raw data
                            // unusable. Raw data and results are dropped, and integration time and
                            // average are taken from the dark, so raw data must be set again
                            // afterwards.
                            if (System.Math.Abs(LastIntegrationTimeMs - miInfo.IntegTimeMs) > 0.001)
                            {
                                Raw.Buffer = null;
                                ResetResults();
                                LastIntegrationTimeMs = miInfo.IntegTimeMs;
                                LastAverage = miInfo.Average;
                            }
                            _darkIsInvalid = value.ExtendedInfo.IsInvalid;
                            _darkIsUnsafe = value.ExtendedInfo.IsUnsafe;
                            _darkStatusFlags = value.ExtendedInfo.StatusFlags;
                        }
                    }
                    if (value != null)
                    {
                        // Data and wavelengths are converted to float precision and assigned back
                        // into the passed spectrum object, so the caller's instance is changed
                        // too.
                        value.Data = (double[][]) value.ToFloatPrecision();
                        value.WavelengthArray = value.WavelengthArray.ToFloatPrecision();
                    }
                    _dark = value;
                    if (darkChanged)
                    {
                        ResetResults();
                        LastDarkDestinationMode = ModuleCompensationFlags.None;
                        _processedDark = null;
                    }
                    _darkChanged = darkChanged;
                }
            }
        }

        public BufferWithStepInfo Raw
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _raw;
                }
            }
            private set
            {
                _raw = value;
            }
        }

        internal BufferWithStepInfo RevisionPixelCorrected
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _revisionPixelCorrected;
                }
            }
            private set
            {
                _revisionPixelCorrected = value;
            }
        }

        internal BufferWithStepInfo Compensated3S
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _compensated3S;
                }
            }

            private set
            {
                _compensated3S = value;
            }
        }

        internal BufferWithStepInfo NonlinearityCorrected
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _nonlinearityCorrected;
                }
            }
            private set
            {
                _nonlinearityCorrected = value;
            }
        }

        internal BufferWithStepInfo NettoSignal
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _nettoSignal;
                }
            }
            private set
            {
                _nettoSignal = value;
            }
        }

        internal BufferWithStepInfo StraylightDiffuseCorrected
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _straylightDiffuseCorrected;
                }
            }
            private set
            {
                _straylightDiffuseCorrected = value;
            }
        }

        internal BufferWithStepInfo MatrixCompensated
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _matrixCompensated;
                }
            }
            private set
            {
                _matrixCompensated = value;
            }
        }

        internal BufferWithStepInfo NettoSignalRate
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _nettoSignalRate;
                }
            }
            private set
            {
                _nettoSignalRate = value;
            }
        }

        internal BufferWithStepInfo ExternalInfluenceCorrected
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _externalInfluenceCorrected;
                }
            }
            private set
            {
                _externalInfluenceCorrected = value;
            }
        }

        internal BufferWithStepInfo InternalDetectorTemperatureCorrected
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _internalDetectorTemperatureCorrected;
                }
            }
            private set
            {
                _internalDetectorTemperatureCorrected = value;
            }
        }

        internal BufferWithStepInfo SpectralSensitivity
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _spectralSensitivity;
                }
            }
            private set
            {
                _spectralSensitivity = value;
            }
        }

        /// <summary>
        /// Resultbuffer ist nur beschrieben, wenn auch Kompensation angewählt wurde.
        /// Result wird erst gesetzt, wenn der ScriptSensor fertiggestellt wurde.
        /// </summary>
        internal BufferWithStepInfo Processed
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return _processed;
                }
            }
            private set
            {
                _processed = value;
            }
        }

        public bool IsResultAvailable
        {
            get
            {
                lock (CalculationLockObject)
                {
                    // True after any DoApply that found raw data, even one with mode None.
                    return Processed.Buffer != null;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (CalculationLockObject)
                {
                    return Raw?.Buffer == null;
                }
            }
        }

        public Spectrum ProcessedSpectrum
        {
            get
            {
                lock (CalculationLockObject)
                {
                    if (!IsResultAvailable)
                        return null;
                    // mFB0_UnsafeMask serves as the key for the Processed buffer.
                    return CompensationStepSpectrum(ModuleCompensationFlags.mFB0_UnsafeMask);
                }
            }
        }

        public Spectrum RawSpectrum => CompensationStepSpectrum(ModuleCompensationFlags.None);

        public Spectrum CompensationStepSpectrum(ModuleCompensationFlags step)
        {
            lock (CalculationLockObject)
            {
                // The step must be exactly one flag, None or mFB0_UnsafeMask; combinations match
                // no case and give null. A step that did not run in the last calculation has a
                // null buffer and also gives null.
                BufferWithStepInfo stepSpectrum = null;
                switch (step)
                {
                    case ModuleCompensationFlags.None:
                        stepSpectrum = Raw;
                        break;
                    case ModuleCompensationFlags.RevisionPixelCompensated:
                        stepSpectrum = RevisionPixelCorrected;
                        break;
                    case ModuleCompensationFlags.Correction3S:
                        stepSpectrum = Compensated3S;
                        break;
                    case ModuleCompensationFlags.NettoSignal:
                        stepSpectrum = NettoSignal;
                        break;
                    case ModuleCompensationFlags.Nonlinearity:
                        stepSpectrum = NonlinearityCorrected;
                        break;
                    case ModuleCompensationFlags.StraylightDiffuse:
                        stepSpectrum = StraylightDiffuseCorrected;
                        break;
                    case ModuleCompensationFlags.Matrix:
                        stepSpectrum = MatrixCompensated;
                        break;
                    case ModuleCompensationFlags.SpectralSensitivity:
                        stepSpectrum = SpectralSensitivity;
                        break;
                    case ModuleCompensationFlags.NettoSignalRate:
                        stepSpectrum = NettoSignalRate;
                        break;
                    case ModuleCompensationFlags.ExternalInfluence:
                        stepSpectrum = ExternalInfluenceCorrected;
                        break;
                    case ModuleCompensationFlags.InternalDetectorTemperature:
                        stepSpectrum = InternalDetectorTemperatureCorrected;
                        break;
                    case ModuleCompensationFlags.mFB0_UnsafeMask:
                        stepSpectrum = Processed;
                        break;
                }
                if (stepSpectrum?.Buffer == null)
                    return null;
                var extendedInfoCloned = CompensationStepExtendedInfo(stepSpectrum);
                var spectrumType = GetSpectrumType(stepSpectrum.PerformedCompensationSteps);
                // The spectrum uses the original module wavelengths and the raw stamp, whatever
                // step is requested.
                return new Spectrum(stepSpectrum.Buffer.Data, _info.OrigWavelengths, StampOfRaw)
                {
                    ExtendedInfo = extendedInfoCloned,
                    Type = spectrumType,
                    SpectralRange = _range,
                };
            }
        }

        public SpectrumInformation CompensationStepExtendedInfo(ModuleCompensationFlags step)
        {
            lock (CalculationLockObject)
            {
                BufferWithStepInfo stepSpectrum = null;
                switch (step)
                {
                    case ModuleCompensationFlags.None:
                        stepSpectrum = Raw;
                        break;
                    case ModuleCompensationFlags.RevisionPixelCompensated:
                        stepSpectrum = RevisionPixelCorrected;
                        break;
                    case ModuleCompensationFlags.Correction3S:
                        stepSpectrum = Compensated3S;
                        break;
                    case ModuleCompensationFlags.NettoSignal:
                        stepSpectrum = NettoSignal;
                        break;
                    case ModuleCompensationFlags.Nonlinearity:
                        stepSpectrum = NonlinearityCorrected;
                        break;
                    case ModuleCompensationFlags.StraylightDiffuse:
                        stepSpectrum = StraylightDiffuseCorrected;
                        break;
                    case ModuleCompensationFlags.Matrix:
                        stepSpectrum = MatrixCompensated;
                        break;
                    case ModuleCompensationFlags.SpectralSensitivity:
                        stepSpectrum = SpectralSensitivity;
                        break;
                    case ModuleCompensationFlags.NettoSignalRate:
                        stepSpectrum = NettoSignalRate;
                        break;
                    case ModuleCompensationFlags.ExternalInfluence:
                        stepSpectrum = ExternalInfluenceCorrected;
                        break;
                    case ModuleCompensationFlags.InternalDetectorTemperature:
                        stepSpectrum = InternalDetectorTemperatureCorrected;
                        break;
                    case ModuleCompensationFlags.mFB0_UnsafeMask:
                        stepSpectrum = Processed;
                        break;
                }
                // Returns null for an unknown step, for a step without a result, or when there is
                // no extended info.
                return CompensationStepExtendedInfo(stepSpectrum);
            }
        }

        private SpectrumInformation CompensationStepExtendedInfo(BufferWithStepInfo stepSpectrum)
        {
            if (stepSpectrum?.Buffer == null || _extendedInfo == null)
                return null;
            // Each returned step gets its own clone, stamped with the steps performed up to it and
            // the check wavelengths, so callers never modify _extendedInfo.
            var extendedInfoCloned = _extendedInfo.Clone();
            extendedInfoCloned?.CheckCorrectness();
            var sspMetaInfo = extendedInfoCloned.ListMetaInfoModule.First();
            sspMetaInfo.ExecutionStep = stepSpectrum.PerformedCompensationSteps;
            sspMetaInfo.CheckWavelengthCurrent = CheckWavelengthCurrent;
            sspMetaInfo.CheckWavelengthOrig = CheckWavelengthOrig;
            extendedInfoCloned.ExecutionStep = stepSpectrum.PerformedCompensationSteps;
            // The buffer's invalid and unsafe state is applied only to steps at or above the
            // minimum levels; after an age failure the raw step stays unmarked while net-signal
            // steps carry the flag.
            if (extendedInfoCloned.ExecutionStep >= _minCompensationLevel4Invalid)
            {
                sspMetaInfo.IsInvalid = IsInvalid;
                if (IsInvalid)
                {
                    extendedInfoCloned.SetInvalidFlag(_opBeh, StatusFlags);
                }
            }
            if (extendedInfoCloned.ExecutionStep >= _minCompensationLevel4Unsafe)
            {
                sspMetaInfo.IsUnsafe = IsUnsafe;
                if (IsUnsafe)
                {
                    extendedInfoCloned.SetUnsafeFlag(_opBeh, StatusFlags);
                }
            }
            // Dark-Flags nur überschreiben, wenn die Dunkelkompensation gesetzt wurde
            if (!_isDark)
            {
                // On a non-dark channel, the dark's flags are shown only on steps that really
                // subtracted the dark. They are rebuilt from _darkStatusFlags instead of whatever
                // the input spectrum carried.
                if ((extendedInfoCloned.ExecutionStep & ModuleCompensationFlags.NettoSignal) != 0)
                {
                    extendedInfoCloned.ClearInvalidFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, FlagsExtension.AllPossibleInvalidFlags);
                    if (_darkIsInvalid)
                    {
                        extendedInfoCloned.SetInvalidFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, _darkStatusFlags);
                    }
                    extendedInfoCloned.ClearUnsafeFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, ~FlagsExtension.NotUnsafeOrInvalidFlags);
                    if (_darkIsUnsafe)
                    {
                        extendedInfoCloned.SetUnsafeFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, _darkStatusFlags);
                        var isRefreshTimeUnsafe = (_darkStatusFlags &
                                                   SpectralStatusFlags.Unsafe_DarkMeasurementTooOld) != 0;
                        var isDarkLevelUnsafe = (_darkStatusFlags &
                                                 SpectralStatusFlags.Unsafe_DarkTooHigh) != 0;
                        // The dark's age and level flags are also mirrored under this channel's
                        // own behaviour and replace what this buffer's own checks wrote there.
                        if (isRefreshTimeUnsafe)
                            extendedInfoCloned.SetUnsafeFlag(_opBeh,
                                SpectralStatusFlags.Unsafe_DarkMeasurementTooOld);
                        else
                            extendedInfoCloned.ClearUnsafeFlag(_opBeh,
                                SpectralStatusFlags.Unsafe_DarkMeasurementTooOld);

                        if (isDarkLevelUnsafe)
                            extendedInfoCloned.SetUnsafeFlag(_opBeh,
                                SpectralStatusFlags.Unsafe_DarkTooHigh);
                        else
                            extendedInfoCloned.ClearUnsafeFlag(_opBeh,
                                SpectralStatusFlags.Unsafe_DarkTooHigh);

                        extendedInfoCloned.SetUnsafeFlag(SpectralOperationBehavior.DarkMeasurementBehaviour,
                            _darkStatusFlags & ~SpectralStatusFlags.Unsafe_DarkMeasurementTooOld &
                            ~SpectralStatusFlags.Unsafe_DarkTooHigh);
                    }
                }
                else
                {
                    // The dark was not used for this step, so all dark-behaviour flags and the two
                    // mirrored dark flags are removed.
                    extendedInfoCloned.ClearUnsafeFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, unchecked((SpectralStatusFlags)~0));
                    extendedInfoCloned.ClearInvalidFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, unchecked((SpectralStatusFlags)~0));
                    extendedInfoCloned.ClearUnsafeFlag(_opBeh, SpectralStatusFlags.Unsafe_DarkMeasurementTooOld | SpectralStatusFlags.Unsafe_DarkTooHigh);
                }
            }
            extendedInfoCloned?.CheckCorrectness();
            return extendedInfoCloned;
        }

        public ModuleCompensationFlags SupportedCompensationsMask
        {
            get
            {
                lock (CalculationLockObject)
                {
                    // Revision-pixel and 3S corrections are offered to every channel that has the
                    // data. Other steps are offered only to non-dark channels: NettoSignal needs a
                    // dark, and NettoSignalRate is always offered. ExternalInfluence is never
                    // included, so it is stripped from every mode.
                    var result = ModuleCompensationFlags.None;
                    if (_info.HasRevisionPixelInfo)
                        result |= ModuleCompensationFlags.RevisionPixelCompensated;
                    if (_info.Has3SCompensationInfo)
                        result |= ModuleCompensationFlags.Correction3S;
                    if (!_isDark)
                    {
                        if (Dark != null)
                            result |= ModuleCompensationFlags.NettoSignal;
                        if (_info.HasNonLinearityInfo)
                            result |= ModuleCompensationFlags.Nonlinearity;
                        if (_info.HasStraylightDiffuseInfo)
                            result |= ModuleCompensationFlags.StraylightDiffuse;
                        if (_info.HasMatrixCompensationInfo)
                            result |= ModuleCompensationFlags.Matrix;
                        if (_info.HasSpectralSensitivityInfo)
                            result |= ModuleCompensationFlags.SpectralSensitivity;
                        if (_info.HasTemperatureCompensationInfo)
                            result |= ModuleCompensationFlags.InternalDetectorTemperature;
                        result |= ModuleCompensationFlags.NettoSignalRate;
                    }
                    return result;
                }
            }
        }
        #endregion

        #region [ Status-Flag-Methoden ]

        private void UpdateUnsafeDarkFlag(SpectralStatusFlags flag, bool set)
        {
            if (_dark == null)
                return;
            // Only unsafe-class bits pass; invalid and neutral bits are removed, and nothing
            // happens when none remain or there is no dark.
            flag &= ~(FlagsExtension.AllPossibleInvalidFlags | FlagsExtension.NotUnsafeOrInvalidFlags);
            if (flag == SpectralStatusFlags.None)
                return;
            var behaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
            if (set)
            {
                _darkStatusFlags |= flag;
                _dark?.ExtendedInfo?.SetUnsafeFlag(behaviour, flag);
            }
            else
            {
                _darkStatusFlags &= ~flag;
                _dark?.ExtendedInfo?.ClearUnsafeFlag(behaviour, flag);
            }
            // Recomputed from all remaining bits, so clearing one flag keeps the dark unsafe while
            // another unsafe flag is still set.
            _darkIsUnsafe = ((_darkStatusFlags & ~(FlagsExtension.AllPossibleInvalidFlags | FlagsExtension.NotUnsafeOrInvalidFlags)) != SpectralStatusFlags.None);
        }

        private void UpdateInvalidDarkFlag(SpectralStatusFlags flag, bool set)
        {
            if (_dark == null)
                return;
            // Only invalid-class bits pass, and _darkIsInvalid is recomputed from all remaining
            // invalid bits.
            flag &= FlagsExtension.AllPossibleInvalidFlags;
            if (flag == SpectralStatusFlags.None)
                return;
            var behaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
            if (set)
            {
                _darkStatusFlags |= flag;
                _dark?.ExtendedInfo?.SetInvalidFlag(behaviour, flag);
            }
            else
            {
                _darkStatusFlags &= ~flag;
                _dark?.ExtendedInfo?.ClearInvalidFlag(behaviour, flag);
            }
            _darkIsInvalid = ((_darkStatusFlags & FlagsExtension.AllPossibleInvalidFlags) != SpectralStatusFlags.None);
        }

        private void ClearSequentialBypassFlag(SpectralStatusFlags flag)
        {
            // On bypass channels a cleared flag is also removed under MinMaxSequential, in both
            // the unsafe and the invalid list.
            if (!IsBypass)
                return;
            if (_opBeh == SpectralOperationBehavior.MinMaxSequential)
                return;
            _extendedInfo.ClearUnsafeFlag(SpectralOperationBehavior.MinMaxSequential, flag);
            _extendedInfo.ClearInvalidFlag(SpectralOperationBehavior.MinMaxSequential, flag);
        }

        private void UpdateUnsafeFlag(SpectralStatusFlags flag, bool set, bool includeDark = false)
        {
            // Setting always makes the buffer unsafe. Clearing recomputes IsUnsafe from the
            // remaining unsafe-class bits, so clearing ClippingMax while Unsafe_TemperatureDrift
            // is still set keeps it unsafe. It requires _extendedInfo to be present.
            if (set)
            {
                StatusFlags |= flag;
                _extendedInfo.SetUnsafeFlag(_opBeh, flag);
                IsUnsafe = true;
            }
            else
            {
                StatusFlags &= ~flag;
                _extendedInfo.ClearUnsafeFlag(_opBeh, flag);
                SpectralStatusFlags mask = FlagsExtension.AllPossibleInvalidFlags |
                                              FlagsExtension.NotUnsafeOrInvalidFlags;
                IsUnsafe = ((StatusFlags & ~mask) != 0);
            }
            if (IsBypass && !set)
            {
                ClearSequentialBypassFlag(flag);
            }
            if (includeDark)
            {
                UpdateUnsafeDarkFlag(flag, set);
            }
        }

        private void UpdateInvalidFlag(SpectralStatusFlags flag, bool set, bool includeDark = false)
        {
            // Setting always marks the buffer invalid, whatever class the flag belongs to.
            // Clearing recomputes IsInvalid from the invalid-class bits alone. With includeDark
            // set, the dark's tracked state is updated the same way.
            if (set)
            {
                StatusFlags |= flag;
                _extendedInfo.SetInvalidFlag(_opBeh, flag);
                IsInvalid = true;
            }
            else
            {
                StatusFlags &= ~flag;
                _extendedInfo.ClearInvalidFlag(_opBeh, flag);
                IsInvalid = ((StatusFlags & FlagsExtension.AllPossibleInvalidFlags) != 0);
            }
            if (IsBypass && !set)
            {
                ClearSequentialBypassFlag(flag);
            }
            if (includeDark)
            {
                UpdateInvalidDarkFlag(flag, set);
            }
        }

        #endregion
    }
}
