/*
 * Loads stored spectral references onto measurement units, keeps a per-unit cache of references
 * keyed by reference type, and decides whether units need a reference or hold unsafe or invalid
 * ones. LoadLastValidReference takes references from the history service, caches every spectral
 * one, and passes the newest to LoadReference. LoadReference checks the unit and compares module
 * serials before it applies the raw data, caches the reference and raises an update event.
 * Suppression expiry times live in SuppressReferenceNeededUntil under a lock, and the resistance
 * check reads them through IsSuppressed. The remaining members are overridable hooks around
 * integration time determination, restoring of pushed unit parameters, guards that throw on
 * unready state, and event firing that logs failures instead of propagating them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Interfaces.Fiber;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.ExternalModules;
using CALREFEN.Driver.Interfaces.Composables;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Toolkit.Extensions;

namespace CALREFEN.Toolkit.Process.Referencing
{
	public partial class ReferencingService : InitializableBase, IReferencingService
	{
		/// <summary>
		/// Records, per unit and reference type, the time until which "reference needed" is
		/// suppressed; a later call for the same pair overwrites the earlier time.
		/// </summary>
		protected void SuppressReferenceNeeded(string measurementUnitName, DateTime until, ReferenceMeasurementType referenceMeasurementType)
		{
			// The existence check and the insert of the inner dictionary must happen together, or
			// two threads could each create an inner dictionary and one unit's entries would be
			// lost.
			lock (SuppressReferenceNeededUntil)
			{
				if (!SuppressReferenceNeededUntil.ContainsKey(measurementUnitName))
				{
					SuppressReferenceNeededUntil[measurementUnitName] = new Dictionary<ReferenceMeasurementType, DateTime?>();
				}

				SuppressReferenceNeededUntil[measurementUnitName][referenceMeasurementType] = until;
			}
		}

		/// <summary>
		/// Only the AbsoluteZero flag is considered; for any other type the result is false.
		/// Example: LastZeroMeasurement 10:00 UTC and MaxRefreshTimeInSecondsForExternalReference
		/// 3600 give true from just after 11:00, unless suppressed.
		/// </summary>
		protected bool CheckIfResistanceMeasurementUnitNeedsReferenceMeasurement(IResistanceMeasurementUnit rmu, ReferenceMeasurementType referenceMeasurementType)
		{
			var now = DateTime.UtcNow;

			// Check if an external reference is used
			var needsExternalReference = referenceMeasurementType.HasFlag(ReferenceMeasurementType.AbsoluteZero);
			// The comparison is strict, so at exactly the refresh deadline no measurement is due
			// yet; LastZeroMeasurement is compared against UtcNow.
			if (needsExternalReference && now > rmu.LastZeroMeasurement.AddSeconds(rmu.MaxRefreshTimeInSecondsForExternalReference))
			{
				return !IsSuppressed(rmu, now, referenceMeasurementType);
			}

			return false;
		}

        /// <param name="detailedReferenceFlags">Returns a value of 0 on success otherwise if either invalid or unsafe reference triggered</param>
		public static bool CheckUnsafeInvalidFlags(ISpectralMeasurementUnit smu, List<SpectralOperationBehavior> operationBehaviors, List<SpectralOperationBehavior> missingBehaviours, DateTime timeToCheckAsUtc, out DetailedReferenceStatusFlags detailedReferenceFlags)
		{
			// Returns true as soon as any missing, invalid, unsafe or out-of-range condition adds
			// a flag; ReferenceFlags starts at Ok.
			bool result = false;
			// The unsafe and invalid collections start null and are filled only through the out
			// arguments of the unit calls below.
			detailedReferenceFlags = new DetailedReferenceStatusFlags(ReferenceStatusFlags.Ok, null, null);

            // Catch missing references
            if ((missingBehaviours.Contains(SpectralOperationBehavior.Measure) && operationBehaviors.Contains(SpectralOperationBehavior.Measure)) ||
                (missingBehaviours.Contains(SpectralOperationBehavior.PlausibilityCheck) && operationBehaviors.Contains(SpectralOperationBehavior.PlausibilityCheck)))
            {
                // A missing reference only counts when the same behavior is also requested;
                // Measure and PlausibilityCheck both map to the missing transmission white flag.
                detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionMissingWhite;
                result = true;
			}

            // Fiber quality analysis needs both a dark and a white transmission reference, hence
            // the combined flag.
            if (missingBehaviours.Contains(SpectralOperationBehavior.FiberQualityAnalysis) && operationBehaviors.Contains(SpectralOperationBehavior.FiberQualityAnalysis))
            {
                detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionMissingDarkAndWhite;
                result = true;
            }

            // Reflection needs only a white reference.
            if (missingBehaviours.Contains(SpectralOperationBehavior.Reflection) && operationBehaviors.Contains(SpectralOperationBehavior.Reflection))
            {
                detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.ReflectionMissingWhite;
                result = true;
            }

            // Catch invalid or unsafe references (& exclude flags not set from the behaviors) 
            if (smu.CheckIfReferenceMeasurementIsUnsafeOrInvalid(operationBehaviors, missingBehaviours,
                    timeToCheckAsUtc, out detailedReferenceFlags.UnsafeFlags, out detailedReferenceFlags.InvalidFlags))
            {
                // One behavior can add both an invalid and an unsafe flag. Any behavior other than
                // Measure, PlausibilityCheck or Reflection falls to the dark-and-white
                // transmission flags.
                foreach (var referenceBehavior in operationBehaviors)
                {
                    if (detailedReferenceFlags.InvalidFlags.Contains(referenceBehavior))
                    {
                        if (referenceBehavior == SpectralOperationBehavior.Measure || referenceBehavior == SpectralOperationBehavior.PlausibilityCheck)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionInvalidWhite;
                        }
                        else if (referenceBehavior == SpectralOperationBehavior.Reflection)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.ReflectionInvalidWhite;
                        }
                        else
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionInvalidDarkAndWhite;
                        }

                        // Only invalid references add the aggregate Invalid flag; unsafe ones
                        // leave it unset.
                        detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.Invalid;
                        result = true;
                    }

                    if (detailedReferenceFlags.UnsafeFlags.Contains(referenceBehavior))
                    {
                        if (referenceBehavior == SpectralOperationBehavior.Measure || referenceBehavior == SpectralOperationBehavior.PlausibilityCheck)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionUnsafeWhite;
                        }
                        else if (referenceBehavior == SpectralOperationBehavior.Reflection)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.ReflectionUnsafeWhite;
                        }
                        else
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionUnsafeDarkAndWhite;
                        }

                        result = true;
                    }
                }
            }

            // Check for external references if we still have time range flags (possibly marked by the driver/unit)
            var behaviorsWithTimeRange = operationBehaviors.Where(opBeh => opBeh == SpectralOperationBehavior.Reflection ||
	            opBeh == SpectralOperationBehavior.FiberQualityAnalysis).ToList();
            // Only Reflection and FiberQualityAnalysis are passed. This call writes UnsafeFlags
            // through the same out field, replacing what the previous check stored there.
            if (smu.CheckExternalReferenceMeasurementRequiredBecauseTimestampIsTooOld(behaviorsWithTimeRange, timeToCheckAsUtc, out detailedReferenceFlags.UnsafeFlags))
            {
                foreach (var referenceBehavior in behaviorsWithTimeRange)
                {
                    // Only the TimestampOutOfRange bit matters here. The condition is then carried
                    // by ReferenceFlags, while ExternalReferenceRequired is removed from that
                    // behavior's unsafe entry.
                    if (detailedReferenceFlags.UnsafeFlags.Contains(referenceBehavior) &&
                        (detailedReferenceFlags.UnsafeFlags.GetFlagsForBehaviour(referenceBehavior) & SpectralStatusFlags.TimestampOutOfRange) > 0)
                    {
                        if (referenceBehavior == SpectralOperationBehavior.FiberQualityAnalysis)
                        {
                            detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.TransmissionReferenceTimestampOutOfRangeDarkAndWhite;
                        }
                        else if (referenceBehavior == SpectralOperationBehavior.Reflection)
                        {
                                detailedReferenceFlags.ReferenceFlags |= ReferenceStatusFlags.ReflectionReferenceTimestampOutOfRangeWhite;
                        }

                        // Clear unsafe flags
                        detailedReferenceFlags.UnsafeFlags[referenceBehavior].Value &= ~SpectralStatusFlags.ExternalReferenceRequired;
                    }
                }

                // Set whenever the unit reports an external reference as required, even if no
                // behavior passed the filter inside the loop.
                result = true;
            }

			return result;
		}

		/// <summary>
		/// Load a valid references from the reference history service if the reference type is available
		/// and replace the references of the measurement unit with it.
		/// </summary>
		/// <param name="measurementUnitName"></param>
		/// <returns></returns>
		public bool LoadLastValidReference(string measurementUnitName)
		{
			// Placed outside the try, so this exception reaches the caller instead of becoming
			// false.
			if (ReferenceHistoryService == null)
			{
				throw new InvalidOperationException("Reference history service is not available.");
			}

			try
			{
				// OfType drops every non-spectral result from the history service.
				var potentialReferences = ReferenceHistoryService.GetLastValidReferences(measurementUnitName)
					.OfType<SpectralReferenceMeasurementResult>().ToList();
				
				// Every candidate goes through the cache merge, not only the one applied to the
				// unit.
				foreach (SpectralReferenceMeasurementResult potentialReference in potentialReferences)
				{
					AddReferenceToLocalCache(potentialReference);
				}

				// Picks the newest by Timestamp; OrderBy is stable, so among equal timestamps the
				// one listed last wins. Example: timestamps 9:00, 11:00, 10:00 pick the 11:00
				// reference.
				SpectralReferenceMeasurementResult lastUsableReference =
					potentialReferences.OrderBy(r => r.Timestamp).LastOrDefault();

				if (lastUsableReference == null)
				{
					return false;
				}

				// Exceptions from here (unknown or unready unit, serial mismatch, failed load) are
				// caught below, logged by message only and returned as false.
				LoadReference(measurementUnitName, lastUsableReference);
			}
			catch (Exception ex)
			{
				Logger.Error(Name, ex.Message);
				return false;
			}

			return true;
		}

        // NOTE: This could be replaced by a loop trying all following references until success
        // but this is currently not required.
		public void LoadReference(string measurementUnitName, SpectralReferenceMeasurementResult spectralReferenceMeasurementResult)
		{
			// Throws when no unit has this name, then throws when the unit is not initialized or
			// is currently reading.
			var measurementUnit = EnsureMeasurementUnitNameValid(measurementUnitName);
			EnsureMeasurementUnitReady(measurementUnit);

			if (!(measurementUnit is ISpectralMeasurementUnit spectralMeasurementUnit))
			{
				throw new InvalidOperationException("The specified measurement unit is not a spectral measurement unit!");
			}

			if (spectralReferenceMeasurementResult == null)
			{
				throw new ArgumentNullException(nameof(spectralReferenceMeasurementResult));
			}

			// Both serial lists are sorted, so order does not matter but duplicates do: [B, A]
			// matches [A, B], while [A, A, B] does not match [A, B].
			var referenceModuleSerialNumbers = spectralReferenceMeasurementResult.RawData.Select(rd => rd.ModuleSerial).OrderBy(ms => ms).ToList();

			var mucurrentModuleSerialNumbers = spectralMeasurementUnit.SpectrumSources.Select(ss => ss.ModuleSerial).OrderBy(ms => ms).ToList();

            if (!mucurrentModuleSerialNumbers.SequenceEqual(referenceModuleSerialNumbers))
            {
				// The acknowledgeable system event is raised before the exception so the mismatch
				// is reported even if the caller swallows the throw.
				InvokeSystemEvent(new SystemEvent((string)new LocalizableText("ERR_LOAD_REFERENCE_MODULE_SERIAL_MISMATCH {0}", measurementUnitName), LogLevel.Error, measurementUnitName)
				{
					NeedsAcknowledge = true
				});
                throw new ApplicationException(
                    "Unable to load references for measurement unit \"" + spectralMeasurementUnit.Name + "\". The module serial numbers of the device do not match the module serial numbers of the reference!");
            }

            // The cast requires the unit to derive from SpectralMeasurementUnitBase; otherwise an
            // InvalidCastException is thrown.
            if (!((SpectralMeasurementUnitBase)spectralMeasurementUnit).LoadReferences(spectralReferenceMeasurementResult.RawData))
			{
                // Revert any already set reference sources, dont set "old" storages
                spectralMeasurementUnit.LoadReferences();
				throw new ApplicationException("Unable to load references for measurement unit \"" +
				                               spectralMeasurementUnit.Name + "\". The measurement unit may be in an inconsistant state!");
			}

			// Caching and the update event happen only after the unit accepted the raw data.
			AddReferenceToLocalCache(spectralReferenceMeasurementResult);

			InvokeReferenceUpdatedEvent(spectralReferenceMeasurementResult, true);
		}

		/// <summary>
		/// Non-spectral references are ignored without error.
		/// </summary>
		protected void AddReferenceToLocalCache(ReferenceMeasurementResultBase reference)
		{
			if (!(reference is SpectralReferenceMeasurementResult spectralReference))
			{
				return;
			}

			// A one-entry dictionary holding only this reference type; a unit not yet cached gets
			// it as is, while an existing unit's entry is merged with it through
			// AddOrUpdateReferenceMeasurement.
			var newValue = new ConcurrentDictionary<ReferenceMeasurementType, ReferenceMeasurementResultBase>();
			newValue.TryAdd(spectralReference.ReferenceMeasurementType, spectralReference);
			
			References.AddOrUpdate(reference.MeasurementUnitName, newValue, (key, oldValue) => AddOrUpdateReferenceMeasurement(oldValue, newValue));
		}

		/// <summary>
		/// Drops every cached reference type for the unit; an unknown name is a no-op.
		/// </summary>
		private void UnloadReference(string name)
		{
			References.TryRemove(name, out _);
		}

		/// <summary>
		/// Returns false without clearing anything when the unit is not initialized; otherwise
		/// clears first so LoadReferences starts from an empty state, and any exception is logged
		/// and turned into false.
		/// </summary>
		protected bool ResetAndReloadReferences(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			try
			{
				if (!spectralMeasurementUnit.IsInitialized)
				{
					return false;
				}

				spectralMeasurementUnit.ClearReferences();

				return spectralMeasurementUnit.LoadReferences();
			}
			catch (Exception e)
			{
				Logger.Error(Name, "Error while restoring references: " + e.GetWellFormatedExceptionTree());
				return false;
			}
		}


		#region Action
		/// <summary>
		/// Transmission-only units always wait for a transmission white; reflection units wait for
		/// a reflection white only when AutoWhiteReference is off. Units in neither group get no
		/// wait, and transmission is handled before reflection.
		/// </summary>
		protected virtual void ActionBeforeIntegrationTimeDetermination(
			Dictionary<ISpectralMeasurementUnit, SpectralMeasurementChannelType> measurementUnitsAndChannelTypes,
			ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
		{
			var measurementUnits = measurementUnitsAndChannelTypes.Keys;
			var transmissionOnlyMeasurementUnits =
				measurementUnits.Where(mu => mu.IsTransmissionOnly()).ToList();
			var reflectionMeasurementUnits = measurementUnits
				.Where(mu => !mu.AutoWhiteReference && mu.IsReflection()).ToList();

			if (transmissionOnlyMeasurementUnits.Any())
			{
				WaitForTransmissionWhiteOnIntegrationTimeDetermination(transmissionOnlyMeasurementUnits, contextFlags, cancellationToken);
			}

			if (reflectionMeasurementUnits.Any())
			{
				WaitForReflectionWhiteOnIntegrationTimeDetermination(reflectionMeasurementUnits, contextFlags, cancellationToken);
			}
		}

		/// <summary>
		/// Single-unit variant: a reflection channel waits when auto white is off or AskForProbe is
		/// set, a transmission channel waits only without AskForProbe, and other channel types do
		/// nothing.
		/// </summary>
		protected virtual void ActionBeforeIntegrationTimeDetermination(ISpectralMeasurementUnit measurementUnit,
			SpectralMeasurementChannelType spectralMeasurementChannelType,
			ReferencingServiceExecutionContextFlags contextFlags, CancellationToken token)
		{
			if (spectralMeasurementChannelType == SpectralMeasurementChannelType.Reflection && (!measurementUnit.AutoWhiteReference || contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe)))
			{
				WaitForReflectionWhiteOnIntegrationTimeDetermination(new List<ISpectralMeasurementUnit> { measurementUnit }, contextFlags, token);
				return;
			}

			if (spectralMeasurementChannelType == SpectralMeasurementChannelType.Transmission && !contextFlags.HasFlag(ReferencingServiceExecutionContextFlags.AskForProbe))
			{
				WaitForTransmissionWhiteOnIntegrationTimeDetermination(new List<ISpectralMeasurementUnit> { measurementUnit }, contextFlags, token);
			}
		}

		/// <summary>
		/// Empty hook that subclasses can override to run work after integration times are
		/// determined.
		/// </summary>
		protected virtual void ActionAfterIntegrationTimeDetermination(
			ISpectralMeasurementUnit measurementUnit,
			SpectralMeasurementChannelType spectralMeasurementChannelType,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		/// <summary>
		/// Restores the four resistance settings saved in the pushed snapshot.
		/// </summary>
		protected virtual void PopResistanceUnitParameter(IResistanceMeasurementUnit measurementUnit, GarmerioResistanceUnitParameter pushedResistanceUnitParameter)
		{
			measurementUnit.OperationBehavior = pushedResistanceUnitParameter.OperationBehavior;
			measurementUnit.TriggerMode = pushedResistanceUnitParameter.TriggerMode;
			measurementUnit.StreamCycleCount = pushedResistanceUnitParameter.StreamCycleCount;
			measurementUnit.StreamIntervalMs = pushedResistanceUnitParameter.StreamIntervalMs;
		}

		/// <summary>
		/// Unless resetIntegrationTime is set, the snapshot's integration times are overwritten in
		/// place with the unit's current ones, so times found since the push survive the restore.
		/// ModuleId is used as the index into SpectrumSources.
		/// </summary>
		protected virtual void PopSpectralUnitParameter(ISpectralMeasurementUnit measurementUnit,
			SpectralUnitParameter pushedSpectralUnitParameter, bool resetIntegrationTime, bool antiSol)
		{
			if (!resetIntegrationTime)
			{
				foreach (var moduleParameter in pushedSpectralUnitParameter.ModuleParameters)
				{
					moduleParameter.IntegrationTime.Value = measurementUnit.SpectrumSources[moduleParameter.ModuleId].IntegrationTimeMs;
				}
			}
			measurementUnit.SetUnitParameter(pushedSpectralUnitParameter);
			// Anti-solarization runs only after the restored parameters have been applied.
			if (antiSol)
			{
				measurementUnit.AntiSolarization();
			}
		}

		/// <summary>
		/// Fires the event-bus topic first and then the .NET event; both share one try, so an
		/// exception from the bus skips the .NET event and is only logged.
		/// </summary>
		protected virtual void InvokeReferenceFinishedEvent(ReferenceMeasurementFinishedEventArgs args)
		{
			try
			{
				EventManager?.Fire("topic://ApplicationController/ReferenceMeasurementFinished", this, args);
				ReferenceMeasurementFinished?.Invoke(this, args);
			}
			catch (Exception ex)
			{
				Logger.Error(Name, $"Error while invoking reference finished event: {ex.GetWellFormatedExceptionTree()}");
			}
		}

		/// <summary>
		/// Name matching uses string.Equals, so it is case-sensitive; the list is scanned twice and
		/// the first match is returned.
		/// </summary>
		protected virtual IMeasurementUnit EnsureMeasurementUnitNameValid(string measurementUnitName)
		{
			if (MeasurementUnits.All(mu => !mu.Name.Equals(measurementUnitName)))
			{
				throw new InvalidOperationException("The measurement unit \"" + measurementUnitName + "\" could not be found!");
			}

			return MeasurementUnits.FirstOrDefault(mu => mu.Name.Equals(measurementUnitName));
		}

		/// <summary>
		/// Checks run in order: null, not initialized, currently reading; the first failing one
		/// throws.
		/// </summary>
		protected virtual void EnsureMeasurementUnitReady(IMeasurementUnit measurementUnit)
		{
			if (measurementUnit == null)
			{
				throw new InvalidOperationException("The given measurement unit is not available!");
			}
			if (!measurementUnit.IsInitialized)
			{
				throw new NotInitializedException("The measurement unit \"" + measurementUnit.Name + "\" is not initialized!");
			}
			if (measurementUnit.IsReading)
			{
				throw new InvalidOperationException("The measurement unit \"" + measurementUnit.Name + "\" is currently reading!");
			}
		}

		/// <summary>
		/// Initialization is checked before the busy state, so an uninitialized service reports
		/// that first.
		/// </summary>
		protected virtual void EnsureNotWorkingAndInitialized()
		{
			EnsureIsInitialized();
			EnsureNotWorking();
		}
		protected virtual void EnsureIsInitialized()
		{
			if (!IsInitialized)
			{
				throw new InvalidOperationException("The reference service is not initialized yet. Please call Init() before working with this instance!");
			}
		}
		protected virtual void EnsureNotWorking()
		{
			if (IsBusy)
			{
				throw new InvalidOperationException("A reference measurement is already in proggress!");
			}
		}

		/// <summary>
		/// Failures while firing are logged and never rethrown to the caller.
		/// </summary>
		protected void InvokeSystemEvent(SystemEvent systemEvent)
		{
			try
			{
				EventManager?.Fire("topic://ApplicationController/SystemEvent", this, new SystemEventArgs(systemEvent));
			}
			catch (Exception ex)
			{
				Logger.Error(Name, $"Error invoking system event: {ex.GetWellFormatedExceptionTree()}");
			}
		}

		/// <summary>
		/// Waits with a TimeSpan.MaxValue timeout and CancellationToken.None, so no token can end
		/// the wait, and returns the response's IsCancelled value.
		/// </summary>
		protected virtual bool AcceptReferenceMsgBox(IInputRequest inputRequest)
		{
			var response = InputManager.RequestAndWaitForResponse(inputRequest, TimeSpan.MaxValue,
				CancellationToken.None);
			return response.IsCancelled;
		}
		#endregion

	}
}
