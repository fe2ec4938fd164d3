/*
 * Runs automatic integration time determination for spectral measurement units, checks whether
 * units can be referenced automatically, raises lamp warnings, and stores reference results in
 * history. DetermineIntegrationTime takes BusyLock, marks the operation started and derives a
 * target signal level and tolerance from the unit's warning limits. It then calls
 * ExecuteIntegrationTimeDetermination, which pushes the unit parameters, processes each channel
 * type in the fixed order External, Internal, Ambient, and pops the parameters again in a finally
 * block. The lamp warning methods share suppression sets, so each key is warned at most once, and
 * all runs share CurrentCancellationTokenSource, which Cancel and the dialog wait can trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Extensions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using CALREFEN.Toolkit.Extensions;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Service class responsible for referencing <see cref="ISpectralMeasurementUnit"/>.
    /// </summary>
    public partial class ReferencingService : InitializableBase, IReferencingService
    {
        #region Methods

        /// <summary>
        /// Builds the behaviour list by testing each flag set in referenceMeasurementType on its
        /// own and looking up the stored measurement by unit name. A flag adds nothing when the
        /// unit has no stored internal or external measurement, or when that measurement's result
        /// map lacks the type, so a unit that has not been referenced yet gets an empty list.
        /// </summary>
        public List<SpectralOperationBehavior> GetOperationBehaviorsForReferenceMeasurementType(
            ISpectralMeasurementUnit spectralMeasurementUnit, ReferenceMeasurementType referenceMeasurementType)
        {
            var ret = new List<SpectralOperationBehavior>();
            IInternalReferenceMeasurement intRef;
            // WhiteInternal is the only type read from InternalReferenceMeasurements; both
            // external types are read from ExternalReferenceMeasurements.
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.WhiteInternal) &&
                InternalReferenceMeasurements.TryGetValue(spectralMeasurementUnit.Name, out intRef) &&
                intRef.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.WhiteInternal))
            {
                ret.AddRange(intRef.ReferenceResultMap[ReferenceMeasurementType.WhiteInternal].GetSpectralOperationBehaviours());
            }

            // extRef is shared by the two external checks, and the second TryGetValue assigns it
            // again before it is used.
            IExternalReferenceMeasurement extRef;
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.WhiteExternal) &&
                ExternalReferenceMeasurements.TryGetValue(spectralMeasurementUnit.Name, out extRef) &&
                extRef.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.WhiteExternal))
            {
                ret.AddRange(extRef.ReferenceResultMap[ReferenceMeasurementType.WhiteExternal].GetSpectralOperationBehaviours());
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.DarkExternal) &&
                ExternalReferenceMeasurements.TryGetValue(spectralMeasurementUnit.Name, out extRef) &&
                extRef.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.DarkExternal))
            {
                ret.AddRange(extRef.ReferenceResultMap[ReferenceMeasurementType.DarkExternal].GetSpectralOperationBehaviours());
            }

            // Combined flags can yield the same behaviour from several results. For example, if
            // WhiteExternal and DarkExternal both report MeasureContinuous, Distinct keeps a
            // single entry.
            return ret.Distinct().ToList();
        }

        /// <summary>
        ///     Blocks the current thread up until the reference procedure is finished.
        ///     The thread can only continue after the predefined timeout has expired
        ///     or the process has been completely stopped through code or user interaction.
        /// </summary>
        /// <param name="timeoutMs">Time in ms to wait for the process to be completed, after
        /// this duration the thread may continue.</param>
        public bool WaitUntilOperationCompleted(int timeoutMs)
        {
            // Holding StartStopSync during the wait blocks any other code that locks StartStopSync
            // for up to timeoutMs. The result is true when OperationComplete was signalled in time
            // and false on timeout.
            lock (StartStopSync)
            {
                return OperationComplete.WaitOne(timeoutMs);
            }
        }

        public void Cancel()
        {
            // Does nothing when no token source exists. Cancellation is cooperative: it takes
            // effect at the next ThrowIfCancellationRequested in the running operation or in a
            // wait that observes the token.
            this.CurrentCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Convenience overload that runs with Normal context flags.
        /// </summary>
        public void DetermineIntegrationTime(string measurementUnitName,
            bool resetIntegrationTimes)
        {
            DetermineIntegrationTime(measurementUnitName, resetIntegrationTimes, ReferencingServiceExecutionContextFlags.Normal);
        }

        /// <summary>
        /// Exceptions are captured instead of rethrown, so callers learn the outcome only through
        /// AutoIntegrationTimeFinished. That event carries the exception, and its results are null
        /// when the run failed before producing any.
        /// </summary>
        public void DetermineIntegrationTime(string measurementUnitName,
            bool resetIntegrationTimes, ReferencingServiceExecutionContextFlags contextFlags)
        {
            IList<AutoIntegrationTimeAtomicResult> results = null;
            Exception exception = null;

            // BusyLock serializes whole runs. EnsureNotWorkingAndInitialized then rejects a call
            // when another operation is already active.
            lock (BusyLock)
            {
                try
                {
                    EnsureNotWorkingAndInitialized();
                    StartOperation();
                    // A valid name whose unit is not spectral returns early. The finally block
                    // still ends the operation and raises the finished event, with null results
                    // and no exception.
                    var spectralMeasurementUnit = EnsureMeasurementUnitNameValid(measurementUnitName) as ISpectralMeasurementUnit;
                    if (spectralMeasurementUnit == null)
                    {
                        return;
                    }
                    EnsureMeasurementUnitReady(spectralMeasurementUnit);
                    // The target level is the midpoint of the warning band, expressed as a
                    // fraction. For example, a maximum of 90 and a minimum of 50 give (90 + 50) /
                    // 200 = 0.70.
                    double optimalLevelPercent = (spectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent +
                                                  spectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
                    // The tolerance is half the band's width as a fraction. With the same limits,
                    // (90 - 50) / 200 = 0.20, so any level from 0.50 to 0.90 is accepted.
                    double tolerancePercent = (spectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent -
                                               spectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
                    // Passes a multiple of -1.0 and a 20-second timeout, processes every channel
                    // type (Both) with antiSol on, and discards the modified flag. The token comes
                    // from the source created for this operation.
                    results = ExecuteIntegrationTimeDetermination(spectralMeasurementUnit, optimalLevelPercent, tolerancePercent,
                        -1.0, 20, contextFlags, CurrentCancellationTokenSource.Token, resetIntegrationTimes,
                        out bool _, SpectralMeasurementChannelType.Both, true);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                finally
                {
                    // Runs on every path, including the early return and any exception, and before
                    // subscribers are notified.
                    EndOperation();
                    // A failing subscriber is only logged, so a handler error cannot escape the
                    // finally block and replace the real outcome.
                    try
                    {
                        this.AutoIntegrationTimeFinished?.Invoke(this,
                            new AutoIntegrationTimeFinishedEventArgs(measurementUnitName, exception)
                            { Results = results?.ToArray() });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(this.Name, $"Error invoking \"{nameof(AutoIntegrationTimeFinished)}\": {ex.GetBaseException().Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Checks that all references are valid and units are compensated.
        /// </summary>
        protected virtual bool CheckIfAllReferencesAreValid()
        {
            // The && short-circuits, so resistance units are only checked when every spectral unit
            // passed.
            return CheckIfAllSpectralReferencesAreValid(this.MeasurementUnits.OfType<ISpectralMeasurementUnit>().ToList())
                   && CheckIfAllResistanceReferencesAreValid(this.MeasurementUnits.OfType<IResistanceMeasurementUnit>().ToList());
        }

        /// <summary>
        /// Checks configured Spectral References are valid and the measurement units are compensated.
        /// </summary>
        protected virtual bool CheckIfAllSpectralReferencesAreValid(List<ISpectralMeasurementUnit> spectralMeasurementUnits)
        {
            // A unit fails as soon as CheckNormalizationCanBeDone adds any behaviour it cannot
            // perform for the unit's RequestedCompensations. The first failing unit ends the loop,
            // and an empty unit list counts as valid.
            foreach (var unit in spectralMeasurementUnits)
            {
                var cannotdo = new List<SpectralOperationBehavior>();
                unit.CheckNormalizationCanBeDone(cannotdo, unit.RequestedCompensations);
                if (cannotdo.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks configured Resistance References are valid.
        /// </summary>
        protected virtual bool CheckIfAllResistanceReferencesAreValid(List<IResistanceMeasurementUnit> resistanceMeasurementUnits)
        {
            // The base class accepts every resistance unit; derived services override this to add
            // real checks.
            return true;
        }

        /// <summary>
        /// The base class reports no automatic referencing capability for resistance units; derived
        /// services decide otherwise.
        /// </summary>
        protected virtual bool CheckResistanceMeasurementUnitForAutoreferencingCapabilites(
            IResistanceMeasurementUnit rmu, ReferenceMeasurementType referenceMeasurementType,
            ReferencingServiceExecutionContextFlags normal)
        {
            return false;
        }

        /// <summary>
        ///     Checks whether the measurement unit satisfies a certain set of referencing capabilities.
        /// </summary>
        /// <param name="smu">The spectral measurement unit in question.</param>
        /// <returns>Flag indicating whether the given referencing capabilities are fulfilled by the given unit.</returns>
        private bool CheckSpectralMeasurementUnitForAutoReferencingCapabilities(
            ISpectralMeasurementUnit smu, ReferenceMeasurementType referenceMeasurementType,
            ReferencingServiceExecutionContextFlags contextFlags)
        {
            // For WhiteExternal, each behaviour that needs an automatic action must be backed by
            // the unit: DetermineIntegrationTime needs the auto-maximum check and
            // MeasureContinuousWithDark needs the auto-dark check. With no stored external
            // measurement the list is empty and this part passes.
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.WhiteExternal))
            {
                var ops = GetOperationBehaviorsForReferenceMeasurementType(smu
                    , ReferenceMeasurementType.WhiteExternal);

                // Check auto internal/external measurement capabilities
                if (ops.Contains(SpectralOperationBehavior.DetermineIntegrationTime) &&
                    !CheckSpectralMeasurementUnitAutoMaximum(smu))
                {
                    return false;
                }

                if (ops.Contains(SpectralOperationBehavior.MeasureContinuousWithDark) &&
                    !CheckSpectralMeasurementUnitAutoDark(smu))
                {
                    return false;
                }
            }

            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.DarkExternal))
            {
                var ops = GetOperationBehaviorsForReferenceMeasurementType(smu
                    , ReferenceMeasurementType.DarkExternal);

                // Check auto internal/external measurement capabilities
                if (ops.Contains(SpectralOperationBehavior.MeasureContinuous) &&
                    !CheckSpectralMeasurementUnitAutoMinimum(smu) ||
                    contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.Manual))
                {
                    return false;
                }

                if (ops.Contains(SpectralOperationBehavior.MeasureContinuousWithDark) &&
                    !CheckSpectralMeasurementUnitAutoDark(smu) ||
                    contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.Manual))
                {
                    return false;
                }
            }

            // Unlike the external checks, WhiteInternal also fails when ops is empty, meaning no
            // stored internal white result exists. It also fails in a Manual context or when
            // auto-dark is missing for MeasureContinuousWithDark.
            if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.WhiteInternal))
            {
                var ops = GetOperationBehaviorsForReferenceMeasurementType(smu
                    , ReferenceMeasurementType.WhiteInternal);

                // Check auto internal/internal measurement capabilities
                if (ops.Contains(SpectralOperationBehavior.MeasureContinuousWithDark) &&
                    !CheckSpectralMeasurementUnitAutoDark(smu) ||
                    contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.Manual) ||
                    !ops.Any())
                {
                    return false;
                }
            }

            // Reached when no requested flag failed; a type with none of the three flags therefore
            // returns true.
            return true;
        }

        #region Auto Service Handling / Check Methods

        /// <summary>
        /// Checks that the maximum signal level can be automatically referenced via shutter or integration time.
        /// </summary>
        /// <param name="smu">Spectral Measurement Unit.</param>
        /// <returns>true if conditions for maximum reference measurement are met.</returns>
        protected virtual bool CheckSpectralMeasurementUnitAutoMaximum(ISpectralMeasurementUnit smu)
        {
            // The base check maps directly to the unit's AutoWhiteReference setting; overrides can
            // add device conditions.
            return smu.AutoWhiteReference;
        }

        /// <summary>
        /// Checks that the minimum signal level can be automatically referenced via switching off the light source.
        /// </summary>
        /// <param name="smu">Spectral Measurement Unit.</param>
        /// <returns>true if conditions for minimum reference measurement are met.</returns>
        protected virtual bool CheckSpectralMeasurementUnitAutoMinimum(ISpectralMeasurementUnit smu)
        {
            // The base check maps directly to the unit's AutoBlackReference setting.
            return smu.AutoBlackReference;
        }

        /// <summary>
        /// Checks that reference with dark reference can be done via shutter.
        /// </summary>
        /// <param name="smu">Spectral Measurement Unit.</param>
        /// <returns>true if conditions for reference with dark reference measurement are met.</returns>
        protected virtual bool CheckSpectralMeasurementUnitAutoDark(ISpectralMeasurementUnit smu)
        {
            // The base check maps directly to the unit's AutoDarkReference setting.
            return smu.AutoDarkReference;
        }

        #endregion Auto Service Handling / Check Methods

        /// <summary>
        ///     Handles warnings about lamp current and temperature.
        ///     Different measurement units can simply block or compensate for the lack
        ///     of signal due to underpowered lamps. Since this class does not always know about
        ///     the different behaviours of the measurement units at this level, it's inheritors
        ///     have to implement what to do in such situations.
        /// </summary>
        /// <param name="measurementUnit">Driver in question providing lamp information.</param>
        /// <param name="lastLampStatus">Current (and last read) lamp status.</param>
        /// <returns>Flag indicating the original result of the operation.</returns>
        protected virtual bool InvokeLampCurrentWarningEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            // Returns true only when a new current warning was raised. OutOfErrorRange and all
            // other states neither warn nor record the key, so a later OutOfWarningRange reading
            // for the same key can still warn.
            string newMessage = null;
            var ret = false;
            // The key combines unit name and lamp profile, so switching to another profile can
            // warn again for the same unit.
            string supressId = GetLampWarnSupressionId(measurementUnit.Name, lastLampStatus.ProfileName);
            string muName = measurementUnit.Name;
            // The suppression ID is recorded with the warning, so each unit and lamp profile gets
            // at most one lamp current warning per service lifetime.
            if (
                !_lampCurrentSuppressError.Contains(supressId)
                )
            {
                switch (lastLampStatus.LampElectricCurrentState)
                {
                    case LampElectricCurrentState.OutOfWarningRange:
                        _lampCurrentSuppressError.Add(supressId);
                        // The spare-lamp wording is chosen when the unit is a
                        // SpectralMeasurementUnitBase with a non-empty current device profile. Any
                        // other unit type, or an empty profile, gets the NO_SPARE text.
                        if (!string.IsNullOrEmpty((measurementUnit as SpectralMeasurementUnitBase)?.GetCurrentDeviceProfile()))
                            newMessage = new LocalizableText("WRN_LAMP_CURRENT_DRAIN_TOO_LOW {0}", muName);
                        else
                            newMessage = new LocalizableText("WRN_LAMP_CURRENT_DRAIN_TOO_LOW_NO_SPARE {0}", muName);
                        ret = true;
                        break;
                    case LampElectricCurrentState.OutOfErrorRange:
                        break;
                }
            }

            // newMessage is only set inside the suppression branch, so an already suppressed key
            // never reaches InvokeSystemEvent.
            if (newMessage != null)
            {
                InvokeSystemEvent(new SystemEvent(newMessage, LogLevel.Warning, this.Name)
                { NeedsAcknowledge = true });
            }
            return ret;
        }

        /// <summary>
        ///     Handles warnings about lamp temperature.
        /// </summary>
        /// <param name="measurementUnit">Driver in question providing lamp information.</param>
        /// <param name="lastLampStatus">Current (and last read) lamp status.</param>
        protected virtual bool InvokeLampTemperatureWarningEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            // Uses its own suppression set, separate from the error set. The same unit and profile
            // can therefore get one temperature warning and, later, one temperature error.
            string supressId = GetLampWarnSupressionId(measurementUnit.Name, lastLampStatus.ProfileName);
            if (
                lastLampStatus.LampTemperatureState == LampTemperatureState.OutOfWarningRange &&
                !_lampTemperatureSuppressWarning.Contains(supressId))
            {
                _lampTemperatureSuppressWarning.Add(supressId);

                string newMessage = new LocalizableText("WRN_LAMP_TEMPERATURE_HIGH {0}", measurementUnit.Name);
                InvokeSystemEvent(new SystemEvent(newMessage, LogLevel.Warning, this.Name)
                { NeedsAcknowledge = true });
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Handles errors about lamp temperature.
        /// </summary>
        /// <param name="measurementUnit">Driver in question providing lamp information.</param>
        /// <param name="lastLampStatus">Current (and last read) lamp status.</param>
        protected virtual bool InvokeLampTemperatureErrorEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            // Mirrors the temperature warning logic, but fires only on OutOfErrorRange, raises the
            // event at Error level and records the key in the error set.
            string supressId = GetLampWarnSupressionId(measurementUnit.Name, lastLampStatus.ProfileName);
            if (
                lastLampStatus.LampTemperatureState == LampTemperatureState.OutOfErrorRange &&
                !this._lampTemperatureSuppressError.Contains(supressId))
            {
                _lampTemperatureSuppressError.Add(supressId);

                string newMessage = new LocalizableText("ERR_LAMP_TEMPERATURE_TOO_HIGH {0}", measurementUnit.Name);
                InvokeSystemEvent(new SystemEvent(newMessage, LogLevel.Error, this.Name)
                { NeedsAcknowledge = true });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generates an internal ID to be used when suppressing lamp warnings.
        /// It goes something like:
        /// MeasurementUnitName + LampProfileName = SupressionID.
        /// The name of the MeasurementUnit can't be changed, so this can be identified
        /// in between sessions.
        /// </summary>
        private static string GetLampWarnSupressionId(string measurementUnitName, string profileName)
        {
            // Plain concatenation without a separator: unit "Probe1" with profile "Default" gives
            // "Probe1Default", and a null profile leaves just the unit name.
            return measurementUnitName + profileName;
        }

        /// <summary>
        ///     Handles warnings about lamp lifetime.
        /// </summary>
        /// <param name="measurementUnit">Driver in question providing lamp information.</param>
        /// <param name="lastLampStatus">Current (and last read) lamp status.</param>
        protected virtual void InvokeLampLifeTimeWarningEvent(ISpectralMeasurementUnit measurementUnit, LampInformation lastLampStatus)
        {
            // Keyed by the lamp's unique ID rather than unit and profile; the ID is added only once
            // a warning is raised, so a lamp seen Ok first is still warned later.
            if (this.LampLifeTimeWarningsInvoked.Contains(lastLampStatus.ComposableUniqueId))
            {
                // A lamp that has already been warned about is never warned again, even if its
                // state later moves from WarningLifeTime to LifetimeExceeded.
                return;
            }

            string message = null;
            // Ok and any state not listed leave message null, so no event is raised and nothing is
            // recorded.
            switch (lastLampStatus.LampLifetimeState)
            {
                case LampLifetimeState.Ok:
                    break;
                case LampLifetimeState.WarningLifeTime:
                    message = new LocalizableText("WRN_CHANGE_LAMP {0}", measurementUnit.Name);
                    break;
                case LampLifetimeState.LifetimeExceeded:
                    // Uses the same device-profile test as the current warning to choose between
                    // the spare and no-spare wording.
                    if (!string.IsNullOrEmpty((measurementUnit as SpectralMeasurementUnitBase)?.GetCurrentDeviceProfile()))
                        message = new LocalizableText("WRN_LAMP_LIFETIME_EXPIRED {0}", measurementUnit.Name);
                    else
                        message = new LocalizableText("WRN_LAMP_LIFETIME_EXPIRED_NO_SPARE {0}", measurementUnit.Name);
                    break;
            }

            if (message != null)
            {
                InvokeSystemEvent(new SystemEvent(message, LogLevel.Warning, this.Name)
                { NeedsAcknowledge = true });
                // The ID is recorded only after the event has been raised.
                this.LampLifeTimeWarningsInvoked.Add(lastLampStatus.ComposableUniqueId);
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        ///     Disposes the referencing service.
        /// </summary>
        public void Dispose()
        {
            // Disposal only delegates to DeInit of the base class; nothing else is released here.
            base.DeInit();
        }
        #endregion
        #region Integration Time Method

        /// <summary>
        /// Runs the whole determination under the unit's SyncRoot lock. Before the first channel it
        /// pushes the unit parameters and calls the general before-hook. For each selected channel
        /// it then runs the device determination and collects one result per module of that
        /// channel. Afterwards it aligns linked modules, writes the parameters back to the unit
        /// and, in finally, runs the after-hook and pops the parameters. Any exception, including
        /// cancellation, propagates to the caller.
        /// </summary>
        protected List<AutoIntegrationTimeAtomicResult> ExecuteIntegrationTimeDetermination(
            ISpectralMeasurementUnit measurementUnit, double optimalLevelPercent, double tolerancePercent,
            double integrationTimeMultiple, long timeoutSeconds,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken token, bool resetIntegrationTime,
            out bool isModified, SpectralMeasurementChannelType channelType, bool antiSol)
        {
            // Reaching SyncRoot requires a SpectralMeasurementUnitBase; any other
            // ISpectralMeasurementUnit implementation throws InvalidCastException here.
            object syncObj = ((SpectralMeasurementUnitBase)measurementUnit).SyncRoot;
            var askForProbe = contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe);
            lock (syncObj)
            {
                // Assigned first because it is an out parameter. Each channel's
                // DetermineIntegrationTime overwrites it, so on return it reflects the last
                // channel processed.
                isModified = false;
                if (measurementUnit == null)
                {
                    return null;
                }
                var atomicResults = new List<AutoIntegrationTimeAtomicResult>();

                // Collects the distinct channel types of the unit's spectrum sources and puts them
                // in the fixed processing order.
                var orderedSpectralTypes = GetOrderedSpectralTypesForIntegrationTimeDetermination(
                    measurementUnit.SpectrumSources.Select(sp => sp.SpectralType).Distinct().ToArray());

                // The outer finally pairs PopUnitParameter with the push above, so parameters are
                // restored even when a channel fails or the run is cancelled.
                try
                {
                    // push configured parameters to the measurement unit
                    PushUnitParameter(measurementUnit);
                    // The general hook runs once before any channel; the channel-specific hook
                    // runs inside the loop.
                    ActionBeforeIntegrationTimeDetermination(measurementUnit, contextFlags, token);
                    foreach (var spectralMeasurementChannelType in orderedSpectralTypes)
                    {
                        // A specific channelType restricts the run to that type, while Both
                        // processes every type the unit has. If the unit lacks the requested type,
                        // no channel runs and the result list stays empty.
                        if (channelType != SpectralMeasurementChannelType.Both &&
                            spectralMeasurementChannelType != channelType)
                        {
                            continue;
                        }

                        // Checked before the handler is installed, so a cancelled run leaves no
                        // subscription behind.
                        token.ThrowIfCancellationRequested();

                        // install event handlers for visualization
                        MeasurementUnitDataEvent dataReadHandler = (sender, data) =>
                        {
                            // Forwards every scan read during the determination to
                            // AutoIntegrationTimeUpdate subscribers, for live display.
                            InvokeAutoIntegrationTimeUpdate(data);
                        };

                        try
                        {
                            // Subscribed inside try, so the finally block removes the same
                            // delegate instance even when the determination throws.
                            measurementUnit.DataReadEvent += dataReadHandler;
                            // set Acquisition parameter
                            measurementUnit.TriggerMode = TriggerMode.Internal;
                            // Internal triggering and current-value reads are set before the
                            // determination call that uses them.
                            measurementUnit.ReadMode = ReadMode.CurrentValue;

                            ActionBeforeIntegrationTimeDetermination(measurementUnit, spectralMeasurementChannelType,
                                contextFlags, token);

                            token.ThrowIfCancellationRequested();

                            // Execute integration time determination method, this
                            // usually changes integration time settings of the driver
                            Logger.Information(
                                measurementUnit.Name,
                                $"Adjusting integration time in referencing service for {measurementUnit.Name} ({spectralMeasurementChannelType})...",
                                false);

                            // ignoreSignalLevel is true, so codes -2 (too much energy) and -3
                            // (insufficient energy) are accepted and their integration times kept.
                            // Codes -4 and -5 throw and abort the whole run.
                            ThrowIfError(measurementUnit.DetermineIntegrationTime(spectralMeasurementChannelType, optimalLevelPercent, tolerancePercent
                                , integrationTimeMultiple, timeoutSeconds, out isModified, antiSol, askForProbe), true);

                            // Reads back the parameters the device just applied and adds one
                            // result per module of the current channel type, carrying its
                            // integration time and spectral range.
                            var muParams = measurementUnit.GetUnitParameter().ToSpectralUnitParameter();

                            // read back integration times applied for external and internal types
                            atomicResults.AddRange(
                                muParams.ModuleParameters.Where(mp => mp.ModuleType == spectralMeasurementChannelType)
                                    .Select(sp => new AutoIntegrationTimeAtomicResult()
                                    {
                                        ChannelType = spectralMeasurementChannelType,
                                        IntegrationTimeMs = sp.IntegrationTime.Value,
                                        Range = sp.SpectralRange
                                    }));

                            // Receives the cumulative list, so on the second channel the hook sees
                            // the first channel's results again.
                            ProcessIntegrationTimeDeterminationResults(atomicResults);
                        }
                        finally
                        {
                            // Cleanup runs even after an error.
                            measurementUnit.DataReadEvent -= dataReadHandler;

                            try
                            {
                                // A failure to stop reading is only logged, so the channel's
                                // after-hook still runs.
                                measurementUnit.StopReading();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(this.Name, $"Error stopping reading: {ex.Message}");
                            }

                            // The channel-specific after-hook runs on every path of the iteration.
                            ActionAfterIntegrationTimeDetermination(measurementUnit, spectralMeasurementChannelType,
                                contextFlags);
                        }
                    }

                    // Reads fresh parameters after all channels so that the linked-module
                    // adjustment works on the final values.
                    var unitParams = measurementUnit.GetUnitParameter().ToSpectralUnitParameter();

                    if (channelType == SpectralMeasurementChannelType.Both)
                    {
                        // Dependent modules are only realigned when every channel type was
                        // processed.
                        unitParams.AdjustIntegrationTimesOfDependentModules();
                    }

                    // pull RequestedIntegrationtimes from all modules to the atomic result
                    foreach (var baseModuleParameter in unitParams.ModuleParameters)
                    {
                        // For each linked spectrum source, the result with the same channel type
                        // and range takes the linked module's integration time. Links without a
                        // matching result are skipped, so results report the times in effect after
                        // adjustment.
                        foreach (var linked in baseModuleParameter.LinkedSpectrumSources)
                        {
                            var linkedBase = unitParams.ModuleParameters[linked];
                            var atomicResult =
                                atomicResults.FirstOrDefault(ar => ar.ChannelType == linkedBase.ModuleType &&
                                                                   ar.Range == linkedBase.SpectralRange);
                            if (atomicResult == null) continue;

                            atomicResult.IntegrationTimeMs = linkedBase.IntegrationTime.Value;
                        }
                    }

                    // The adjusted parameters are written to the unit before the finally block
                    // runs the after-hook and PopUnitParameter.
                    measurementUnit.SetUnitParameter(unitParams);
                }
                finally
                {
                    ActionAfterIntegrationTimeDetermination(measurementUnit, contextFlags, token);
                    // resetIntegrationTime and antiSol are passed on, so the pop decides whether
                    // the new integration times survive the restore.
                    PopUnitParameter(measurementUnit, resetIntegrationTime, antiSol);
                }

                // Only reached when no exception was thrown; the list is empty when no channel
                // type was processed.
                return atomicResults;
            }
        }

        /// <summary>
        /// Returns the types in the order External, Internal, Ambient, whatever the input order.
        /// Any other value is dropped, and duplicates in the input still give one entry each. For
        /// example, [Ambient, External] becomes [External, Ambient].
        /// </summary>
        private static SpectralMeasurementChannelType[] GetOrderedSpectralTypesForIntegrationTimeDetermination(SpectralMeasurementChannelType[] spectralTypes)
        {
            var ret = new List<SpectralMeasurementChannelType>();
            if (spectralTypes.Contains(SpectralMeasurementChannelType.External))
            {
                ret.Add(SpectralMeasurementChannelType.External);
            }

            if (spectralTypes.Contains(SpectralMeasurementChannelType.Internal))
            {
                ret.Add(SpectralMeasurementChannelType.Internal);
            }

            if (spectralTypes.Contains(SpectralMeasurementChannelType.Ambient))
            {
                ret.Add(SpectralMeasurementChannelType.Ambient);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Empty hook that derived services override to prepare the unit before any channel is
        /// processed.
        /// </summary>
        protected virtual void ActionBeforeIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {

        }

        /// <summary>
        /// Empty hook that runs once in the outer finally, after all channels or after a failure.
        /// </summary>
        protected virtual void ActionAfterIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {

        }

        /// <summary>See <see cref="AutoIntegrationTimeAtomicResult"/>></summary>
        protected virtual void ProcessIntegrationTimeDeterminationResults(List<AutoIntegrationTimeAtomicResult> result)
        {

        }

        /// <summary>
        /// This invokes the event <see cref="AutoIntegrationTimeUpdate"/> with the data of all spectra its passed.
        /// </summary>
        private void InvokeAutoIntegrationTimeUpdate(ChannelScan data)
        {
            // Returns early when there are no subscribers, so the scan data is not enumerated
            // needlessly.
            if (this.AutoIntegrationTimeUpdate == null) return;
            // Raises one update per spectral channel in the scan, each tagged with the service's
            // Name rather than the unit's.
            foreach (var spectrum in data.GetSpectralChannelDataArray().Select(scans => scans.Data))
            {
                AutoIntegrationTimeUpdate?.Invoke(this,
                    new AutoIntegrationTimeUpdateEventArgs(spectrum, Name));
            }
        }

        /// <summary>
        /// Code 0 returns normally. -2 and -3 return when ignoreSignalLevel is set and throw
        /// otherwise, while -4 and -5 always throw. Any other code returns without an exception.
        /// </summary>
        protected static void ThrowIfError(int integrationDeterminationResultCode, bool ignoreSignalLevel)
        {
            switch (integrationDeterminationResultCode)
            {
                case 0:
                    return;
                case -2: // Too much energy
                    if (ignoreSignalLevel) return;
                    throw new InvalidOperationException("Could not determine integration time: Too much energy!");
                case -3: // Insufficient energy
                    if (ignoreSignalLevel) return;
                    throw new InvalidOperationException("Could not determine integration time: Insufficient energy!");
                case -4:
                    throw new InvalidOperationException("Could not determine integration time: Signal not stable!");
                case -5:
                    throw new InvalidOperationException("Could not determine integration time: Timeout!");
            }
        }
        #endregion

        /// <summary>
        /// Save the given Reference to history, doesn't matter if it was accepted or rejected.
        /// </summary>
        protected void AddReferenceMeasurementToHistory(ReferenceMeasurementResultBase referenceMeasurementResult)
        {
            // Nothing is stored when there is no history service or the result is not spectral. A
            // result with Used false is also skipped unless SaveRejectedReferences is set.
            if (this.ReferenceHistoryService == null) return;
            if (!(referenceMeasurementResult is SpectralReferenceMeasurementResult)) return;
            if (!this.SaveRejectedReferences && !referenceMeasurementResult.Used) return;
            try
            {
                // StoreReferences is read inside the try, so any history failure is logged and
                // never interrupts referencing.
                if (this.ReferenceHistoryService.StoreReferences)
                {
                    ReferenceHistoryService.AddToHistory(referenceMeasurementResult);
                }
            }
            catch (Exception e)
            {
                Logger.Error(this.Name, $"Error saving reference measurement in history: {e.Message}");
            }
        }

        #region Wait For Input Methods
        /// <summary>
        /// Returns immediately without waiting when no InputManager is set. Otherwise it blocks
        /// until the user answers the transmission dialog, the timeout expires or the token is
        /// cancelled.
        /// </summary>
        protected virtual void WaitForTransmissionWhiteOnIntegrationTimeDetermination(List<ISpectralMeasurementUnit> measurementUnits, ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if (this.InputManager == null) return;
            cancellationToken.ThrowIfCancellationRequested();
            // The dialog content is built from the given units, and the wait is bounded by
            // UserInteractionTimeout.
            var response = this.InputManager.RequestAndWaitForResponse(
                new DialogRequest(this.Name, new LocalizableText("TITLE_INTEGRATION_TIME_DETERMINATION_TRANSMISSION")
                    , DialogReferenceConditionProvider.GetTransmissionReferenceRequest(measurementUnits), InputRequestScope.Public)
                , this.UserInteractionTimeout, cancellationToken);
            // A null response is treated as a user-input timeout and aborts with an exception.
            if (response == null)
            {
                throw new ApplicationException("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
            }
            // A user cancel does not throw here; it cancels the shared token source, and the
            // running operation stops at its next cancellation check.
            if (response.IsCancelled)
            {
                this.CurrentCancellationTokenSource.Cancel();
            }
        }
        #endregion
    }
}
