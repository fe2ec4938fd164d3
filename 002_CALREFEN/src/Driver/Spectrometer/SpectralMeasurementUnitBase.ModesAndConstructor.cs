#region namespaces

using CALREFEN.Collections;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Exceptions;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Interfaces;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Calculation;
using CALREFEN.Driver.Communications;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Connections;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Functions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

#endregion namespaces

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Class defines a spectrometer device with connection to USB.
    /// </summary>
    /// <remarks>
    /// </remarks>
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit,
        IReferenceMeasurementSettings, ISpectralExternalReferenceMeasurementSettings, IReferenceMeasurementVerificationSettings, IInterpolationSettings,
                                                        IInternalReferenceMeasurementSettings, IInternalReferenceVerificationSettings, IExternalReferenceVerificationSettings,
                                                        IBasicExternalReferenceMeasurementSettings, IInternalReferenceMeasurementRefreshTemperatures, IRemoveHardwareSpecificData
    {
        #region public members

        /// <summary>
        /// Checks whether the reference measurements of the operation behaviours are present, safe and valid.
        /// Missing, unsafe and invalid behaviours are reported in the given collections.
        /// </summary>
        public bool CheckReferencesAreConsistent(List<SpectralOperationBehavior> missingBehaviours, KeyedSpectralStatusFlagCollection unsafeBehaviours, KeyedSpectralStatusFlagCollection invalidBehaviours)
        {
            // Serializes whole checks so two callers cannot clear and refill the result
            // collections at the same time.
            lock (_referenceCheckLock)
            {
                // An uninitialized unit is reported as inconsistent, and the given collections are
                // left untouched.
                if (!IsInitialized)
                {
                    return false;
                }

                // A null collection is replaced by a local one, so the check still runs and the
                // result then comes only from the return value.
                var resultMissing = missingBehaviours ?? new List<SpectralOperationBehavior>();
                // The caller's collections are reset here, so anything they held from an earlier
                // check is lost.
                resultMissing.Clear();

                var resultUnsafe = unsafeBehaviours ?? new KeyedSpectralStatusFlagCollection();
                resultUnsafe.Clear();

                var resultInvalid = invalidBehaviours ?? new KeyedSpectralStatusFlagCollection();
                resultInvalid.Clear();

                // enumerate the different types of measurement settings we have to check for integrity
                // for some operating behaviors there might not be a compensation buffer so we ignore
                // issues that arise due to missing buffers
                foreach (SpectralOperationBehavior behave in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    // only reference behaviours are checked
                    if (behave != SpectralOperationBehavior.BackgroundReference
                        && behave != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour
                        && behave != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern
                        && behave != SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        continue;
                    }
                    // the background reference is checked by the dark spectra of the other buffers
                    if (behave == SpectralOperationBehavior.BackgroundReference)
                    {
                        continue;
                    }
                    // The plain reference is checked only for devices that need an internal
                    // maximum reference.
                    if (behave == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && !RequiresInternalMaximumReference)
                    {
                        continue;
                    }
                    // if a device ignores the minimum reference for normalization or has no bypass, the minimum reference is not checked
                    if (behave == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour &&
                        (IgnoresMinimumReferenceForNormalization || BypassChannels.Count == 0))
                    {
                        continue;
                    }

                    // The index is shared with SpectrumSourceCompensationList, so both lists must
                    // have the same order and count.
                    for (var i = 0; i < SpectrumSources.Count; i++)
                    {
                        var src = SpectrumSources[i];
                        if (src.SpectralType == SpectralMeasurementChannelType.Bypass && _ignoreBypass)
                        {
                            continue;
                        }
                        if (src.SpectralType == SpectralMeasurementChannelType.Reflection && _ignoreR)
                        {
                            continue;
                        }
                        if (src.SpectralType == SpectralMeasurementChannelType.Transmission && _ignoreT)
                        {
                            continue;
                        }

                        // Configurations which have a bypass but require an internal max reference to calculate the transmission
                        // should only do dark pedestal and bypass calculation, not reflection with maximum references.
                        if (behave != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern || src.SpectralType == SpectralMeasurementChannelType.Bypass)
                        {
                            // Transmission channels keep no minimum reference buffer, so none is
                            // required for them.
                            if (behave == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && src.SpectralType == SpectralMeasurementChannelType.Transmission)
                            {
                                continue;
                            }

                            // With an internal maximum reference the bypass only needs its
                            // Reference buffer, not the maximum or minimum buffers.
                            if (RequiresInternalMaximumReference && src.SpectralType == SpectralMeasurementChannelType.Bypass && (behave == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour || behave == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
                            {
                                continue;
                            }

                            // Relies on one compensation entry per spectrum source at the same
                            // index.
                            var comp = _compensationInfo.SpectrumSourceCompensationList[i];
                            var compBuffer = comp.GetCompensationBuffer(behave);

                            // emitter transmission can be normalized by a two step approach
                            // first normalized in emitter with emitter ref
                            // second normalize a second time in the pc in order to cancel also input numerical aperature influence
                            // therefore we employ an external integrator glass plate normalized by its emitter maximum reference
                            // The resulting transmission is thus calculated: Transmission = ((t_emitter - emitter_BG)/(emitter_max - emitter_BG)) * ((t_extern - extern_BG)/(extern_max - extern_BG))
                            // This allows to normalize without modifying the mechanical setup.
                            // Also this procedure cancels the NA dependency of the color on an integrating sphere setup
                            if (behave == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && src.SpectralType == SpectralMeasurementChannelType.Transmission
                                && SwitchExternalMinAndMaxRefForTransmission)
                            {
                                // In switched mode the transmission maximum is stored in the
                                // minimum-reference slot, so that buffer is the one checked.
                                compBuffer = comp.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                            }

                            // Each behaviour is listed once, however many sources lack its buffer.
                            if (compBuffer == null || compBuffer.IsEmpty)
                            {
                                if (!resultMissing.Contains(behave))
                                {
                                    resultMissing.Add(behave);
                                }
                                
                            }
                            // A null buffer counts twice, as the behaviour missing and as the
                            // background reference missing.
                            if (compBuffer == null || compBuffer.Dark == null)
                            {
                                if (!resultMissing.Contains(SpectralOperationBehavior.BackgroundReference))
                                {
                                    resultMissing.Add(SpectralOperationBehavior.BackgroundReference);
                                }
                            }
                        }
                    }
                }

                // now check based on digital input configurations if the operation behaviors are safe to use
                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    // only reference behaviours are checked
                    if (behaviour != SpectralOperationBehavior.BackgroundReference
                        && behaviour != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour
                        && behaviour != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern
                        && behaviour != SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
                    {
                        continue;
                    }
                    // the background reference is checked by the dark spectra of the other buffers
                    if (behaviour == SpectralOperationBehavior.BackgroundReference)
                    {
                        continue;
                    }
                    if (behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern && !RequiresInternalMaximumReference)
                    {
                        continue;
                    }
                    // if a device ignores the minimum reference for normalization or has no bypass, the minimum reference is not checked
                    if (behaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && (IgnoresMinimumReferenceForNormalization || BypassChannels.Count == 0))
                    {
                        continue;
                    }

                    KeyedSpectralStatusFlagCollection outsideIntegratorConfigurationStatus;
                    KeyedSpectralStatusFlagCollection measuringPeriodStatus;

                    // Checked one behaviour at a time against the current UTC time. The missing
                    // list is passed in so the checker can take already-missing buffers into
                    // account.
                    if (CheckIfReferenceMeasurementIsUnsafeOrInvalid(new[] { behaviour }, resultMissing, CalrefenDateTime.UtcNow, out outsideIntegratorConfigurationStatus, out measuringPeriodStatus))
                    {
                        // Measuring-period problems take precedence over configuration problems. A
                        // behaviour with both is reported only as unsafe.
                        if (measuringPeriodStatus?.Count > 0)
                        {
                            // things like "reference measurement is 23 hours old" are unsafe
                            if (!resultUnsafe.Contains(behaviour))
                            {
                                // Only the first flag set seen for a behaviour is stored.
                                resultUnsafe.Add(behaviour, measuringPeriodStatus.GetFlagsForBehaviour(behaviour));
                            }

                            // non-invalidating unsafe states overwrite invalidating states as they might depend on temporary disturbances
                            if (resultInvalid.Contains(behaviour))
                            {
                                // Keeps one behaviour from being reported both as unsafe and as
                                // invalid.
                                resultInvalid.Remove(behaviour);
                            }
                        }
                        else if (outsideIntegratorConfigurationStatus?.Count > 0) // and invalid configurations are invalid, obviously
                        {
                            // only signal invalid stuff if there isn't already an issue with missing compensation buffers
                            if (!resultMissing.Contains(behaviour))
                            {
                                // second if condition to avoid signaling the very same status in unsafe AND invalid
                                if (!resultInvalid.Contains(behaviour))
                                {
                                    // A behaviour already reported missing is not also reported
                                    // invalid.
                                    resultInvalid.Add(behaviour, outsideIntegratorConfigurationStatus.GetFlagsForBehaviour(behaviour));
                                }
                            }
                        }
                    }
                }
                // Consistent only when nothing is missing, invalid or unsafe.
                bool isConsistent = resultMissing.Count == 0 && resultInvalid.Count == 0 && resultUnsafe.Count == 0;
                return isConsistent;
            }
        }

        public bool AllowExternalReferencing
        {
            get
            {
                // With no spectrometer device above this unit, external referencing is allowed.
                var check = this.FindParentComponentsOfTypeRecursive<ISpectrometerDevice>().LastOrDefault();
                return check == null || check.AllowExternalReferencing; 
            }
        }

        /// <summary>
        /// Gets or sets whether the minimum reference is ignored for normalization.
        /// The value set is only applied when the supported result channels allow it.
        /// </summary>
        /// <value><c>true</c> if the minimum reference is ignored for normalization, <c>false</c> otherwise.</value>
        public virtual bool IgnoresMinimumReferenceForNormalization
        {
            get
            {
                return _ignoresMinimumReference4Normalization;
            }
            set
            {
                // The setter follows the supported result channels. No result channels keeps the
                // given value. Reflection together with transmission forces false. Transmission or
                // emission alone forces true.
                bool hasReflection = SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) > 0;
                bool hasTransmission = SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) > 0;
                bool hasBypass = SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0;
                bool hasEmission = SupportResultValuesFor(SpectralMeasurementChannelType.Emission) > 0;
                if (!hasReflection && !hasTransmission && !hasBypass && !hasEmission)
                {
                    _ignoresMinimumReference4Normalization = value;
                }
                else if (hasReflection && hasTransmission)
                {
                    _ignoresMinimumReference4Normalization = false;
                }
                else if (hasTransmission || hasEmission || !hasBypass && this.AutoDarkReference)
                {
                    _ignoresMinimumReference4Normalization = true;
                }
                else
                {
                    _ignoresMinimumReference4Normalization = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the requested compensations to be applied to the spectra before returning 
        /// the results of measurements.
        /// If nothing is specified by this property, no compensations will be done leaving the data as it is measured.
        /// </summary>
        /// <value>The requested compensations.</value>
        public ModuleCompensationFlags RequestedCompensations
        {
            get => (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDone"].Value;
            set => MeasurementParameter["CompensationsToBeDone"].Value = value;
        }

        /// <inheritdoc />
        public ModuleCompensationFlags RequestedCompensationsForReferences
        {
            get
            {
                // Uninitialized units report no compensations and ignore writes, because the
                // parameter set is not usable yet.
                if (!IsInitialized)
                {
                    return ModuleCompensationFlags.None;
                }

                return (ModuleCompensationFlags)MeasurementParameter["CompensationsToBeDoneForReferences"].Value;
            }
            set
            {
                if (!IsInitialized)
                {
                    return;
                }

                // for references nobody wants to have a measuring beam state envelope
                value = value & ~ModuleCompensationFlags.MeasuringBeamStateEnvelope;
                MeasurementParameter["CompensationsToBeDoneForReferences"].Value = value;
            }
        }

        /// <summary>
        /// Type of result to be delived by measurement.
        /// </summary>
        /// <value>The result mode.</value>
        public ModuleResultFlags ResultMode
        {
            get
            {
                if (!IsInitialized)
                {
                    return ModuleResultFlags.Raw;
                }

                return (ModuleResultFlags)MeasurementParameter["CompensationsToDeliver"].Value;
            }
            set => MeasurementParameter["CompensationsToDeliver"].Value = value;
        }

        public ModuleResultFlags ResultModeForReferences
        {
            get
            {
                if (!IsInitialized)
                {
                    return ModuleResultFlags.None;
                }

                return (ModuleResultFlags)MeasurementParameter["CompensationsToDeliverForReferences"].Value;
            }
            set
            {
                if (!IsInitialized)
                {
                    return;
                }

                MeasurementParameter["CompensationsToDeliverForReferences"].Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the triggered to be used.
        /// </summary>
        /// <value>The triggered.</value>
        public TriggerMode TriggerMode
        {
            get
            {
                // A missing TriggerMode parameter gives None on read, and writes are dropped.
                if (!IsInitialized || !MeasurementParameter.Contains("TriggerMode"))
                {
                    return TriggerMode.None;
                }

                return (TriggerMode)MeasurementParameter["TriggerMode"].Value;
            }
            set
            {
                if (!IsInitialized || !MeasurementParameter.Contains("TriggerMode"))
                {
                    return;
                }

                MeasurementParameter["TriggerMode"].Value = value;

                // update SpectrumSources
                foreach (ISpectrumSource spectrumSource in SpectrumSources)
                {
                    // Each source is given the same mode so that the sources and the parameter
                    // stay in step.
                    spectrumSource.TriggerMode = value;
                }
            }
        }

        public ReadMode ReadMode
        {
            // Read from the first source only; the setter keeps all sources equal.
            get => SpectrumSources.FirstOrDefault().ReadMode;
            set
            {
                foreach (var spectrumSource in SpectrumSources)
                {
                    spectrumSource.ReadMode = value;
                }
            }
        }

        /// <summary>
        /// Gets the available trigger modes.
        /// </summary>
        /// <value>The available trigger modes.</value>
        public virtual TriggerModeCollection AvailableTriggerModes
        {
            get
            {
                // Computed once and cached, so later changes to the inputs or the sources are not
                // picked up.
                if (_availableTriggerModes != null)
                {
                    return _availableTriggerModes;
                }

                var availableTriggerModes = new List<TriggerMode> { TriggerMode.None };

                // only use DIG IN channels, that are vaild for start triggering
                if (ParentDevice?.DigitalInputChannels.Any(x => x.IsEnabled) ?? false)
                {
                    if (SpectrumSources.All(c => c.AvailableTriggerModes.Contains(TriggerMode.Hardware)))
                    {
                        var useHardware = false;

                        // Any plain digital input allows hardware triggering. If all inputs are
                        // multifunctional, at least one bit must be configured as a start or
                        // start/stop trigger.
                        if (ParentDevice.DigitalInputChannels.Any(x => !(x is IMultifunctionalDigitalInputChannel)))
                        {
                            useHardware = true;
                        }
                        else
                        {
                            foreach (var digIn in ParentDevice.DigitalInputChannels)
                            {
                                if (digIn is IMultifunctionalDigitalInputChannel digInChannel)
                                {
                                    for (uint i = 0; i < digIn.Length; i++)
                                    {
                                        var funcConfig = digInChannel.GetBitFunctionConfiguration(i);

                                        if (funcConfig.Function == BitFunction.StartStopTrigger || funcConfig.Function == BitFunction.StartTrigger)
                                        {
                                            useHardware = true;
                                            // Leaves only the bit loop; the remaining channels are
                                            // still scanned, which does no harm since the flag
                                            // stays true.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (useHardware)
                        {
                            availableTriggerModes.Add(TriggerMode.Hardware);
                        }
                    }

                    // Plate recognition with a hardware trigger also needs an enabled digital
                    // input, hence the check inside this block.
                    if (SpectrumSources.All(c => c.AvailableTriggerModes.Contains(TriggerMode.PlaterecognitionWithHardwareTrigger)))
                    {
                        availableTriggerModes.Add(TriggerMode.PlaterecognitionWithHardwareTrigger);
                    }
                }

                // Interval plate recognition does not depend on digital inputs.
                if (SpectrumSources.All(c => { return c.AvailableTriggerModes != null && c.AvailableTriggerModes.Contains(TriggerMode.PlaterecognitionWithInterval); }))
                {
                    availableTriggerModes.Add(TriggerMode.PlaterecognitionWithInterval);
                }

                _availableTriggerModes = new TriggerModeCollection(availableTriggerModes);

                return _availableTriggerModes;
            }
        }

        public uint StreamCycleCount
        {
            // Gives 0 when there are no spectrum sources.
            get => SpectrumSources.FirstOrDefault()?.StreamCycleCount ?? 0;
            set
            {
                foreach (var spectrumSource in SpectrumSources)
                {
                    spectrumSource.StreamCycleCount = value;
                }

                // Also stored in the measurement parameter so that the value persists with the
                // parameter set.
                MeasurementParameter["CycleCount"].Value = value;
            }
        }

        public uint StreamIntervalMs
        {
            get => SpectrumSources.FirstOrDefault()?.StreamCycleIntervalMs ?? 0;
            set
            {
                foreach (var spectrumSource in SpectrumSources)
                {
                    spectrumSource.StreamCycleIntervalMs = value;
                }

                MeasurementParameter["CycleIntervallMs"].Value = value;
            }
        }

        public uint MeasurementDelayMs
        {
            get => SpectrumSources.FirstOrDefault()?.MeasurementDelayMs ?? 0;
            set
            {
                foreach (var spectrumSource in SpectrumSources)
                {
                    spectrumSource.MeasurementDelayMs = value;
                }

                MeasurementParameter["MeasurementDelayMs"].Value = value;
            }
        }

        /// <summary>
        /// Gets the currently used operation behaviour.
        /// </summary>
        /// <value>The operation behaviour.</value>
        public virtual SpectralOperationBehavior OperationBehaviour
        {
            get
            {
                if (!IsInitialized)
                {
                    return SpectralOperationBehavior.UnknownBehaviour;
                }

                return SpectrumSources.FirstOrDefault().OperationBehaviour;
            }
            set
            {
                foreach (var spectrumSource in SpectrumSources)
                {
                    spectrumSource.OperationBehaviour = value;
                }

                MeasurementParameter["OperationBehaviourEnum"].Value = value;
            }
        }

        /// <summary>
        /// Gets the available operation behavior.
        /// </summary>
        /// <value>The available operation behavior.</value>
        public virtual OperationBehaviorCollection AvailableOperationBehavior
        {
            get
            {
                // Rebuilt on every read while uninitialized and cached once initialized, so the
                // list is final only after initialization.
                if (!IsInitialized || _availableOperationBehavior == null)
                {
                    CheckOperationBehaviourMapping();

                    bool containsReflectance = SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Reflection);
                    bool containsBypass = SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Bypass);
                    // Device can only perform reflection normalization if it has reflection and bypass sources
                    // and does not ignore the minimum reference
                    bool requiresReflectanceNormalization = containsReflectance && containsBypass && !_ignoresMinimumReference4Normalization;

                    var list = SpectrumSources.FirstOrDefault()?.AvailableOperationBehavior.ToList() ?? new List<SpectralOperationBehavior>();

                    // The minimum reference is offered only when reflection normalization is
                    // actually possible and not switched off.
                    if (!requiresReflectanceNormalization || IgnoresMinimumReferenceForNormalization)
                    {
                        list.Remove(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
                    }

                    // Reference is offered only to devices that require an internal maximum
                    // reference.
                    if (!RequiresInternalMaximumReference)
                    {
                        list.Remove(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
                    }

                    _availableOperationBehavior = new OperationBehaviorCollection(list);
                }

                return _availableOperationBehavior;
            }
        }

        /// <summary>
        /// Gets or sets the measurement unit (MU) Identity. Format: SerialnumberModuleunit-Devicename.
        /// </summary>
        /// <value>The measurement unit (MU) Identity.</value>
        [Property("DeviceSerial", "Device serial number", "General",
            "Serial number of last initialized device", IsReadonly = true, IsVisible = false)]
        public string DeviceSerial { get; set; }

        #endregion public members

        #region private members

        /// <summary>Will be signaled when spectrometer driver is reading spectrum. </summary>
        /// <value>true, if reading, false otherwise.</value>
        public bool IsReading { get => _readingRunning.WaitOne(0); }

        // indicates whether cancel request has been issued
        private bool IsCancellationPending { get => _cancellationPendingFlag.WaitOne(0); }

        // is set for starting/stopping read thread
        private readonly object _startStopLockObject = new object();

        // lock not to enter read thread twice
        private object ExecuteReadingInternalLockObject = new object();

        // lock for "connection checkup" in end of "read thread"
        private object _connectionResetLockObject = new object();

        // lock for "connection reset"
        private object _inResetLockObject = new object();

        //should set / resetted when StartReading() called. 
        private readonly ManualResetEvent _readingRunning = new ManualResetEvent(false);

        // starting the reading thread will reset this flag
        private readonly ManualResetEvent _cancellationPendingFlag = new ManualResetEvent(false);
        
        // stores the configuratoin of the output bits
        public virtual DigitalOutConfiguration BlueBitConfiguration { get; set; } = new DigitalOutConfiguration();

        /// <summary>
        /// Indicates whether the reading worker is busy.
        /// </summary>
        private bool IsBwBusy()
        {
            // With no worker created, reading counts as not busy.
            return _readBw != null && _readBw.IsBusy;
        }

        /// <summary>
        /// The time window to wait for the reading thread to execute the cancellation request.
        /// </summary>
        /// <value>The stop read timeout time in milliseconds.</value>
        public int StopReadingTimeout { get; set; }

        /// <summary>
        /// Wavelengths of the default channel type.
        /// </summary>
        /// <value>An array of wavelengths.</value>
        public double[] WavelengthArray => GetWavelengthArray(SpectralMeasurementChannelType.Unspecified);

        /// <summary>
        /// Gets or sets a value indicating whether TransmissionChannel changes to <see cref="MergeSpectrumSources.MergedWaves"/> in <see cref="WavelengthArray"/> when <see cref="BypassChannels"/> are not empty.
        /// Otherwise <see cref="WavelengthArray"/> returns <see cref="TransmissionChannels"/>.
        /// ReflectionChannel is set to TransmissionChannels.MergedWaves.
        /// </summary>
        /// <value><c>true</c>ResultValue of TransmissionChannel changes to <see cref="MergeSpectrumSources.MergedWaves"/>  when <see cref="BypassChannels"/> are not empty; otherwise, <c>false</c>.</value>
        public bool UseAdaptionToBypassWavelengths
        {
            get
            {
                return _useAdaptionToBypassWavelengths;
            }
            set
            {
                _useAdaptionToBypassWavelengths = value;
                if (_reflectionResultChannel != null)
                {
                    _reflectionResultChannel.UseAdaptionToBypassWavelengths = _useAdaptionToBypassWavelengths;
                }
                if (_transmissionResultChannel != null)
                {
                    _transmissionResultChannel.UseAdaptionToBypassWavelengths = _useAdaptionToBypassWavelengths;
                }
            }
        }

        public bool NonMatchingReferenceDuringLastLoad { get; private set; }

        /// <summary>
        /// Wavelengths of the <paramref name="type"/> given.
        /// </summary>
        /// <value>An array of wavelengths.</value>
        public double[] Wavelengths(SpectralMeasurementChannelType type)
        {
            return GetWavelengthArray(type);
        }


        /// <summary>
        /// Contains list of delegates added on latest Start-Reading.
        /// Because some drivers (SDAC-Reflection) overwrite the subscriptionhandler and add the delegates here, too.
        /// But theýre not part of message-Processing. (Checked in: ManualLampStateChanged_ProcessMessage)
        /// </summary>
        private readonly List<EventHandler<ManualLampStateChangedEventArgs>> _listManualLampStateChangedHandlers =
            new List<EventHandler<ManualLampStateChangedEventArgs>>();

        // Channel of spectrum source of transmission operation behaviour
        public MergeSpectrumSources BypassChannels =
            new MergeSpectrumSources(SpectralMeasurementChannelType.Bypass);

        protected MergeSpectrumSources ReflectionChannels =
            new MergeSpectrumSources(SpectralMeasurementChannelType.Reflection);

        protected MergeSpectrumSources TransmissionChannels =
            new MergeSpectrumSources(SpectralMeasurementChannelType.Transmission);

        protected MergeSpectrumSources EmissionChannels =
            new MergeSpectrumSources(SpectralMeasurementChannelType.Emission);



        // If device publishes module temperatures this list will be one entry per module
        protected List<IModuleControlStatus> _currentModuleTemperatures =
            new List<IModuleControlStatus>();

        // If device publishes lamp temperatures this list will be one entry per lamp
        protected List<ILampControlStatus> _currentLampTemperatures =
            new List<ILampControlStatus>();

        // Contains subscription messages, that wait for being processed.
        protected readonly List<SubscriptionMessage> SubscriptionMessageList =
            new List<SubscriptionMessage>(10);

        // The lock object for accessing SubscriptionMessageList.
        protected readonly object SubscriptionMessageListLockObject = new object();

        // WaveTrace buffers
        private Deque<SpectralChannelData[]> _sampleMeasurementHistory = new Deque<SpectralChannelData[]>();
        private readonly object _sampleMeasurementHistoryLock = new object();

        /// <summary>
        /// Wait for subscriptoin messages to call the subscription handler, 
        /// which should process all subscription messages then.
        /// </summary>
        protected readonly AutoResetEvent SubscriptionMessageReceivedEvent = new AutoResetEvent(false);

        #endregion private members

        #region public/protected functions

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralMeasurementUnitBase" /> class.
        /// </summary>
        protected SpectralMeasurementUnitBase()
        {
            // Default time, in milliseconds, to wait for the read thread to stop: 30000 ms is 30
            // s.
            StopReadingTimeout = 30000; // 30 seconds should be good

            UseAdaptionToBypassWavelengths = false;

            // Set before the minimum-reference flag, because the checks read both values.
            RequiresInternalMaximumReference = true;
            _ignoresMinimumReference4Normalization = false;

            DefaultMeasuringBeamState = MeasuringBeamState.Inactive;

            NonMatchingReferenceDuringLastLoad = false; // so far so good

            // Subscribed here so parameter changes are seen during the whole lifetime of the unit.
            MeasurementParameter.EntityPropertyChanged += OnMeasurementParameterChanged;

            _ignoreT = false;
            _ignoreR = false;
            _ignoreBypass = false;
            SwitchExternalMinAndMaxRefForTransmission = false;

            // default: keep default bypassbehaviour
            _useBypassForTransmission = true;
            _useBypassForReflection = true;

            CalcSquareRootOfTransmission = false;

            ApplyWaveTrace = false;

            DefaultBehaviourMapping = new DefaultBehaviourMapping();
        }



        /// <summary>
        /// Adds a manual lamp state changed event handler to all SpectralMeasurementUnit-manual lamp controls found in configuration.
        /// </summary>
        public void AddManualLampStateChangedHandler(EventHandler<ManualLampStateChangedEventArgs> handler)
        {
            if (handler == null)
            {
                // A null handler is rejected, whereas RemoveManualLampStateChangedHandler ignores
                // it silently.
                throw new ArgumentException("Handler is null");
            }

            // Only add the handler to those spectrum sources having triggered hardware lamp control.
            var manualLampControls = new List<IManualLampControl>();
            // With no manual lamp controls, the handler is not recorded at all.
            GetConnectedChildObjectsOfType<IManualLampControl, IManualLampControl>(this, manualLampControls);
            if (manualLampControls.Count == 0)
            {
                return;
            }

            // A handler is added only once, so a repeated call does not subscribe it twice.
            if (!_listManualLampStateChangedHandlers.Contains(handler))
            {
                _listManualLampStateChangedHandlers.Add(handler);
                foreach (var lampControl in manualLampControls)
                {
                    lampControl.ManualLampStateChanged += handler;
                }
            }
        }


        /// <summary>
        /// removes a manual lamp state changed event handler to all SpectralMeasurementUnit-manual lamp controls found in configuration.
        /// </summary>
        public void RemoveManualLampStateChangedHandler(EventHandler<ManualLampStateChangedEventArgs> handler)
        {
            var manualLampControls = new List<IManualLampControl>();
            GetConnectedChildObjectsOfType<IManualLampControl, IManualLampControl>(this, manualLampControls);
            if (manualLampControls.Count == 0)
            {
                return;
            }

            // Only handlers recorded by AddManualLampStateChangedHandler are unsubscribed.
            if (handler != null && _listManualLampStateChangedHandlers.Contains(handler))
            {
                _listManualLampStateChangedHandlers.Remove(handler);
                foreach (var lampControl in manualLampControls)
                {
                    lampControl.ManualLampStateChanged -= handler;
                }
            }
        }



        /// <summary>
        /// Switches all continuous lamps on/off.
        /// </summary>
        /// <param name="on">Indicates whether lamps should be switched on or off</param>
        public void SwitchAllContinuousLamps(bool on)
        {
            // Does nothing before initialization.
            if (!IsInitialized)
            {
                return;
            }

            var contLampControls = this.FindChildComponentsOfTypeRecursive<ISpectralContinuousLampControl>();
            foreach (var contLampControl in contLampControls)
            {
                // The beam state is set first so that Switch applies the new value.
                contLampControl.MeasuringBeamOpen = on;
                contLampControl.Switch();
            }
        }



        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <returns></returns>
        public IConnection GetConnectionComposable()
        {
            List<IConnection> cons = new List<IConnection>();
            GetConnectedChildObjectsOfType<IConnection, IConnection>(this, cons);
            // When several connections exist, the first one found is used.
            return cons.FirstOrDefault();
        }

        /// <summary>
        /// Gets the type name of the connection.
        /// </summary>
        /// <param name="baseType">Indicates whether only the base type should be used.</param>
        public string GetConnectionComposableTypeName(bool baseType)
        {
            var con = GetConnectionComposable();
            if (con == null)
            {
                return null;
            }

            var type = con.GetType();

            var baseTypeOfSerialPort = typeof(IConnection);

            if (baseType)
            {
                // Walks up the base classes while they still implement IConnection. This yields
                // the topmost class that is a connection. Example: for C : B : A, where only B and
                // C implement IConnection, the result is B.
                while (type.BaseType?.IsClass ?? false)
                {
                    if (baseTypeOfSerialPort.IsAssignableFrom(type.BaseType))
                    {
                        type = type.BaseType;
                    }
                    else 
                    { 
                        break;
                    }
                }
            }
            // Gives the full type name, including the namespace.
            return type.ToString();
        }

        /// <summary>
        /// Gets the wavelength array of the required <see cref="SpectralMeasurementChannelType"/>.
        /// </summary>
        /// <param name="type">The required <see cref="SpectralMeasurementChannelType"/>.</param>
        /// <returns>Wavelength array of the required type or <c>null</c> if there is no array available.</returns>
        public double[] GetWavelengthArray(SpectralMeasurementChannelType type)
        {
            double[] waves;
            switch (type)
            {
                case SpectralMeasurementChannelType.Reflection:
                    waves = ReflectionChannels.MergedWaves;
                    // Adapting to bypass wavelengths applies only when bypass wavelengths exist.
                    // Otherwise the channel's own wavelengths are kept.
                    if (UseAdaptionToBypassWavelengths && BypassChannels.MergedWaves != null)
                    {
                        waves = BypassChannels.MergedWaves;
                    }
                    break;
                case SpectralMeasurementChannelType.Transmission:
                    waves = TransmissionChannels.MergedWaves;
                    if (UseAdaptionToBypassWavelengths && BypassChannels.MergedWaves != null)
                    {
                        waves = BypassChannels.MergedWaves;
                    }
                    break;
                case SpectralMeasurementChannelType.Bypass:
                    waves = BypassChannels.MergedWaves;
                    break;
                case SpectralMeasurementChannelType.Emission:
                    waves = EmissionChannels.MergedWaves;
                    break;
                case SpectralMeasurementChannelType.Unspecified:
                    // Fallback order is reflection (or bypass when adapting), then transmission,
                    // then bypass. The result stays null if all are null.
                    waves = UseAdaptionToBypassWavelengths ?
                        BypassChannels.MergedWaves : ReflectionChannels.MergedWaves;

                    if (waves == null)
                    {
                        waves = TransmissionChannels.MergedWaves;
                    }
                    if (waves == null)
                    {
                        waves = BypassChannels.MergedWaves;
                    }
                    break;
                default:
                    waves = null;
                    break;
            }

            // Returns a copy, so callers cannot change the merged wavelength arrays.
            return waves != null ? (double[])waves.Clone() : null;
        }

        // throws if the measurement unit is not initialized
        protected void EnsureIsInitialized(string message = null)
        {
            if (IsInitialized == false)
            {
                throw new NotInitializedException(UniqueID,
                    string.IsNullOrWhiteSpace(message)
                        ? "Measurement unit is not initialized!"
                        : message, Name);
            }
        }
        #endregion public/protected functions
    }
}
