using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CALREFEN.Attributes;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Composition;
using CALREFEN.Configuration;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Toolkit;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// A class to enable comfort referencing to an measurement stack
    /// </summary>
    public partial class ReferencingService : InitializableBase, IReferencingService
    {
        /// <summary>
        /// Helper methods to wait for the reflection white reference measurement determination
        /// </summary>
        /// <param name="measurementUnits">The units to determine reference for</param>
        /// <param name="contextFlags">Extended context</param>
        /// <param name="cancellationToken">CancelationToken for the operation</param>
        protected virtual void WaitForReflectionWhiteOnIntegrationTimeDetermination(List<ISpectralMeasurementUnit> measurementUnits,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            // Without an input manager, no dialog is shown and the measurement proceeds without
            // operator confirmation.
            if (InputManager == null)
                return;

            cancellationToken.ThrowIfCancellationRequested();

            // Check, if caller wants a probe or a white reference
            LocalizableText title;
            LocalizableText message;
            if (contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe))
            {
                // In probe mode, the unit names are listed one per line in the message.
                var unitNames = String.Join(Environment.NewLine, measurementUnits.Select(m => m.Name));
                title = new LocalizableText("TITLE_INTEGRATION_TIME_DETERMINATION_PROBE");
                message = new LocalizableText("MESSAGE_INETGRATION_TIME_PROBE {0}", unitNames);
            }
            else
            {
                title = new LocalizableText("TITLE_INTEGRATION_TIME_DETERMINATION_REFLECTION");
                message = DialogReferenceConditionProvider
                      .GetReflectionReferenceRequest(measurementUnits, true);
            }
            // Ask user
            var response = this.InputManager.RequestAndWaitForResponse(
                new DialogRequest(Name, title, message, InputRequestScope.Interactive),
                this.UserInteractionTimeout, cancellationToken);

            // A null response is treated as a user-input timeout and aborts with an exception. A
            // cancelled dialog instead cancels the whole running operation through the service's
            // token source.
            if (response == null)
                throw new ApplicationException((string)"REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());

            if (response.IsCancelled)
                this.CurrentCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Helper methods to wait for black reference
        /// </summary>
        /// <param name="measurementUnits">The units to determine black for</param>
        /// <param name="contextFlags">Extended context</param>
        /// <param name="cancellationToken">CancelationToken for the operation</param>
        protected virtual void WaitForBlack(List<ISpectralMeasurementUnit> measurementUnits,
            ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
        {
            if (InputManager == null)
                return;

            cancellationToken.ThrowIfCancellationRequested();

            var response = this.InputManager.RequestAndWaitForResponse(
                new DialogRequest(Name,
                    new LocalizableText("TITLE_REFERENCE_BLACK_MANUAL"),
                    DialogReferenceConditionProvider
                        .GetReflectionReferenceRequest(measurementUnits, false), InputRequestScope.Interactive),
                this.UserInteractionTimeout, cancellationToken);

            // The timeout and cancel handling is the same as in the white reference prompt: null
            // throws, and a cancelled dialog cancels the current operation.
            if (response == null)
                throw new ApplicationException((string)"REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());

            if (response.IsCancelled)
                this.CurrentCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Helper method to trigger a reference measurement
        /// </summary>
        [Obsolete("In der Form obsolet, muss für Traverse in irgendeiner Form wieder gangbar gemacht werden")]
        protected virtual void BeforeBeginningReferenceMeasurement(IEnumerable<IMeasurementUnit> measurementUnits,
            ReferenceMeasurementType referenceMeasurementType, CancellationToken token, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        /// <summary>
        /// Adds the first reference measurement of the new values to the old values
        /// or replaces an existing entry of the same type.
        /// </summary>
        /// <param name="oldValue">The reference measurements to update</param>
        /// <param name="newValue">The reference measurements holding the new entry</param>
        /// <returns>The updated reference measurements</returns>
        protected static ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> AddOrUpdateReferenceMeasurement(
            ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> oldValue,
            ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase> newValue)
        {
            // Only the first key of newValue is used; further entries are ignored. An empty
            // dictionary throws InvalidOperationException.
            var referenceType = newValue.Keys.First();
            var refMeas = newValue[referenceType];

            // The existing entry of that type is overwritten. The same dictionary instance is
            // modified in place and returned.
            oldValue.AddOrUpdate(referenceType, refMeas, (key, oValue) => refMeas);

            return oldValue;
        }


        /// <summary>
        /// Reads the specified measurement unit
        /// </summary>
        /// <param name="measurementUnit">Measurement unit</param>
        /// <returns>The measured channel</returns>
        protected virtual ChannelScan ReadSpectralMeasurementUnit(ISpectralMeasurementUnit measurementUnit)
        {
            return measurementUnit.Read();
        }

        /// <summary>
        /// Gets the default reference check interval in ms. May be overridden for individual implementations of IReferencingService.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetDefaultReferenceCheckIntervalMs()
        {
            return 60000; // every 60s
        }

        /// <summary>
        /// If set to a value greater equals zero (0), the tasks will be restarted in the specified interval. 
        /// In this interval the implemented cyclic activities are perfomed.
        /// If set to -1, the task wont be started at all.
        /// </summary>
        public int CyclicReferenceCheckIntervalMs
        {
            get { return _cyclicReferenceCheckIntervalMs; }
            set
            {
                // Setting the same value again is a no-op, so it does not restart the task. The
                // comparison is against the clamped field, so setting 1000 twice restarts each
                // time because the field holds 2500.
                if (value != _cyclicReferenceCheckIntervalMs)
                {
                    SetCyclicReferenceCheckIntervalMs(value);
                }
            }
        }

        private void SetCyclicReferenceCheckIntervalMs(int value)
        {
            lock (this)
            {
                if (CyclicReferenceCheckTask != null)
                {
                    // No new reference-check task is started here; only the stored interval
                    // changes.
                    this.CyclicReferenceCheckTaskCancellationTokenSource.Cancel();
                }

                this._cyclicReferenceCheckIntervalMs = value;

                // -1 means disabled: the old task has been cancelled above and none is started, so
                // the field keeps -1.
                if (_cyclicReferenceCheckIntervalMs == -1)
                {
                    return;
                }

                // Values other than -1 are clamped to 10 s .. 1 h. For example, 0 becomes 10000
                // and 7200000 becomes 3600000. Negative values other than -1 are clamped to 10000
                // rather than disabling the check.
                _cyclicReferenceCheckIntervalMs = Math.Max(_cyclicReferenceCheckIntervalMs, 10000);
                _cyclicReferenceCheckIntervalMs = Math.Min(_cyclicReferenceCheckIntervalMs, 3600000);
            }
        }

        /// <summary>
        /// Called when [cyclic reference check finished].
        /// </summary>
        protected virtual void OnCyclicReferenceCheckFinished()
        {
            Logger.Trace(Name, "Finished cylcic reference check...");
        }

        /// <summary>
        /// Gets the default lamp check interval ms. May be overridden for individual implementations of IReferencingService.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetDefaultLampCheckIntervalMs()
        {
            return 2500; // every 2.5 s
        }

        /// <summary>
        /// If set to a value greater equals 2500, the tasks will be restarted in the specified interval. 
        /// In this interval the implemented cyclic lampcheck is perfomed.
        /// If set to -1, the task wont be started at all.
        /// </summary>
        public int CyclicLampCheckIntervalMs
        {
            get { return _cyclicLampCheckIntervalMs; }
            set
            {
                if (value != _cyclicLampCheckIntervalMs)
                {
                    SetCyclicLampCheckIntervalMs(value);
                }
            }
        }

        private void SetCyclicLampCheckIntervalMs(int value)
        {
            lock (this)
            {
                if (CyclicLampCheckTask != null)
                {
                    this.CyclicLampCheckTaskCancellationTokenSource.Cancel();
                }

                this._cyclicLampCheckIntervalMs = value;

                if (_cyclicLampCheckIntervalMs == -1)
                {
                    return;
                }

                // Clamped to 2.5 s .. 1 h. For example, 1000 becomes 2500. Only -1 skips the task;
                // any other value, including 0 or negative numbers, starts one.
                _cyclicLampCheckIntervalMs = Math.Max(_cyclicLampCheckIntervalMs, 2500);
                _cyclicLampCheckIntervalMs = Math.Min(_cyclicLampCheckIntervalMs, 3600000);

                this.CyclicLampCheckTaskCancellationTokenSource = new CancellationTokenSource();
                // The task reads the interval field on every loop turn, so a later clamp takes
                // effect after the current wait ends. The token source is created before StartNew
                // so the lambda and the scheduler share the same token.
                this.CyclicLampCheckTask = Task.Factory.StartNew(() => CyclicLampCheckTaskProc(this.CyclicLampCheckTaskCancellationTokenSource.Token), this.CyclicLampCheckTaskCancellationTokenSource.Token);
            }
        }

        private void CyclicLampCheckTaskProc(CancellationToken cancellationToken)
        {
            do
            {
                // This lock is shared with the temperature task so lamp reads and temperature
                // refreshes never run at the same time. A long check therefore delays the other
                // task.
                lock (this.BackgroundTaskAntiStressLock)
                {
                    this.CheckLampStates();
                    this.OnCyclicLampCheckFinished();
                }
            }
            while (!cancellationToken.WaitHandle.WaitOne(this._cyclicLampCheckIntervalMs));
        }

        private void CheckLampStates()
        {
            var exceptions = new List<Exception>();
            foreach (var unit in MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                try
                {
                    // The lock on CurrentLampStatus guards against OnCyclicLampCheckFinished
                    // enumerating the same dictionaries while they change. Note that `continue`
                    // inside the lock still releases it.
                    lock (CurrentLampStatus)
                    {
                        if (!unit.IsInitialized)
                            continue;

                        // Get lamp status for this unit
                        var lampInformation = LampInformation.GetLampInformation(unit);

                        // Create new entry if this measurements unit is not found
                        if (!CurrentLampStatus.ContainsKey(unit.Name))
                            CurrentLampStatus[unit.Name] =
                                new Dictionary<Guid, Queue<LampInformation>>();

                        // Save lamp status for this unit
                        var measurementUnitInformation = CurrentLampStatus[unit.Name];
                        foreach (var lampInformationEntry in lampInformation)
                        {
                            if (!measurementUnitInformation.ContainsKey(lampInformationEntry.ComposableUniqueId))
                                measurementUnitInformation.Add(lampInformationEntry.ComposableUniqueId,
                                    new Queue<LampInformation>());

                            var queue = measurementUnitInformation[lampInformationEntry.ComposableUniqueId];
                            queue.Enqueue(lampInformationEntry);
                            // The history per lamp is capped at 1500 entries, the oldest dropped
                            // first. At the default 2.5 s interval, this covers about 62 minutes.
                            if (queue.Count > 1500)
                                queue.Dequeue();
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failing unit is collected and logged after the loop, so one faulty unit
                    // does not stop the others from being checked.
                    exceptions.Add(e);
                    continue;
                }
            }

            // Log all collected exceptions
            foreach (var e in exceptions)
                Logger.Error(Name, "Error while updating lamp states: " + e.Message);
        }

        /// <summary>
        /// Called after the state of all lamps has been read.
        /// </summary>
        protected virtual void OnCyclicLampCheckFinished()
        {
            lock (CurrentLampStatus)
            {
                foreach (var measurementUnitName in CurrentLampStatus.Keys)
                {
                    foreach (var composableId in CurrentLampStatus[measurementUnitName].Keys)
                    {
                        const int noOfMessages = 3;
                        // Reverse() yields the newest entries first, so these are the last three
                        // readings, and First() is the most recent one.
                        var lampInfos = CurrentLampStatus[measurementUnitName][composableId]?.Reverse().Take(noOfMessages)
                            .ToArray();
                        // A warning needs three consecutive bad readings. Lamps with fewer than
                        // three entries are skipped, which also keeps a single spike from raising
                        // an event.
                        if (lampInfos == null || lampInfos.Length < noOfMessages)
                            continue;

                        // The cast yields null if the resolved unit is not an
                        // ISpectralMeasurementUnit, and null is then passed on to the event
                        // methods.
                        var lamp = this.EnsureMeasurementUnitNameValid(measurementUnitName) as ISpectralMeasurementUnit;
                        //LampLifetimeStates
                        if (lampInfos.All(i => i.LampLifetimeState != LampLifetimeState.Ok))
                            InvokeLampLifeTimeWarningEvent(lamp, lampInfos.First());

                        //LampElectricCurrentStates
                        if (lampInfos.All(i => i.LampElectricCurrentState == LampElectricCurrentState.TooLow || i.LampElectricCurrentState == LampElectricCurrentState.TooHigh))
                            InvokeLampCurrentWarningEvent(lamp, lampInfos.First());

                        //LampTemperatureStates
                        if (lampInfos.All(i => i.LampTemperatureState == LampTemperatureState.Error))
                        {
                            InvokeLampTemperatureErrorEvent(lamp, lampInfos.First());
                        }
                        else if (lampInfos.All(i => i.LampTemperatureState == LampTemperatureState.Warning))
                        {
                            InvokeLampTemperatureWarningEvent(lamp, lampInfos.First());
                        }
                        else
                        {
                            // Anything other than three matching readings clears the temperature
                            // state, including a single Ok among them.
                            ResetLampTemperatureInformation(lamp); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default temperature update in ms.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetDefaultTemperatureUpdateIntervalMs()
        {
            return 20000; // every 20 s
        }

        /// <summary>
        /// If set to a value greater equals 2500, the corresponding task will restart in the specified interval. 
        /// This must be done because the cyclic temperature update causes the device to reinitiate Noise Algorithms.
        /// If set to -1, the task wont be started at all.
        /// </summary>
        public int CyclicTemperatureUpdateIntervalMs
        {
            get { return _cyclicTemperatureUpdateIntervalMs; }
            set
            {
                if (value == _cyclicTemperatureUpdateIntervalMs)
                {
                    return;
                }

                lock (this)
                {
                    if (CyclicTemperatureUpdateTask != null)
                    {
                        this.CyclicTemperatureUpdateTaskCancellationTokenSource.Cancel();
                    }

                    this._cyclicTemperatureUpdateIntervalMs = value;

                    if (_cyclicTemperatureUpdateIntervalMs == -1)
                    {
                        return;
                    }

                    // The same clamp to 2.5 s .. 1 h applies as for lamps, and -1 above disables
                    // the task. Unlike the other setters, the equality check is done before taking
                    // the lock.
                    _cyclicTemperatureUpdateIntervalMs = Math.Max(_cyclicTemperatureUpdateIntervalMs, 2500);
                    _cyclicTemperatureUpdateIntervalMs = Math.Min(_cyclicTemperatureUpdateIntervalMs, 3600000);

                    this.CyclicTemperatureUpdateTaskCancellationTokenSource = new CancellationTokenSource();
                    this.CyclicTemperatureUpdateTask = Task.Factory.StartNew(() => CyclicTemperatureUpdateTaskProc(this.CyclicTemperatureUpdateTaskCancellationTokenSource.Token), this.CyclicTemperatureUpdateTaskCancellationTokenSource.Token);
                }
            }
        }

        private void CyclicTemperatureUpdateTaskProc(CancellationToken cancellationToken)
        {
            do
            {
                lock (this.BackgroundTaskAntiStressLock)
                {
                    this.UpdateTemperatures();
                    this.OnCyclicTemperatureUpdateFinished();
                }
            }
            while (!cancellationToken.WaitHandle.WaitOne(this._cyclicTemperatureUpdateIntervalMs));
        }

        /// <summary>
        /// Updates the temperatures.
        /// </summary>
        public void UpdateTemperatures()
        {
            var exceptions = new List<Exception>();
            foreach (var unit in MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                try
                {
                    if (!unit.IsInitialized)
                        continue;

                    // Only units that verify delta temperature are refreshed; the others are
                    // skipped without error.
                    if (!unit.VerifyDeltaTemperature)
                        continue;                              

                    // Update temperatures of all spec components in the unit to ensure that the ref. verification 
                    // has the latest temperatures (if set up)
                    unit.RefreshTemperatures();
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                    continue;
                }
            }

            // Log all collected exceptions
            foreach (var e in exceptions)
                Logger.Error(Name, "Error while updating temperatures: " + e.Message);
        }

        /// <summary>
        /// Called after the temperature update has finished.
        /// </summary>
        protected virtual void OnCyclicTemperatureUpdateFinished()
        {
        }

        /// <summary>
        /// Determines if the UnableToMeasureReferenceSystem event may be invoked for the specified unit.
        /// The notifications are regulated by MissingReferenceWarningIntervalMinutes.
        /// </summary>
        /// <param name="measurementUnitName">Name of measurement unit</param>
        /// <returns>true, if the event being invoked is not suppressed</returns>
        protected bool CanInvokeUnableToMeasureReferenceSystemEvent(string measurementUnitName)
        {
            // Add key to dictionary if missing
            if (!ReferenceNeededLastNotification.ContainsKey(measurementUnitName))
                ReferenceNeededLastNotification.Add(measurementUnitName, new Dictionary<ReferenceMeasurementType, DateTime>());

            // Notification is combination of measurementUnitName and type of notification
            if (!ReferenceNeededLastNotification[measurementUnitName].ContainsKey(ReferenceMeasurementType.Unspecified))
                ReferenceNeededLastNotification[measurementUnitName].Add(ReferenceMeasurementType.Unspecified,
                     DateTime.MinValue);

            // If the last was invoked too recently, cancel. The missing 250ms addition is for inconsistency reasons
            if (ReferenceNeededLastNotification[measurementUnitName][ReferenceMeasurementType.Unspecified]
                + TimeSpan.FromMinutes(MissingReferenceWarningIntervalMinutes) + TimeSpan.FromMilliseconds(250) > DateTime.UtcNow)
                return false;

            // This only checks; the timestamp is never updated here. Callers must call
            // SupressUnableToMeasureReferenceSystemEvent, or every call will pass.
            return true;
        }

        /// <summary>
        /// Suppresses the UnableToMeasureReferenceSystem event for the specified unit
        /// </summary>
        /// <param name="measurementUnitName">Name of measurement unit</param>
        /// <param name="timestamp">The timestamp that should be set to suppress the event for the next time</param>
        protected void SupressUnableToMeasureReferenceSystemEvent(string measurementUnitName, DateTime timestamp)
        {
            // This only writes when Can… has created the entries first. For an unknown unit name,
            // the call does nothing.
            if (ReferenceNeededLastNotification.ContainsKey(measurementUnitName)
                && ReferenceNeededLastNotification[measurementUnitName].ContainsKey(ReferenceMeasurementType.Unspecified))
                ReferenceNeededLastNotification[measurementUnitName][ReferenceMeasurementType.Unspecified] = timestamp;
        }

        /// <summary>
        /// Invokes the system event for a too old reference of the specified unit, if not suppressed by the warning interval
        /// </summary>
        /// <param name="measurementUnitName">Name of measurement unit</param>
        /// <param name="referenceMeasurementType">Type of the missing reference</param>
        /// <returns>true, if the event was not suppressed</returns>
        protected virtual bool InvokeUnableToMeasureReferenceSystemEvent(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            // The throttle is per unit, not per reference type, so an external warning also delays
            // an internal one for the same unit.
            if (!CanInvokeUnableToMeasureReferenceSystemEvent(measurementUnitName))
                return false;

            if (referenceMeasurementType == ReferenceMeasurementType.ExternalTransmission
                || referenceMeasurementType == ReferenceMeasurementType.ExternalReflection
                || referenceMeasurementType == ReferenceMeasurementType.ExternalToHostSystem)
            {
                InvokeSystemEvent(new SystemEvent(new LocalizableText("WRN_EXTERNAL_REFERENCE_TOO_OLD {0}", measurementUnitName)) { NeedsAcknowledge = true });
            }
            if (referenceMeasurementType == ReferenceMeasurementType.InternalRefresh)
            {
                InvokeSystemEvent(new SystemEvent(new LocalizableText("WRN_INTERNAL_REFERENCE_TOO_OLD {0}", measurementUnitName)) { NeedsAcknowledge = true });
            }
            // Returns true even when the type raised no event, for example Unspecified, as long as
            // the throttle allowed it.
            return true;
        }

        /// <summary>
        /// Called when external reference needs to be measured.
        /// </summary>
        /// <returns></returns>
        protected virtual bool OnExternalReferenceMeasurementRequired(string measurementUnitName)
        {
            return false;
        }

        /// <summary>
        /// Called when internal reference needs to be measured.
        /// </summary>
        /// <returns></returns>
        protected virtual bool OnInternalReferenceMeasurementRequired(string measurementUnitName)
        {
            return false;
        }
        /// <summary>
        /// Get unique reference results key
        /// </summary>
        /// <param name="measurementUnitName"></param>
        /// <param name="referenceMeasurementType"></param>
        /// <param name="spectralMeasurementChannelType"></param>
        /// <param name="spectralRange"></param>
        /// <returns></returns>
        protected string GetReferenceResultKey(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, 
            SpectralMeasurementChannelType spectralMeasurementChannelType,
            SpectralOperationBehavior spectralOperationBehavior, SpectralRange spectralRange)
        {
            // With interlinked spectra, the range is left out, so all ranges of one unit, type,
            // channel and behavior share a single key and overwrite each other.
            if (CreateInterlinkedReferenceSpectra)
            {
                return $"{measurementUnitName}_{referenceMeasurementType}_{spectralMeasurementChannelType}_{spectralOperationBehavior}";
            }
            else
                return $"{measurementUnitName}_{referenceMeasurementType}_{spectralMeasurementChannelType}_{spectralOperationBehavior}_{spectralRange}";
        }

        /// <summary>
        /// Gets the user readable name for a reference measurement combination
        /// </summary>
        /// <param name="measurementUnitName"></param>
        /// <param name="referenceMeasurementType"></param>
        /// <param name="spectralOperationBehavior"></param>
        /// <param name="spectralMeasurementChannelType"></param>
        /// <param name="spectralRange"></param>
        /// <returns></returns>
        protected virtual LocalizableText GetLocalizableReferenceResultName(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType,
            SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralRange spectralRange)
        {
            LocalizableText specOperationBehaviour = new LocalizableText(false, " {0}", SpectralOperationBehaviorExceptions.GetLocalizedBehaviorString(spectralOperationBehavior, spectralMeasurementChannelType));
            LocalizableText localizedChannelType = new LocalizableText(false, " {0}", GetLocalizedChannelTypeString(spectralMeasurementChannelType));
            object localizedRange = new LocalizableText(false, " [{0}]", EnumDescriptionReflector.GetDescription(spectralRange, true).ToLocalizableText());
            object localizedReferenceMeasurementTypeSuffix = GetLocalizedReferenceMeasurementTypeSuffix(referenceMeasurementType, spectralOperationBehavior, spectralMeasurementChannelType);

            // An unspecified range adds no "[...]" suffix to the name.
            if (spectralRange == SpectralRange.UNSPECIFIED)
                localizedRange = "";

            // Example shape: "Unit1 - <behavior> Reflection (updated) [range]". Each part carries
            // its own leading space.
            return new LocalizableText(false, "{0} -{1}{2}{3}{4}", measurementUnitName, specOperationBehaviour, localizedChannelType, localizedReferenceMeasurementTypeSuffix, localizedRange);
        }

        /// <summary>
        /// Gets the localized reference measurement type suffix.
        /// </summary>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="spectralOperationBehavior">The spectral operation behavior.</param>
        /// <returns></returns>
        protected static object GetLocalizedReferenceMeasurementTypeSuffix(ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior spectralOperationBehavior, 
            SpectralMeasurementChannelType spectralChannelType)
        {
            if (referenceMeasurementType == ReferenceMeasurementType.InternalRefresh)
            {
                return new LocalizableText(false, " {0}", "(updated)".ToLocalizableText() );
            }
            if (referenceMeasurementType == ReferenceMeasurementType.ExternalToHostSystem)
            {
                // INTERNAL channels always get the black suffix for host-system references. Other
                // channels get it unless the behavior is JASCI or NelsonSiegel.
                if(spectralChannelType == SpectralMeasurementChannelType.INTERNAL)
                return new LocalizableText(false, " {0}", "(for Black)".ToLocalizableText());

                if (spectralOperationBehavior != SpectralOperationBehavior.JASCI && spectralOperationBehavior != SpectralOperationBehavior.NelsonSiegel)
                {
                    return new LocalizableText(false, " {0}", "(for Black)".ToLocalizableText());
                }
            }

            return "";
        }

        /// <summary>
        /// Gets the localized channel type string.
        /// </summary>
        /// <param name="spectralChannelType">Type of the spectral channel.</param>
        /// <returns></returns>
        protected static LocalizableText GetLocalizedChannelTypeString(SpectralMeasurementChannelType spectralChannelType)
        {
            switch(spectralChannelType)
            {
                case SpectralMeasurementChannelType.REFLECTION:
                    return "Reflection".ToLocalizableText();
                case SpectralMeasurementChannelType.TRANSMISSION:
                    return "Transmission".ToLocalizableText();
                case SpectralMeasurementChannelType.INTERNAL:
                    return "internal".ToLocalizableText();
                case SpectralMeasurementChannelType.Unspecified:
                    return "Unspecified".ToLocalizableText();
                default:
                    return EnumDescriptionReflector.GetDescription(spectralChannelType, true).ToLocalizableText();
            }
        }

        private static LocalizableText GetFlagDescription(SpectralStatusFlags flag, ISpectralMeasurementUnit unit)
        {
            LocalizableText text;

            var description = flag.ToDescription();
            switch (flag)
            {
                case SpectralStatusFlags.ReferenceMeasurementWasNeededInternal:
                case SpectralStatusFlags.ValidationOfImportedReferenceSpectrumFailedBecauseOfTimeLimit:
                    // The format arguments must match the placeholders in the flag's description
                    // text in count and order.
                    text = new LocalizableText(description, unit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference, unit.ReferenceVerification.KarenzTimeInSecondsForInternalReference);
                    break;
                case SpectralStatusFlags.ReferenceMeasurementWasNeededExternal:
                    text = new LocalizableText(description, unit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference, unit.ReferenceVerification.KarenzTimeInSecondsForExternalReference);
                    break;
                case SpectralStatusFlags.TimeOutDarklight:
                    var lamp = unit.FindChildComponentsOfTypeRecursive<SpectralContinuousLampBase>().FirstOrDefault();
                    // This assumes the unit contains a continuous lamp. If none is found,
                    // FirstOrDefault returns null and this line throws NullReferenceException.
                    text = new LocalizableText(description, lamp.LampSwitchExtendedDelay);
                    break;
                case SpectralStatusFlags.ReferenceVerificationCriticalNettoSignalAtMaxLevel:
                    text = new LocalizableText(description, unit.ReferenceVerification.CriticalNettoSignalAtMaxLevelPercent);
                    break;
                case SpectralStatusFlags.ReferenceVerificationCriticalNettoSignalInMaxLevelRange:
                    text = new LocalizableText(description, unit.ReferenceVerification.CriticalNettoSignalInInterpolRangeLevelPercent);
                    break;
                case SpectralStatusFlags.ReferenceVerificationCriticalBlackLevel:
                    text = new LocalizableText(description, unit.ReferenceVerification.CriticalBlackLevelPercent);
                    break;
                case SpectralStatusFlags.ReferenceVerificationCriticalDarkLevel:
                    text = new LocalizableText(description, unit.ReferenceVerification.CriticalDarkLevelPercent);
                    break;
                case SpectralStatusFlags.ReferenceVerificationWarningSignalLevelDifference:
                    text = new LocalizableText(description, unit.ReferenceVerification.WarningMaxSignalLevelPercent, unit.ReferenceVerification.WarningMinSignalLevelPercent);
                    break;
                case SpectralStatusFlags.ReferenceVerificationErrorSignalLevelDifference:
                    text = new LocalizableText(description, unit.ReferenceVerification.ErrorMaxSignalLevelPercent, unit.ReferenceVerification.ErrorMinSignalLevelPercent);
                    break;
                case SpectralStatusFlags.ReferenceVerificationBadTemperatures:
                    text = new LocalizableText(description, unit.ReferenceVerification.DeltaTemperatureInGrad);
                    break;
                case SpectralStatusFlags.ExternalReferenceMeasurementUnitDistanceWarning:
                    text = new LocalizableText(description, unit.ReferenceVerification.AllowedMinDistanceMm, unit.ReferenceVerification.AllowedMaxDistanceMm);
                    break;
                case SpectralStatusFlags.ReferenceVerificationCriticalIntegrationTime:
                    text = new LocalizableText(description, unit.ReferenceVerification.CriticalIntegrationTime);
                    break;
                default:
                    text = description.ToLocalizableText();
                    break;
            }

            return text;
        }
    }
}
