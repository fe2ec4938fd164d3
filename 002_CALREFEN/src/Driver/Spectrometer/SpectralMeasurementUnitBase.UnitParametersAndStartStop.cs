/*
 * Builds and applies parameter snapshots for a spectral measurement unit, starts and stops
 * readings, returns the swivels after a measurement, sets the ignore flags for each channel type,
 * and recomputes results from supplied reference spectra. GetUnitParameter builds a
 * SpectralUnitParameter under _opBehMapLock. It fills it with per-channel result parameters, one
 * module parameter per spectrum source and device/profile data. SetUnitParameter writes such a
 * snapshot back while holding the connection-reset block and the reading lock. DoStartReading and
 * DoStopReading share _startStopLockObject, the _readingRunning signal, the cancellation flag and
 * the _readBw background worker. UpdateReferences assigns spectra to sources, then runs
 * compensation, merging and normalization under _referenceCheckLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Babel;
using CALREFEN.Extensions;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common;
using System.ComponentModel;
using CALREFEN.Driver.Exceptions;
using System.IO;
using System.Threading;
using System.Diagnostics;
using CALREFEN.Driver.Core;
#pragma warning disable 1591 //Disable missing XML comment warning for the whole file
namespace CALREFEN.Driver.Spectrometer
{
    public abstract partial class SpectralMeasurementUnitBase : ParameterizableBase, ISpectralMeasurementUnit
    {
        #region instrument unit parameter
        
        /// <summary>
        /// Returns a fresh snapshot on each call. Channel parameters come first, then module
        /// parameters when initialized, and then the spectral channels are linked to those module
        /// parameters, so the order of the steps below matters.
        /// </summary>
        public UnitParameter GetUnitParameter()
        {
            // The whole snapshot is read inside _opBehMapLock, so every other holder of that lock
            // is excluded while it is built.
            lock (_opBehMapLock)
            {
                // GetUnitParameterBase is virtual, so a subclass can supply a derived parameter
                // type, which is then filled by the reflection-based property copy.
                SpectralUnitParameter unitParameter = GetUnitParameterBase();
                this.CopyPropertiesByReflectionTo(unitParameter, true);
                // A channel is added only when at least one source has that spectral type. The
                // flag only swaps the first two channels, and Emission is always last. For
                // example, sources of types Reflection and Transmission give [Reflection,
                // Transmission] when the flag is false and [Transmission, Reflection] when it is
                // true.
                if (!FlipResultChannels)
                {
                    if (this.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
                    {
                        SpectralResultChannelParameter param = CreateSpectralResultChannelParameter(ReflectionResultChannelName, SpectralMeasurementChannelType.Reflection);
                        unitParameter.ChannelParameters.Add(param);
                    }
                    if (this.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
                    {
                        SpectralResultChannelParameter param = CreateSpectralResultChannelParameter(TransmissionResultChannelName, SpectralMeasurementChannelType.Transmission);
                        unitParameter.ChannelParameters.Add(param);
                    }
                    if (this.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Emission))
                    {
                        SpectralResultChannelParameter param = CreateSpectralResultChannelParameter(EmissionResultChannelName, SpectralMeasurementChannelType.Emission);
                        unitParameter.ChannelParameters.Add(param);
                    }
                }
                else
                {
                    if (this.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
                    {
                        SpectralResultChannelParameter param = CreateSpectralResultChannelParameter(TransmissionResultChannelName, SpectralMeasurementChannelType.Transmission);
                        unitParameter.ChannelParameters.Add(param);
                    }
                    if (this.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
                    {
                        SpectralResultChannelParameter param = CreateSpectralResultChannelParameter(ReflectionResultChannelName, SpectralMeasurementChannelType.Reflection);
                        unitParameter.ChannelParameters.Add(param);
                    }
                    if (this.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Emission))
                    {
                        SpectralResultChannelParameter param = CreateSpectralResultChannelParameter(EmissionResultChannelName, SpectralMeasurementChannelType.Emission);
                        unitParameter.ChannelParameters.Add(param);
                    }
                }
                // The serial is set whether or not the unit is initialized; the block below is
                // skipped entirely when it is not.
                unitParameter.DeviceSerial = this.DeviceSerial;
                // When not initialized, no module parameters are added here, so the channel
                // updates further down see only what GetUnitParameterBase put into
                // ModuleParameters.
                if (IsInitialized)
                {
                    unitParameter.OperationBehaviour = OperationBehaviour;
                    unitParameter.Compensations = RequestedCompensations;
                    unitParameter.CompensationsForReferences = RequestedCompensationsForReferences;
                    unitParameter.ResultMode = ResultMode;
                    unitParameter.ResultModeForReferences = ResultModeForReferences;
                    // The unit stores the inverse flag, so it is negated here and negated back in
                    // SetUnitParameterUnblocked.
                    unitParameter.RequiresMinimumReferenceForNormalization = !IgnoresMinimumReferenceForNormalization;
                    unitParameter.SupportsTemperatureMeasurement = SupportsTemperatureMeasurement();
                    unitParameter.AutomaticInternalReferenceMeasurement = AutomaticInternalReferenceMeasurement;
                    unitParameter.AutomaticExternalReferenceMeasurement = AutomaticExternalReferenceMeasurement;
                    unitParameter.MaxRefreshTimeInSecondsForExternalReferenceOverride = MaxRefreshTimeInSecondsForExternalReferenceOverride;
                    unitParameter.MaxRefreshTimeInSecondsForInternalReferenceOverride = MaxRefreshTimeInSecondsForInternalReferenceOverride;
                    unitParameter.DetermineIntegrationTimeOnExternalReference = DetermineIntegrationTimeOnExternalReference;
                    unitParameter.MeasuringBeamState = DefaultMeasuringBeamState;
                    // Unit-level expected steps, computed without a specific source (null).
                    unitParameter.ExpectedResultSteps = GetResultSteps(ResultMode, RequestedCompensations, false, true, false, true, null);
                    // unitParameter.ExpectedResultSteps is empty when ResultMode == Spectrum and ResultMode == Raw.
                    // In general, if the ExpectedResultSteps is empty, the module parameter will also have no ExpectedResultSteps
                    // except for particular data (ex. warehouse) in the middle of a measurement
                    // so setting the module parameter from ExpectedResultSteps will work
                    bool expectedResultsAreEmpty = unitParameter.ExpectedResultSteps == null || unitParameter.ExpectedResultSteps.Length == 0
                        || ResultMode == ModuleResultFlags.Spectrum || ResultMode == ModuleResultFlags.Raw;
                    // The possible steps are always computed as if ResultMode were Spectrum,
                    // whatever mode is currently set.
                    unitParameter.PossibleResultSteps = GetResultSteps(ModuleResultFlags.Spectrum, RequestedCompensations, false, false, false, true, null);
                    unitParameter.DetectWaveTrace = DetectWaveTrace;
                    unitParameter.SupportsWaveTrace = SupportsWaveTrace;
                    // Module parameters are appended in SpectrumSources order.
                    // SetUnitParameterUnblocked relies on this and applies ModuleParameters[i] to
                    // SpectrumSources[i].
                    foreach (ISpectrumSource ss in SpectrumSources)
                    {
                        SpectrumSourceParameter moduleParameter = ss.GetModuleParameter();
                        moduleParameter.LinkedSpectrumSources = new List<int>();
                        // LinkedSpectrumSources holds indexes into SpectrumSources and stays empty
                        // when measurement times are not coupled.
                        if (CoupledMeasurementTimes)
                        {
                            for (int i = 0; i < SpectrumSources.Count; i++)
                            {
                                if (ss.IsDependentFrom(SpectrumSources[i]))
                                {
                                    moduleParameter.LinkedSpectrumSources.Add(i);
                                }
                            }
                        }
                        // Expected steps appear either at unit level or per module, never both.
                        // When the unit-level steps count as empty (for example ResultMode Raw),
                        // each module gets its own steps; otherwise each module gets an empty
                        // array.
                        moduleParameter.ExpectedResultSteps = expectedResultsAreEmpty ? GetResultSteps(ResultMode, RequestedCompensations, false, true, true, false, ss) : new ModuleCompensationFlags[] { };
                        // Like the unit-level possible steps, each module's possible steps use
                        // Spectrum as the result mode, but are computed for this source.
                        moduleParameter.PossibleResultSteps = GetResultSteps(ModuleResultFlags.Spectrum, RequestedCompensations, false, false, true, false, ss);
                        unitParameter.ModuleParameters.Add(moduleParameter);
                    }
                }
                // Only SpectralResultChannelParameter entries are linked to sources and modules.
                // This runs after the module parameters are filled, so the channels see the
                // complete list.
                foreach (ResultChannelParameter resultChannelParameter in unitParameter.ChannelParameters)
                {
                    SpectralResultChannelParameter spectralResultChannelParameter = resultChannelParameter as SpectralResultChannelParameter;
                    if (spectralResultChannelParameter != null)
                    {
                        UpdateSpectralResultChannelParameter(spectralResultChannelParameter, unitParameter.ModuleParameters);
                    }
                }
                unitParameter.DeviceName = DeviceName;
                unitParameter.AvailableDeviceProfiles = DeviceProfiles;
                unitParameter.DeviceProfile = ProfileName;
                unitParameter.ActiveDeviceProfile = CurrentDeviceProfile;
                // The enabled state comes from the ProfiledDevice parent of the first IDevice
                // parent, if there is one; otherwise from that device itself; with no IDevice
                // parent it is false.
                var device = ParentComponents.Values.OfType<IDevice>().FirstOrDefault();
                var profiledDevice = device?.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();
                unitParameter.IsDeviceEnabled = profiledDevice != null ? profiledDevice.IsEnabled : 
                    device != null ? device.IsEnabled : false;
                // Additional numerical channels are appended after the spectral loop above, so
                // they are never passed to UpdateSpectralResultChannelParameter.
                if(AdditionalNumericalResultProvider != null)
                {
                    unitParameter.ChannelParameters.AddRange(AdditionalNumericalResultProvider.GetResultChannelParameters());
                }
                return unitParameter;
            }
        }
        /// <summary>
        /// The per-source arrays are passed through null-conditional ToArray, so an unset list
        /// reaches the constructor as null rather than throwing.
        /// </summary>
        protected virtual SpectralUnitParameter GetUnitParameterBase()
        {
            return new SpectralUnitParameter(
                UniqueID, Name, AvailableTriggerModes, TriggerMode, AvailableOperationBehavior, IsInitialized, IsEnabled,
                MeasurementDurationMs, DurationBetweenMeasurementsMs, IsStreamModeAcceleratedByHardware, 
                MeasurementDelayMs, StreamIntervalMs, StreamCycleCount, SynchronizeMeasurements, SampleMeasurementUseManualIntegrationTime,
                SampleMeasurementMeasuringTimeMs, SampleMeasurementIntegrationTimeFactors, SampleMeasurementModuleIntegrationTimesMs?.ToArray(), SampleMeasurementAverages?.ToArray(),
                ReferenceMeasurementMeasuringTimeMs, ReferenceMeasurementModuleIntegrationTimesMs?.ToArray(), ReferenceMeasurementAverages?.ToArray(), 
                AllowExternalReferencing);
        }

        /// <summary>
        /// Looks up the first ISpectrometerDevice parent, then that device's first ProfiledDevice
        /// parent. Returns null if either is missing, otherwise the active profile name.
        /// </summary>
        public virtual String GetCurrentDeviceProfile()
        {
            var device = ParentComponents.Values.OfType<ISpectrometerDevice>().FirstOrDefault();
            if(device == null)
            {
                return null;
            }
            var profiledDevice = device.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();
            if (profiledDevice == null)
            {
                return null;
            }
            return profiledDevice.ActiveProfile;
        }
        /// <summary>
        /// Uses the same lookup as GetCurrentDeviceProfile, but returns an empty array instead of
        /// null when no device or profiled device is found.
        /// </summary>
        protected virtual String[] GetAvailableDeviceProfiles()
        {
            var device = ParentComponents.Values.OfType<ISpectrometerDevice>().FirstOrDefault();
            if (device == null)
            {
                return new String[0];
            }
            var profiledDevice = device.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();
            if (profiledDevice == null)
            {
                return new String[0];
            }
            return profiledDevice.ActiveProfileList;
        }
        /// <summary>
        /// Falls back in three steps: an empty string with no spectrometer device, the device's
        /// name with no profiled device, and otherwise the profiled device's name.
        /// </summary>
        protected String GetDeviceName()
        {
            var device = ParentComponents.Values.OfType<ISpectrometerDevice>().FirstOrDefault();
            if (device == null)
            {
                return String.Empty;
            }
            var profiledDevice = device.ParentComponents.Values.OfType<ProfiledDevice>().FirstOrDefault();
            if (profiledDevice == null)
            {
                return device.Name;
            }
            return profiledDevice.Name;
        }

        /// <summary>
        /// Sources whose Module is not IModuleControlStatus are dropped by OfType and do not count
        /// against the result. Because All over an empty sequence is true, a unit with no such
        /// modules reports temperature support.
        /// </summary>
        private bool SupportsTemperatureMeasurement()
        {
            return SpectrumSources.Select(ss => ss.Module).OfType<IModuleControlStatus>().All(m => m.SupportedRefreshModes.HasFlag(ModuleStatusRefreshMode.Temperature));
        }

        /// <summary>
        /// Every spectral channel is real-valued, and its wavelengths come from GetWavelengthArray
        /// for the given channel type.
        /// </summary>
        protected SpectralResultChannelParameter CreateSpectralResultChannelParameter(string name, SpectralMeasurementChannelType channelType)
        {
            return new SpectralResultChannelParameter(name, ChannelType.Real, channelType)
            {
                Wavelengths = GetWavelengthArray(channelType)
            };
        }

        /// <summary>
        /// Adds source IDs to the channel in SpectrumSources order, then lets the channel take in
        /// the module parameter list together with the sources.
        /// </summary>
        private void UpdateSpectralResultChannelParameter(SpectralResultChannelParameter parameter, SpectrumSourceParameterList moduleParameterList)
        {
            foreach (ISpectrumSource ss in SpectrumSources)
            {
                // A bypass source is registered in every spectral channel, in addition to the sources
                // whose type matches the channel.
                if (ss.SpectralType.Equals(parameter.SpectralChannelType) || ss.SpectralType.Equals(SpectralMeasurementChannelType.Bypass))
                {
                    parameter.SpectrumSourceIds.Add(ss.UniqueID);
                }
            }
            parameter.UpdateModules(moduleParameterList, SpectrumSources);
        }

        #endregion
        #region set unit parameter

        /* WARNING 
         * --------
         * The method SetUnitParameter changes property values of a module. This will only generate an IPS module configuration message
         * if isInitialized is false at any time during its execution. If the module wants to send this configuration message while
         * its initialized then you need to override SetUnitParameter for your module and have it call base.SetUnitParameter.
         * It is very important that this overridden module calls base.SetUnitParameter and not directly the method SetUnitParameter of the data service
         * itself.
         */
        public void SetUnitParameter(UnitParameter unitParameter)
        {
            // wasLocked reports whether _connectionResetLockObject is now held. The finally block
            // exits that monitor only in that case, even when applying the parameters throws. The
            // reading lock is always taken after the connection-reset block, never before.
            bool wasLocked = BlockWhileConnectionReset();
            try
            { // lock setunitparameter and execute reading to avoid race condition
                lock (ExecuteReadingInternalLockObject)
                {
                    SetUnitParameterUnblocked(unitParameter);
                }
            }
            finally
            {
                if (wasLocked)
                {
                    Monitor.Exit(_connectionResetLockObject);
                }
            }
        }
        /// <summary>
        /// Takes no lock itself, so a caller that bypasses SetUnitParameter must provide its own
        /// locking. The null check, the source-ID check and the initialization check all run before
        /// any property is assigned, so a rejected parameter set changes nothing.
        /// </summary>
        public void SetUnitParameterUnblocked(UnitParameter unitParameter)
        {
            if (unitParameter == null)
            {
                throw new ArgumentNullException("unitParameter".Localize());
            }
            if (!unitParameter.SourceID.Equals(UniqueID))
            {
                throw new ArgumentException("Wrong parameter set.".Localize());
            }
            EnsureIsInitialized();
            bool useDoubleBeamIntegrationTime = this.IsSequentialDoubleBeamReflection()||this.IsSequentialDoubleBeamTransmission();
            // TriggerMode is applied for any UnitParameter; all other values are applied only when
            // the argument is a SpectralUnitParameter.
            TriggerMode = unitParameter.TriggerMode;
            if (unitParameter is SpectralUnitParameter spectralParameter)
            {
                DefaultMeasuringBeamState = spectralParameter.MeasuringBeamState;
                OperationBehaviour = spectralParameter.OperationBehaviour;
                RequestedCompensations = spectralParameter.Compensations;
                RequestedCompensationsForReferences = spectralParameter.CompensationsForReferences;
                ResultMode = spectralParameter.ResultMode;
                ResultModeForReferences = spectralParameter.ResultModeForReferences;
                // Negated again to match the inverted flag written in GetUnitParameter.
                IgnoresMinimumReferenceForNormalization = !spectralParameter.RequiresMinimumReferenceForNormalization;
                MeasurementDelayMs = spectralParameter.MeasurementDelayMs;
                StreamCycleCount = spectralParameter.StreamCycleCount;
                StreamIntervalMs = spectralParameter.StreamIntervalMs;
                AutomaticInternalReferenceMeasurement = spectralParameter.AutomaticInternalReferenceMeasurement;
                AutomaticExternalReferenceMeasurement = spectralParameter.AutomaticExternalReferenceMeasurement;
                ReferenceMeasurementMeasuringTimeMs = spectralParameter.ReferenceMeasurementMeasuringTimeMs;
                SampleMeasurementMeasuringTimeMs = spectralParameter.SampleMeasurementMeasuringTimeMs;
                SampleMeasurementIntegrationTimeFactors = spectralParameter.SampleMeasurementIntegrationTimeFactors?.ShallowCopy();
                SampleMeasurementUseManualIntegrationTime = spectralParameter.SampleMeasurementUseManualIntegrationTime;
                DetectWaveTrace = spectralParameter.DetectWaveTrace;
                this.CheckIntegAverageConsistency(spectralParameter, spectralParameter.OperationBehaviour == SpectralOperationBehavior.SingleBeam);
                // Each per-source array is applied only when its length equals the source count; a
                // null array counts as length 0. With 3 sources, a 3-element averages array is
                // applied element by element, while a 2-element one is ignored completely rather
                // than partly applied.
                int spectrumSourceCount = SpectrumSources.Count;
                for (int i = 0; i < spectrumSourceCount; i++)
                {
                    ISpectrumSource ss = SpectrumSources[i];
                    if ((spectralParameter.SampleMeasurementModuleIntegrationTimesMs?.Length ?? 0) == spectrumSourceCount)
                    {
                        ss.SampleMeasurementModuleIntegrationTimeMs = spectralParameter.SampleMeasurementModuleIntegrationTimesMs[i];
                    }
                    if ((spectralParameter.SampleMeasurementAverages?.Length ?? 0) == spectrumSourceCount)
                    {
                        ss.SampleMeasurementAverage = spectralParameter.SampleMeasurementAverages[i];
                    }
                    if ((spectralParameter.ReferenceMeasurementModuleIntegrationTimesMs?.Length ?? 0) == spectrumSourceCount)
                    {
                        ss.ReferenceMeasurementModuleIntegrationTimeMs = spectralParameter.ReferenceMeasurementModuleIntegrationTimesMs[i];
                    }
                    if ((spectralParameter.ReferenceMeasurementAverages?.Length ?? 0) == spectrumSourceCount)
                    {
                        ss.ReferenceMeasurementAverage = spectralParameter.ReferenceMeasurementAverages[i];
                    }
                    // ModuleParameters[i] is matched to SpectrumSources[i] by position, as
                    // GetUnitParameter produces them. After SetModuleParameter, the source's
                    // integration time and average are taken from the same entry.
                    if ((spectralParameter.ModuleParameters?.Count ?? 0) == spectrumSourceCount)
                    {
                        ss.SetModuleParameter(spectralParameter.ModuleParameters[i]);                                                
                        ss.IntegrationTimeMs = spectralParameter.ModuleParameters[i].IntegrationTime.Value;
                        ss.Average = spectralParameter.ModuleParameters[i].Average.Value;
                    }
                }
                // The refresh-time overrides are set after all per-source values, and the
                // reference verification update comes last.
                MaxRefreshTimeInSecondsForExternalReferenceOverride = spectralParameter.MaxRefreshTimeInSecondsForExternalReferenceOverride;
                MaxRefreshTimeInSecondsForInternalReferenceOverride = spectralParameter.MaxRefreshTimeInSecondsForInternalReferenceOverride;
                UpdateReferenceVerificationParameter(_compensationInfo.ReferenceVerification);
            }
        }
        #endregion

        #region start/stop measurements

        /// <summary>
        /// All checks and the start run under _startStopLockObject, so a concurrent stop waits
        /// until the start has finished signalling. A busy worker or a running reading throws
        /// before any state is changed.
        /// </summary>
        private void DoStartReading(ReadMode readMode)
        {
            lock (_startStopLockObject)
            { 
                EnsureIsInitialized(readMode == ReadMode.Stream ? "Read" : "StartReading");
                if (IsBwBusy())
                {
                    throw new DataServiceException(UniqueID, "Measurement in progress (DoStartReading: Background worker is busy)".Localize(), Name);
                }
                if (IsReading)
                {
                    throw new DataServiceException(UniqueID, "Measurement in progress (DoStartReading: IsReading returned true)".Localize(), Name);
                }
                // Streaming is rejected for shared modules only when it is hardware accelerated; a
                // shared module in software stream mode or in Read mode passes.
                if (HasSharedModule && readMode == ReadMode.Stream && IsStreamModeAcceleratedByHardware)
                {
                    throw new NotSupportedException("Streaming mode not supported (shared component(s))".Localize());
                }
                // The cancellation flag set by a previous DoStopReading is cleared before the new
                // run, so the new run is not cancelled at once.
                _cancellationPendingFlag.Reset();
                // Parameters are applied before ReadMode is set and before any worker starts.
                ApplyParameter();
                ActionGroupsAbortFlag = false;
                ReadMode = readMode;
                if (readMode == ReadMode.Stream)
                {
                    // A new worker is created for every stream start and receives the read mode as
                    // its argument.
                    _readBw = new BackgroundWorker();
                    _readBw.DoWork += BwThreadRunner;
                    _readBw.WorkerSupportsCancellation = true;
                    _readBw.RunWorkerAsync(ReadMode.Stream);
                    // Blocks the caller, still holding _startStopLockObject, until _readingRunning
                    // is signalled.
                    _readingRunning.WaitOne();
                }
                else
                { //SystemMode.Read
                    // In Read mode no worker is started, and _readingRunning is signalled
                    // directly.
                    _readingRunning.Set();
                }
            }
        }

        private void DoStopReading()
        {
            bool needsWaitingForBackgroundWorker;
            lock (_startStopLockObject)
            {
                // Whether a worker must be waited for is decided inside the lock, but the waits
                // below run after the lock has been released.
                needsWaitingForBackgroundWorker = IsBwBusy();
                if (needsWaitingForBackgroundWorker)
                {
                    _readBw.CancelAsync();
                }
                _cancellationPendingFlag.Set();
                ActionGroupsAbortFlag = true;
            }
            if (needsWaitingForBackgroundWorker)
            {
                // Each time _readingRunning is signalled within 5 ms,
                // SubscriptionMessageReceivedEvent is set again. The loop ends on the first 5 ms
                // wait in which _readingRunning is not signalled.
                while (_readingRunning.WaitOne(5))
                {//we might be in a deadlock if we wait for the _readingRunning-CV only. Therefore we split the loop into 5ms intervals and always trigger the SubscriptionMessageReceivedEvent
                    SubscriptionMessageReceivedEvent.Set();
                }
                // Polls the worker every 10 ms. If it is still busy after StopReadingTimeout
                // milliseconds, a TimeoutException is thrown, and the source aborts below are then
                // not reached.
                Stopwatch cancelTimeout = new Stopwatch(); cancelTimeout.Start();
                while (IsBwBusy())//wait until background worker has truly ended
                {
                    if (cancelTimeout.ElapsedMilliseconds > StopReadingTimeout)
                    {
                        throw new TimeoutException("The background worker did not cancel within the allowed timeout of ".Localize() + StopReadingTimeout + "ms.");
                    }
                    Thread.Sleep(10);
                }
                cancelTimeout.Stop();
            }
            // Every source that implements IActionCommand is aborted, whether or not a worker was
            // running.
            foreach (IActionCommand sourceCommand in SpectrumSources.OfType<IActionCommand>())
            {
                sourceCommand.Abort();
            }
        }

        #endregion

        #region swivel in reset/out
        /// <summary>
        /// Runs between resetting the results and starting the measurement. A null scan throws
        /// before the swivel is moved.
        /// </summary>
        protected virtual void BetweenResetResultsAndStartMeasurement(ChannelScan allRequestedResults, ActionPosition currentActionPosition)
        {
            if (allRequestedResults == null)
            {
                throw new DataServiceException(UniqueID, "internal error BetweenResetResultsAndStartMeasurement".Localize(), Name);
            }
            SwivelStart();
        }
        /// <summary>
        /// Numerical results are appended before the swivel is reset, and they are appended even
        /// when the unit has no swivels.
        /// </summary>
        protected virtual void BetweenEndMeasurementAndAddResults(ChannelScan allRequestedResults, ActionPosition currentActionPosition)
        {
            if (allRequestedResults == null)
            {
                throw new DataServiceException(UniqueID, "internal error BetweenEndMeasurementAndAddResults".Localize(), Name);
            }
            if (AdditionalNumericalResultProvider != null)
            {
                AdditionalNumericalResultProvider.AppendResultsForConfiguredNumericalChannels(allRequestedResults);
            }
            if (BlackSwivel == null && WhiteSwivel == null)
            {
                return;
            }
            //returning the swivels into a default state after all measurements are made
            //if the measurements should not be performed withe the swivel in a defined state then the defaultMeasuringBeamState should be set to MeasuringBeamState.unknown
            //black or white position only those two values are supported so default is white
            if (OperationBehaviour == SpectralOperationBehavior.DoubleBeamTransmission || OperationBehaviour == SpectralOperationBehavior.DoubleBeamReflection)
            {
                // With DefaultMeasuringBeamState Unknown, the swivel stays where the measurement
                // left it.
                if (DefaultMeasuringBeamState != MeasuringBeamState.Unknown)
                {
                    SwivelWhiteIn(false, false);
                }
            }
            else if (OperationBehaviour == SpectralOperationBehavior.SequentialDoubleBeam)
            {
                // Sequential double beam returns to black rather than white. Any other operation
                // behaviour leaves the swivels untouched.
                if (DefaultMeasuringBeamState != MeasuringBeamState.Unknown)
                {
                    SwivelBlackIn(false, false);
                }
            }
        }

        #endregion

        #region ignore flags
        /// <summary>
        /// The three ignore flags are plain wrappers around their backing fields.
        /// </summary>
        public bool IgnoreT { get => _ignoreT; set => _ignoreT = value; }
        public bool IgnoreR { get => _ignoreR; set => _ignoreR = value; }
        public bool IgnoreBypass { get => _ignoreBypass; set => _ignoreBypass = value; }

        /// <summary>
        /// For each of transmission and reflection, the flag becomes true when the unit has sources
        /// of that type but none of them is in the list. A type with no sources keeps its previous
        /// flag, and IgnoreBypass is never changed here. For example, with sources T1, T2 and R1
        /// and the list {T2}, IgnoreT becomes false and IgnoreR becomes true.
        /// </summary>
        public void SetIgnoreFlags(List<Guid> listSsGuidsToMeasure)
        {
            bool hasT = false;
            bool hasR = false;
            bool ignoreT = true;
            bool ignoreR = true;
            foreach (ISpectrumSource ss in SpectrumSources)
            {
                switch (ss.SpectralType)
                {
                    case SpectralMeasurementChannelType.Transmission:
                        hasT = true;
                        if (listSsGuidsToMeasure.Contains(ss.UniqueID)) { ignoreT = false; }
                        break;
                    case SpectralMeasurementChannelType.Reflection:
                        hasR = true;
                        if (listSsGuidsToMeasure.Contains(ss.UniqueID)) { ignoreR = false; }
                        break;
                }
            }
            if (hasT) { IgnoreT = ignoreT; }
            if (hasR) { IgnoreR = ignoreR; }
        }

        #endregion

        // special version for QuickReferenceMeasurement for sources from warehouse (file technology). Sets internal references manually.
        public ChannelScan UpdateReferences(List<Spectrum> spectra)
        {
            // There must be exactly one list entry per source, matched by index to
            // SpectrumSources. Null entries are allowed, but the list itself may not be null.
            if (spectra == null || spectra.Count != SpectrumSources.Count)
            {
                throw new ProgrammableChannelException(UniqueID, String.Format("Invalid reference arguments"), Name);
            }
            ChannelScan channelScan = new ChannelScan(UniqueID, Name);
            // The check, the assignment of results and the compensation all run under
            // _referenceCheckLock.
            lock(_referenceCheckLock)
            {
                // The reference behaviour is taken from index 0 only. If spectra[0] is null, it
                // stays SingleBeam, and every non-null spectrum must then be single beam or the
                // call throws.
                SpectralOperationBehavior operationBehaviour = SpectralOperationBehavior.SingleBeam;
                for (int i = 0; i < spectra.Count; i++)
                {
                    if (spectra[i] != null) // sometimes a spectrum source is missing in the list (e.g. in Dust Subtraction use case, because doesn't have reference)
                    {
                        SpectrumInformation extendedInfo = spectra[i].ExtendedInfo;
                        if (extendedInfo == null)
                        {
                            throw new ProgrammableChannelException(UniqueID, String.Format("Missing extended spectrum info"), Name);
                        }
                        if (i == 0)
                        {
                            operationBehaviour = extendedInfo.OperationBehaviour;
                        }
                        // Only the first module information entry is checked; First throws if the
                        // list is empty.
                        ModuleInformation release = extendedInfo.ListMetaInfoModule.First<ModuleInformation>();
                        // Rejects an average of 0, a non-positive integration time, or a behaviour
                        // that differs from the first spectrum's.
                        if (release.Average == 0 || release.IntegTimeMs <= 0.0 || extendedInfo.OperationBehaviour != operationBehaviour)
                        {
                            throw new ProgrammableChannelException(UniqueID, String.Format("Invalid extended spectrum info"), Name);
                        }
                        // The spectrum replaces this source's Result. A source whose entry is null
                        // keeps its previous Result for the compensation below.
                        SpectralSpectrumSource spectralSpectrumSource = this.SpectrumSources[i] as SpectralSpectrumSource;
                        spectralSpectrumSource.Result = new SpectralChannelData(spectralSpectrumSource.UniqueID, spectralSpectrumSource.Name, spectra[i]);
                    }
                }
                ModuleCompensationFlags usedCompensation;
                ModuleResultFlags resultSteps;
                // Compensation fills the scan and reports the compensation and result steps it
                // used; these drive the normalization decision.
                SpectralOperationBehavior usedOperation = CompensateSpectrumSourcesAndAddResults(channelScan, out usedCompensation, out resultSteps);
                // The used compensation may be changed by reference before it is tested, so
                // merging and normalization run only if the Normalized flag is still set.
                CheckRequestedCompensationsConsistencyForNormalization(ref usedCompensation);
                if (usedCompensation.HasFlag(ModuleCompensationFlags.Normalized))
                {
                    MergeSpectrumSourcesAndAddResults(channelScan, usedOperation, usedCompensation, resultSteps);
                    NormalizeAndAddResults(channelScan, usedOperation, usedCompensation, resultSteps);
                }
            }
            // The returned scan holds only the results added by the compensation, merge and
            // normalization calls above.
            return channelScan;
        }
    }
}
#pragma warning restore 1591 //Disable missing XML comment warning for the whole file
