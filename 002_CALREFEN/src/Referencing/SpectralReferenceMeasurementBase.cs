/*
 * Runs a reference measurement cycle on a spectral measurement unit and turns the measured spectra
 * into described, qualified results. A cycle starts with PrepareReferenceMeasurement, which takes
 * snapshots of unit parameters, references and beam state into fields and then reconfigures the
 * unit. PerformAllReferenceMeasurementSteps calls it and then the derived class's steps;
 * MeasureSpectralOperationBehaviorsInResultMap is available to those steps to switch behaviours,
 * measure, and collect results per reference type. AcceptReferenceMeasurement saves the new
 * references, and RejectReferenceMeasurement reloads the stored ones; both restore the snapshot
 * and clear IsPrepared. Result descriptions are built once in the constructor from the
 * ReferenceResultMap and keyed by ReferenceResultKey, and only spectra whose key has a description
 * become results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Referencing
{
	public abstract class SpectralReferenceMeasurementBase : IReferenceMeasurement
	{
		#region Fields

		/// <summary>
		/// Passed as the last argument of the informational Logger calls in this class.
		/// </summary>
		protected bool ForceLogging = false;

		/// <summary>
		/// Snapshot of the unit parameters taken in PrepareReferenceMeasurement.
		/// PopSpectralUnitParameters writes it back to the unit on accept or reject, and accept
		/// clears it only after that write has succeeded.
		/// </summary>
		protected SpectralUnitParameter PushedUnitParameters = null;

		/// <summary>
		/// References read from the unit at prepare time, before any new reference is measured.
		/// </summary>
		protected IEnumerable<SpectrumSourceCompensationData> OldReferences = null;

		/// <summary>
		/// Reset to null at prepare and after accept; passed as the compensation data of the result
		/// built by GetReferenceMeasurementResult.
		/// </summary>
		protected IEnumerable<SpectrumSourceCompensationData> NewReferences = null;

		/// <summary>
		/// One description per result key, filled in the constructor; BuildSpectrumResults looks
		/// descriptions up here by key.
		/// </summary>
		protected Dictionary<ReferenceResultKey, ResultDescription> ResultDescriptions = null;

		/// <summary>
		/// Result keys grouped by unit name. Entries are only ever added under this unit's own
		/// name, and BuildSpectrumResults uses membership here to decide whether a spectrum becomes
		/// a result.
		/// </summary>
		protected Dictionary<string, List<ReferenceResultKey>> ResultKeys = null;

		/// <summary>
		/// Beam state the unit had before the first prepare of a cycle; PopSpectralUnitParameters
		/// restores it when it has a value.
		/// </summary>
		protected MeasuringBeamState? OldDefaultMeasuringBeamState = null;
		/// <summary>
		/// Name carried into every result built here, including empty results.
		/// </summary>
		protected readonly string ProcessControllerName;

		/// <summary>
		/// Chooses, in GetReferenceResultResultName, between a localized string and the plain
		/// string form of the result name.
		/// </summary>
		private readonly bool _createLocalizedResultNames;

		#endregion

		#region Properties

		/// <summary>
		/// Set by each prepare. The single-argument result overload uses it, and the dark-skip rule
		/// in MeasureSpectralOperationBehaviorsInResultMap checks it for the ExternalMin flag.
		/// </summary>
		public ReferenceMeasurementType ReferenceMeasurementType { get; protected set; }

		public IMeasurementUnit MeasurementUnit { get; }

		public ReferenceResultMap ReferenceResultMap { get; }

		/// <summary>
		/// Tolerance level computed in PrepareReferenceMeasurement before anything is measured. The
		/// constructor and accept set it back to the same cast constant.
		/// </summary>
		public ToleranceLevel ReferenceStatusBeforeReferenceMeasurement { get; protected set; }

		/// <summary>
		/// Used around dark measurements to wait for the lamp to be off or shuttered, and
		/// afterwards to be on or unshuttered again.
		/// </summary>
		public IReferenceConditionProvider ReferenceConditionProvider { get; set; }

		public bool CreateInterlinkedReferenceSpectra { get; }

		/// <summary>
		/// PerformAllReferenceMeasurementSteps records failures here instead of throwing them. Any
		/// non-null value makes GetReferenceMeasurementResult return an empty result.
		/// </summary>
		public Exception LastException { get; set; }

		/// <summary>
		/// True from the first prepare until accept or reject. While it is true, a further prepare
		/// leaves OldDefaultMeasuringBeamState untouched.
		/// </summary>
		protected bool IsPrepared { get; set; } = false;

		/// <summary>
		/// Every access casts MeasurementUnit to SpectralMeasurementUnitBase, so a unit of any
		/// other type makes each use throw InvalidCastException.
		/// </summary>
		protected ISpectralMeasurementUnit SpectralMeasurementUnit => (SpectralMeasurementUnitBase) MeasurementUnit;

		/// <summary>
		/// Collected results per reference type. Each prepare recreates it and
		/// MeasureSpectralOperationBehaviorsInResultMap fills it; it stays null until the first
		/// prepare.
		/// </summary>
		private Dictionary<ReferenceMeasurementType, ResultCollection> Results { get; set; }

		#endregion

		#region Constructors

		protected SpectralReferenceMeasurementBase(ISpectralMeasurementUnit spectralMeasurementUnit,
			IReferenceConditionProvider referenceConditionProvider, string processControllerName,
			bool createInterlinkedReferenceSpectra, bool createLocalizedResultNames,
			ReferenceResultMap referenceResultMap = null)
		{
			// MeasurementUnit must be set first, because the default map and the descriptions
			// built below both read the unit.
			MeasurementUnit = spectralMeasurementUnit;
			ReferenceConditionProvider =
				referenceConditionProvider ?? throw new ArgumentNullException(nameof(referenceConditionProvider));
			ProcessControllerName = processControllerName;
			_createLocalizedResultNames = createLocalizedResultNames;
			CreateInterlinkedReferenceSpectra = createInterlinkedReferenceSpectra;

			// A null map falls back to the default map for the unit. This must happen before the
			// descriptions are built from the map.
			ReferenceResultMap = referenceResultMap ?? ReferenceResultMap.BuildDefaultMap(spectralMeasurementUnit);

			// Calls the virtual CheckIfExternalMinReferenceSupported, so an override runs before
			// the derived constructor body and must not depend on fields that body sets.
			BuildSpectralReferenceResultDescriptions();
			// Initial status value; the same value is assigned again after each accept.
			this.ReferenceStatusBeforeReferenceMeasurement = (ToleranceLevel) (-2);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Configures the measurement unit for the reference <see cref="ReferenceMeasurementType" />
		/// <para>
		/// Any configuration should either be done here or in <see cref="PerformAllReferenceMeasurementSteps" />
		/// and then be reverted or even accepted on <see cref="AcceptReferenceMeasurement" />
		/// or <see cref="RejectReferenceMeasurement" />.
		/// </para>
		/// <para>
		/// The settings made here should not result in a call to
		/// <see cref="M:CALREFEN.Driver.ISpectralMeasurementUnit.SaveReferences" />
		/// automatically.
		/// </para>
		/// </summary>
		/// <param name="referenceMeasurementType">The type of reference to configure</param>
		/// <exception cref="NotInitializedException">
		/// Thrown if the <see cref="MeasurementUnit" /> is not initialized
		/// (base class will check this)
		/// </exception>
		public void PrepareReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
		{
			try
			{
				// Only the first prepare of a cycle records the beam state, because a repeated
				// prepare would otherwise capture the zero state set further down instead of the
				// original one.
				if (!IsPrepared)
				{
					this.OldDefaultMeasuringBeamState = this.SpectralMeasurementUnit.DefaultMeasuringBeamState;
				}

				// Runs after the beam state is read. Even when this throws, the finally block
				// still marks the instance as prepared.
				if (!this.MeasurementUnit.IsInitialized)
				{
					throw new NotInitializedException($"The device {this.MeasurementUnit.Name} is not initizialized!");
				}

				this.ReferenceMeasurementType = referenceMeasurementType;
				this.LastException = null;
				// Qualified before any reference is replaced, so it describes the references
				// present when the measurement starts.
				this.ReferenceStatusBeforeReferenceMeasurement =
					GetReferenceToleranceLevel(referenceMeasurementType);
				// Both snapshots are taken before the unit is reconfigured below, so
				// PopSpectralUnitParameters restores the parameters from before the measurement.
				PushedUnitParameters = this.SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
				OldReferences = ((SpectralMeasurementUnitBase) this.SpectralMeasurementUnit).GetReferences();
				NewReferences = null;
				// Beam state, trigger mode, result flags and requested compensations switch to
				// reference-measurement values for the rest of the cycle.
				this.SpectralMeasurementUnit.DefaultMeasuringBeamState = 0;
				this.SpectralMeasurementUnit.TriggerMode = TriggerMode.None;
				this.SpectralMeasurementUnit.ResultModeForReferences = ModuleResultFlags.ReferenceMeasurement;
				this.SpectralMeasurementUnit.RequestedCompensationsForReferences =
					ModuleCompensationFlags.ReferenceMeasurement;
				// When interlinked spectra are requested, the Interlink flag is added, and
				// BuildSpectrumResults then keeps only channels whose execution step carries that
				// flag.
				if (CreateInterlinkedReferenceSpectra)
				{
					this.SpectralMeasurementUnit.RequestedCompensationsForReferences |=
						ModuleCompensationFlags.Interlink;
				}

				// Results from a previous cycle are dropped here.
				this.Results = new Dictionary<ReferenceMeasurementType, ResultCollection>();
			}
			catch (Exception ex)
			{
				// The error is logged and stored in LastException, then rethrown unchanged.
				Logger.Error(GetLoggingCatecory(),
					$"Exception on {nameof(this.PrepareReferenceMeasurement)}(): {ex.GetWellFormatedExceptionTree()}");
				this.LastException = new ReferenceMeasurementException(
					this.MeasurementUnit,
					$"Error while executing reference measurement for device {this.MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
					ex);
				throw;
			}
			finally
			{
				IsPrepared = true;
			}
		}

		public void PerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
			CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType)
		{
			try
			{
				// Preparing is part of each run, so a caller does not have to call prepare first.
				PrepareReferenceMeasurement(referenceMeasurementType);
				OnPerformAllReferenceMeasurementSteps(contextFlags, cancellationToken, referenceMeasurementType);
			}
			catch (OperationCanceledException ex)
			{
				// Cancellation is logged only as a warning and stored with a fixed message. Like
				// any other failure below, it is not rethrown, so callers must inspect
				// LastException.
				Logger.Warning(GetLoggingCatecory(),
					$"Exception on {nameof(PerformAllReferenceMeasurementSteps)}(): {ex.GetWellFormatedExceptionTree()}");
				LastException = new ReferenceMeasurementException(
					MeasurementUnit,
					"Aborted by user.",
					ex);
			}
			catch (Exception ex)
			{
				Logger.Error(GetLoggingCatecory(),
					$"Exception on {nameof(PerformAllReferenceMeasurementSteps)}(): {ex.GetWellFormatedExceptionTree()}");
				LastException = new ReferenceMeasurementException(
					MeasurementUnit,
					$"Error while executing reference measurement for device {MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
					ex);
			}
		}

		protected string GetLoggingCatecory() => this.MeasurementUnit.Name;

		protected abstract void OnPerformAllReferenceMeasurementSteps(ReferencingServiceExecutionContextFlags contextFlags,
			CancellationToken cancellationToken, ReferenceMeasurementType referenceMeasurementType);

		/// <summary>
		/// Copies the average and integration time of a just-measured external reference into each
		/// spectrum source, before the references are saved. Types without an External bit return
		/// at once.
		/// </summary>
		private void RefreshExternalReferenceParameters(ReferenceMeasurementType referenceMeasurementType)
		{
			if ((referenceMeasurementType & ReferenceMeasurementType.External) == ReferenceMeasurementType.Undefined)
				return;

			foreach (var source in this.SpectralMeasurementUnit.SpectrumSources)
			{
				// If the type includes ExternalMax, buffer Zero is chosen; otherwise buffer One is
				// chosen, so ExternalMin on its own reads buffer One.
				ReferenceBufferIndex referenceBufferIndex =
					(referenceMeasurementType & ReferenceMeasurementType.ExternalMax) != ReferenceMeasurementType.Undefined
						? ReferenceBufferIndex.Zero
						: ReferenceBufferIndex.One;
				var seasonedSpectrum = source.SourceCompensation.GetSpectrumCopyToSave4Cycle(referenceBufferIndex,
					null, out var refSpectrumIsCopy);
				// Only a spectrum returned as a copy updates the source. The values come from the
				// first module's meta info, and the integration time is passed through
				// GetIntegFlash.
				if (refSpectrumIsCopy)
				{
					var metaInfoModule = seasonedSpectrum.ExtendedInfo.ListMetaInfoModule[0];
					source.ReferenceMeasurementAverage = metaInfoModule.Average;
					source.ReferenceMeasurementModuleIntegrationTimeMs = (source as SpectralSpectrumSource).GetIntegFlash(metaInfoModule.IntegTimeMs);
				}
			}
		}

		/// <summary>
		/// Accepts the current reference measurement.
		/// </summary>
		/// <param name="referenceMeasurementType">The reference measurement type to accept.</param>
		/// <exception cref="NotInitializedException">
		/// Thrown if the <see cref="MeasurementUnit" /> is not initialized
		/// (base class will check this)
		/// </exception>
		/// <remarks>
		/// Any setting done in <see cref="PrepareReferenceMeasurement" /> or
		/// <see cref="PerformAllReferenceMeasurementSteps" />
		/// which has as a consequence the creation of a reference will be accepted here with a call to
		/// <see cref="M:CALREFEN.Driver.ISpectralMeasurementUnit.SaveReferences" />.
		/// </remarks>
		public void AcceptReferenceMeasurement(ReferenceMeasurementType referenceMeasurementType)
		{
			// Tracks whether the snapshot was written back. If accepting throws before that point,
			// PushedUnitParameters is kept, so a later reject can still restore it.
			bool unitParameterPopped = false;
			try
			{
				Logger.Information(this.GetLoggingCatecory(), $"Accepting reference measurement for {this.SpectralMeasurementUnit.Name}", this.ForceLogging);
				if (!MeasurementUnit.IsInitialized)
				{
					throw new NotInitializedException($"The device {MeasurementUnit.Name} is not initizialized!");
				}

				// Source parameters are refreshed before SaveReferences, so the saved references
				// carry them.
				this.RefreshExternalReferenceParameters(referenceMeasurementType);
				SpectralMeasurementUnit.SaveReferences();
				// The behaviours the map includes for this type, together with the Internal bit,
				// decide whether the temperatures of the last internal reference are refreshed.
				var measTypesToStateFlags = this.ReferenceResultMap.GetIncludedOperationBehaviours(referenceMeasurementType);
				if ((referenceMeasurementType & ReferenceMeasurementType.Internal) == ReferenceMeasurementType.Internal || measTypesToStateFlags.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour) || measTypesToStateFlags.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
				{
					((IInternalReferenceMeasurementRefreshTemperatures) this.SpectralMeasurementUnit)?.RefreshTemperaturesOfLastInternalRef();
				}

				// Accepting merges the unit's current sample and reference times and averages into
				// the snapshot before applying it.
				PopSpectralUnitParameters(true);
				unitParameterPopped = true;
			}
			catch (Exception ex)
			{
				Logger.Error(this.GetLoggingCatecory(),
					$"Exception on {nameof(this.AcceptReferenceMeasurement)}(): {ex.GetWellFormatedExceptionTree()}");
				this.LastException = new ReferenceMeasurementException(
					this.MeasurementUnit,
					$"Error while executing reference measurement for device {this.MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
					ex);
				throw;
			}
			finally
			{
				// Runs whether or not accepting succeeded. The cycle ends, the status returns to
				// its initial value, and the next prepare records the beam state again.
				NewReferences = null;
				this.ReferenceStatusBeforeReferenceMeasurement = (ToleranceLevel) (-2);
				if (unitParameterPopped)
				{
					PushedUnitParameters = null;
				}
				IsPrepared = false;
			}
		}

		/// <summary>
		/// Rejects the current reference measurement, if it hasn't been accepted by calling
		/// <see cref="AcceptReferenceMeasurement" /> first.
		/// <para>
		/// Any setting done in <see cref="PrepareReferenceMeasurement" /> or
		/// <see cref="PerformAllReferenceMeasurementSteps" /> which has as
		/// a consequence the creation of a reference will be rejected here with a call to
		/// <see cref="M:CALREFEN.Driver.ISpectralMeasurementUnit.ClearReferences" />.
		/// </para>
		/// </summary>
		/// <exception cref="NotInitializedException">
		/// Thrown if the <see cref="MeasurementUnit" /> is not initialized
		/// (base class will check this)
		/// </exception>
		public void RejectReferenceMeasurement()
		{
			try
			{
				Logger.Information(this.GetLoggingCatecory(), $"Rejecting reference measurement for {this.SpectralMeasurementUnit.Name}", this.ForceLogging);
				if (!this.MeasurementUnit.IsInitialized)
				{
					throw new NotInitializedException($"The device {this.MeasurementUnit.Name} is not initizialized!");
				}

				// Clearing and then loading makes the unit drop the new references and take back
				// the stored ones.
				this.SpectralMeasurementUnit.ClearReferences();
				this.SpectralMeasurementUnit.LoadReferences();
				// Restores the snapshot exactly as it was taken, without merging in the current
				// times.
				PopSpectralUnitParameters();
			}
			catch (Exception ex)
			{
				Logger.Error(GetLoggingCatecory(),
					$"Exception on {nameof(this.RejectReferenceMeasurement)}(): {ex.GetWellFormatedExceptionTree()}");
				this.LastException = new ReferenceMeasurementException(
					this.MeasurementUnit,
					$"Error while executing reference measurement for device {this.MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
					ex);
				throw;
			}
			finally
			{
				// Unlike accept, this does not clear the snapshot field.
				IsPrepared = false;
			}
		}

		/// <summary>
		/// Get the result of the reference measurement.
		/// </summary>
		/// <returns>
		/// A new <see cref="ReferenceMeasurementResultBase" /> object.
		/// </returns>
		public ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType,
			IEnumerable<Exception> exceptions)
		{
			// Merges collected results for each flag of the requested type. ExternalMax and
			// ExternalMin are tested as flags, while Internal results are taken only when the type
			// is exactly Internal. Example: ExternalMax|ExternalMin yields both external
			// collections, ExternalMax first.
			var results = new ResultCollection();
			if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) &&
				Results.ContainsKey(ReferenceMeasurementType.ExternalMax))
			{
				results.AddRange(Results[ReferenceMeasurementType.ExternalMax]);
			}

			if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin) &&
				Results.ContainsKey(ReferenceMeasurementType.ExternalMin))
			{
				results.AddRange(Results[ReferenceMeasurementType.ExternalMin]);
			}

			if (referenceMeasurementType == ReferenceMeasurementType.Internal &&
				Results.ContainsKey(ReferenceMeasurementType.Internal))
			{
				results.AddRange(Results[ReferenceMeasurementType.Internal]);
			}

			// The merged collection is never null, so the overload called here never falls back to
			// Results.
			return GetReferenceMeasurementResult(referenceMeasurementType, results, NewReferences, exceptions);
		}

		public ReferenceMeasurementResultBase GetReferenceMeasurementResult(IEnumerable<Exception> exceptions)
		{
			// Uses the type stored by the last prepare.
			return GetReferenceMeasurementResult(this.ReferenceMeasurementType, exceptions);
		}

		public ReferenceMeasurementResultBase GetReferenceMeasurementResult(ReferenceMeasurementType referenceMeasurementType,
			ResultCollection inputResultCollection, IEnumerable<SpectrumSourceCompensationData> compensationData,
			IEnumerable<Exception> exceptions)
		{
			try
			{
				if (!this.MeasurementUnit.IsInitialized)
				{
					throw new NotInitializedException(
						$"The device {this.MeasurementUnit.Name} is not initialized!");
				}

				// A null input collection means the stored results for the type are used; a type
				// with no entry makes the dictionary indexer throw.
				var resultCollection = inputResultCollection ?? this.Results[referenceMeasurementType];
				// Cancellation is detected from the base exception of any passed exception or of
				// LastException.
				var isCancelled = exceptions?.Any(e => e.GetBaseException() is OperationCanceledException) == true
					|| this.LastException?.GetBaseException() is OperationCanceledException;
				// The message of LastException takes priority; the first passed exception's
				// message is the fallback when that message is empty.
				var localizedReason = this.LastException == null ? string.Empty : this.LastException.GetLocalizableMessageString();
				if (string.IsNullOrEmpty(localizedReason) && exceptions?.Any() == true)
				{
					localizedReason = exceptions.First().GetLocalizableMessageString();
				}

				// No results, a stored exception or any passed exception each produce an empty
				// result that carries the cancel flag and the reason.
				if (!resultCollection.Any() || this.LastException != null || exceptions?.Any() == true)
				{
					return ReferenceMeasurementResultBase.GetEmptyResult(this.ProcessControllerName, this.SpectralMeasurementUnit, referenceMeasurementType, false, isCancelled, localizedReason);
				}

				// The three verification settings are saved so that the finally block can restore
				// them after the temporary change below.
				var oldVerifyDeltaTemperature = this.SpectralMeasurementUnit.ReferenceVerification.VerifyDeltaTemperature;
				var oldMaxRefreshTimeInSecondsForInternalReference = this.SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference;
				var oldMaxRefreshTimeInSecondsForExternalReference = this.SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference;
				try
				{
					if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax))
					{
						// Checks whether the ExternalMax part of the map holds a dark measurement,
						// then checks the ExternalMin part when ExternalMin is also requested.
						bool hasMaxReference = this.ReferenceResultMap[ReferenceMeasurementType.ExternalMax].ContainsKey(SpectralOperationBehavior.DarkMeasurementBehaviour);
						if (!hasMaxReference && referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin))
						{
							hasMaxReference = this.ReferenceResultMap[ReferenceMeasurementType.ExternalMin].ContainsKey(SpectralOperationBehavior.DarkMeasurementBehaviour);
						}

						// Without such a dark entry, on a single-beam reflection unit whose
						// measuring beam cannot be switched, the temperature check and both
						// refresh-time limits are turned off, only for the qualification below.
						if (!hasMaxReference && this.SpectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
						{
							this.SpectralMeasurementUnit.ReferenceVerification.VerifyDeltaTemperature = false;
							this.SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference = 0;
							this.SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference = 0;
						}
					}

					var unitParameter = this.MeasurementUnit.GetUnitParameter();
					var measTypesToStateFlags = this.GetOperationBehaviorsForReferenceMeasurementType(referenceMeasurementType);
					var now = CalrefenDateTime.UtcNow;
					// Qualification uses the same timestamp that is stored on the result.
					var toleranceLevel = ReferencingServiceHelper.QualifySpectralReferenceResults(this.SpectralMeasurementUnit,
						measTypesToStateFlags, referenceMeasurementType, out var detailedReferenceStatusFlags,
						out var referenceStatusices, out var _, out var _,
						unitParameter, false, now);
					// The normalization check and the certificate data need the base class. For
					// any other unit type the check argument is null and the certificate copy is
					// skipped.
					var measurementUnitBase = this.SpectralMeasurementUnit as SpectralMeasurementUnitBase;
					var result = new SpectralReferenceMeasurementResult(this.ProcessControllerName, this.SpectralMeasurementUnit.Name, this.SpectralMeasurementUnit.ProfileName,
						referenceMeasurementType, compensationData, resultCollection, null, now, toleranceLevel,
						referenceStatusices, detailedReferenceStatusFlags.ReferenceFlags.GetValueOrDefault(),
						detailedReferenceStatusFlags.UnsafeFlags, detailedReferenceStatusFlags.InvalidFlags,
						measurementUnitBase?.CheckNormalizationCanBeDone(null,
							ModuleCompensationFlags.White |
							ModuleCompensationFlags.NettoSignal |
							ModuleCompensationFlags.Normalized |
							ModuleCompensationFlags.RelativePower |
							ModuleCompensationFlags.Black,
							unitParameter)
					);
					result.CopySampleMeasurementParametersFrom(this.SpectralMeasurementUnit);
					result.CopySettingsFrom(this.SpectralMeasurementUnit);
					if (measurementUnitBase != null)
					{
						result.CopyCertificateDataFrom(measurementUnitBase);
					}

					return result;
				}
				finally
				{
					// The restore runs on every exit path, including exceptions thrown during
					// qualification.
					this.SpectralMeasurementUnit.ReferenceVerification.VerifyDeltaTemperature = oldVerifyDeltaTemperature;
					this.SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference = oldMaxRefreshTimeInSecondsForInternalReference;
					this.SpectralMeasurementUnit.ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference = oldMaxRefreshTimeInSecondsForExternalReference;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(GetLoggingCatecory(),
					$"Exception on {nameof(this.GetReferenceMeasurementResult)}(): {ex.GetWellFormatedExceptionTree()}");
				this.LastException = new ReferenceMeasurementException(this.MeasurementUnit,
					$"Error while executing reference measurement for device {this.MeasurementUnit}: {ex.GetWellFormatedExceptionTree()}",
					ex);
				throw;
			}
		}

		public ResultDescriptionCollection GetResultDescriptions()
		{
			return new ResultDescriptionCollection(
				ResultDescriptions.Values.ToArray());
		}

		public ResultDescriptionCollection GetResultDescriptions(
			ReferenceMeasurementType referenceMeasurementType)
		{
			// Filters on exact type equality, so a combined type such as ExternalMax|ExternalMin
			// matches only keys built with that combined value.
			return new ResultDescriptionCollection(
				ResultDescriptions.Where(x => x.Key.ReferenceMeasurementType == referenceMeasurementType)
					.Select(x => x.Value).ToArray());
		}

		/// <summary>
		/// Turns the channel spectra of one scan into SpectrumResults for those spectra that have a
		/// registered description, and can collect module spectra for interlinked output.
		/// </summary>
		public ResultCollection BuildSpectrumResults(
			IReadOnlyCollection<ModuleIdentifier> modules, List<SpectralChannelData> spectra,
			ReferenceMeasurementType referenceMeasurementType, List<Spectrum> moduleSpectra,
			bool withSampleMeasurementParameters)
		{
			var spectrumResults = new ResultCollection();
			foreach (var spectralChannelData in spectra)
			{
				// A null modules collection keeps every channel. A non-null one keeps only
				// channels whose source type matches some module, so an empty collection skips all
				// of them.
				if (modules != null &&
					modules.All(x => x.SpectralChannelType != spectralChannelData.Data.ExtendedInfo.SourceType))
					continue;

				// In interlinked mode, only spectra produced by the Interlink step are kept.
				if (this.CreateInterlinkedReferenceSpectra && !spectralChannelData.Data.ExtendedInfo.ExecutionStep.HasFlag(ModuleCompensationFlags.Interlink))
					continue;

				// The key is built the same way as in
				// AddSpectralReferenceMeasurementResultDescriptions, so a match means a
				// description exists.
				var referenceResultKey = new ReferenceResultKey(this.CreateInterlinkedReferenceSpectra, this.SpectralMeasurementUnit.Name,
					referenceMeasurementType,
					spectralChannelData.Data.ExtendedInfo.SourceType,
					spectralChannelData.Data.ExtendedInfo.OperationBehaviour,
					spectralChannelData.Data.SpectralRange,
					withSampleMeasurementParameters);
				if (this.ResultKeys.ContainsKey(this.SpectralMeasurementUnit.Name) &&
					this.ResultKeys[this.SpectralMeasurementUnit.Name].Contains(referenceResultKey))
				{
					var resultDescription = this.ResultDescriptions[referenceResultKey];
					var spectrumResult = new SpectrumResult(spectralChannelData.Data, resultDescription,
						(ToleranceLevel) (-2));
					spectrumResults.Add(spectrumResult);
					// For each kept channel, every spectrum in the list with the same behaviour
					// and source name, the kept one included, is appended to moduleSpectra.
					if (moduleSpectra != null &&
						this.CreateInterlinkedReferenceSpectra)
					{
						var moduleSpectrum = spectra.Where(s =>
								s.Data.ExtendedInfo.OperationBehaviour ==
								spectralChannelData.Data.ExtendedInfo.OperationBehaviour &&
								s.SourceName == spectralChannelData.SourceName)
							.Select(s => s.Data)
							.ToList();
						moduleSpectra.AddRange(moduleSpectrum);
					}
				}
			}

			return spectrumResults;
		}

		#endregion

		#region Housekeeping methods

		/// <summary>
		/// Runs once, from the constructor. ExternalMin entries are skipped unless
		/// CheckIfExternalMinReferenceSupported returns true, and the map's extra dark measurements
		/// are registered with sample-measurement parameters.
		/// </summary>
		private void BuildSpectralReferenceResultDescriptions()
		{
			this.ResultKeys =
				new Dictionary<string, List<ReferenceResultKey>>();
			this.ResultDescriptions =
				new Dictionary<ReferenceResultKey, ResultDescription>();

			foreach (KeyValuePair<ReferenceMeasurementType, SpectralOperationResultMap> resultScenario in this.ReferenceResultMap)
			{
				ReferenceMeasurementType refMeasType = resultScenario.Key;
				SpectralOperationResultMap operationResultMap = resultScenario.Value;
				if (refMeasType == ReferenceMeasurementType.ExternalMin && !CheckIfExternalMinReferenceSupported(this.SpectralMeasurementUnit))
				{
					continue;
				}
				foreach (var behaviors in operationResultMap)
				{
					AddSpectralReferenceMeasurementResultDescriptions(behaviors.Value.ModuleIdentifiers, refMeasType);
				}
				if (operationResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters != null)
					AddSpectralReferenceMeasurementResultDescriptions(operationResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters.ModuleIdentifiers, refMeasType, true);
			}
		}

		private void AddSpectralReferenceMeasurementResultDescriptions(
			IReadOnlyCollection<ModuleIdentifier> moduleResults, ReferenceMeasurementType refMeasType, bool withSampleMeasurementParameters = false)
		{
			// Interlinked keys leave out the spectral range. So each identifier's range is set to
			// zero, and identifiers the comparer then finds equal are removed, because
			// Dictionary.Add below throws on a key already present.
			if (this.CreateInterlinkedReferenceSpectra)
			{
				foreach (var moduleResult in moduleResults)
				{
					moduleResult.SpectralRange = 0;
				}

				moduleResults = moduleResults.Distinct(new CompareModuleIfentifierWithoutGuid()).ToList();
			}

			foreach (var moduleResult in moduleResults)
			{
				var cachingKey = new ReferenceResultKey(this.CreateInterlinkedReferenceSpectra, this.SpectralMeasurementUnit.Name,
					refMeasType,
					moduleResult.SpectralChannelType, moduleResult.SpectralOperationBehavior,
					moduleResult.SpectralRange, withSampleMeasurementParameters);
				// Both identifiers are derived from the key text; for the trend identifier, "
				// TREND" is appended first.
				var resId = cachingKey.ToString().GenerateFromString();
				var trendResId = (cachingKey + " TREND").GenerateFromString();
				var name = GetReferenceResultResultName(refMeasType,
					moduleResult.SpectralOperationBehavior, moduleResult.SpectralChannelType,
					moduleResult.SpectralRange, withSampleMeasurementParameters);
				var resDescr = new ResultDescription(resId, trendResId, name,
					(string) GetResultCategory(refMeasType), (string) "Reference Measurements".ToLocalizableText())
				{
					ResultType = ResultType.Spectrum,
					ResultSourceType = ResultSourceType.Signal
				};
				// Keys must be unique within an instance; a repeated key makes Add throw.
				this.ResultDescriptions.Add(cachingKey, resDescr);

				// Creates the list for the unit on first use.
				if (!this.ResultKeys.ContainsKey(this.SpectralMeasurementUnit.Name))
				{
					this.ResultKeys.Add(this.SpectralMeasurementUnit.Name, new List<ReferenceResultKey>());
				}
				this.ResultKeys[this.SpectralMeasurementUnit.Name].Add(cachingKey);
			}
		}

		/// <summary>
		/// Category text shaped as "{0} - {1} ({2}) / {3}", filled with the reference section, the
		/// reference names, "BruttoSignals" and the unit name.
		/// </summary>
		private LocalizableText GetResultCategory(ReferenceMeasurementType referenceMeasurementType)
		{
			return new LocalizableText(false, "{0} - {1} ({2}) / {3}",
				new object[]
				{
					"Reference Measurements".ToLocalizableText(),
					ReferencingServiceHelper.GetLocalizableReferenceNames(this.MeasurementUnit, referenceMeasurementType, true),
					"BruttoSignals".ToLocalizableText(),
					this.MeasurementUnit.Name
				});
		}

		/// <summary>
		/// Defaults to false, so ExternalMin results get no descriptions unless a derived class
		/// returns true.
		/// </summary>
		protected virtual bool CheckIfExternalMinReferenceSupported(ISpectralMeasurementUnit measurementUnit)
		{
			return false;
		}

		/// <summary>
		/// Builds one of three name shapes. Bypass channels other than dark give unit name, channel
		/// text and suffix; dark gives unit name, behaviour, channel text and suffix; all others
		/// add the reference names and the bracketed range. Example: a dark Reflection result for
		/// ExternalMax reads as unit name, "DarkUc", "Reflection" and a "(for ...)" suffix.
		/// </summary>
		protected virtual LocalizableText GetLocalizableReferenceResultName(
			ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior spectralOperationBehavior,
			SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralRange spectralRange,
			bool withSampleMeasurementParameters = false)
		{
			var behaviorDescriptor = new LocalizableText(false, "{0}",
				GetLocalizedBehaviorString(spectralOperationBehavior, spectralMeasurementChannelType));

			var typeDescriptor = new LocalizableText(false, "{0}",
				GetLocalizedChannelTypeString(spectralMeasurementChannelType));
			object wavelengthDescriptor = new LocalizableText(false, " [{0}]",
				EnumDescriptionReflector.GetDescription(spectralRange, true).ToLocalizableText());

			var measurementTypeSuffix = this.GetLocalizedReferenceMeasurementTypeSuffix(referenceMeasurementType, spectralOperationBehavior, spectralMeasurementChannelType, withSampleMeasurementParameters);
			// Range All drops the bracketed part, which only the last shape uses.
			if (spectralRange == SpectralRange.All)
			{
				wavelengthDescriptor = "";
			}

			if (spectralMeasurementChannelType == SpectralMeasurementChannelType.Bypass &&
				spectralOperationBehavior != SpectralOperationBehavior.DarkMeasurementBehaviour)
			{
				return new LocalizableText(false, "{0} - {1} {2}",
					this.MeasurementUnit.Name, typeDescriptor, measurementTypeSuffix);
			}

			if (spectralOperationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour)
			{
				return new LocalizableText(
					false, "{0} - {1} {2} {3}",
					this.MeasurementUnit.Name, behaviorDescriptor,
					typeDescriptor, measurementTypeSuffix);
			}

			return new LocalizableText(false,
				"{0} - {1} {2} {3} {4}",
				this.MeasurementUnit.Name,
				ReferencingServiceHelper.GetLocalizableReferenceNames(this.MeasurementUnit, referenceMeasurementType, true),
				typeDescriptor, measurementTypeSuffix, wavelengthDescriptor);
		}

		/// <summary>
		/// Internal references get no suffix. Dark or bypass results of other types get "after ..."
		/// when sample parameters are used and "(for ...)" otherwise. Everything else gets no
		/// suffix.
		/// </summary>
		protected object GetLocalizedReferenceMeasurementTypeSuffix(
			ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior spectralOperationBehavior,
			SpectralMeasurementChannelType spectralChannelType, bool withSampleMeasurementParameters)
		{
			if (referenceMeasurementType == ReferenceMeasurementType.Internal)
			{
				return "";
			}

			if (withSampleMeasurementParameters)
			{
				if (spectralOperationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour ||
				    spectralChannelType == SpectralMeasurementChannelType.Bypass)
				{
					return new LocalizableText(
						true,
						"after {0}",
						ReferencingServiceHelper.GetLocalizableReferenceNames(this.MeasurementUnit, referenceMeasurementType, true));
				}
			}

			if (spectralOperationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour ||
				spectralChannelType == SpectralMeasurementChannelType.Bypass)
			{
				return new LocalizableText(
					true,
					"(for {0})",
					ReferencingServiceHelper.GetLocalizableReferenceNames(this.MeasurementUnit, referenceMeasurementType, true));
			}

			return "";
		}

		/// <summary>
		/// Maps channel types to text keys. Bypass is shown as "internal", and unlisted types fall
		/// back to their enum description.
		/// </summary>
		protected static LocalizableText GetLocalizedChannelTypeString(
			SpectralMeasurementChannelType spectralChannelType)
		{
			switch (spectralChannelType)
			{
				case SpectralMeasurementChannelType.Reflection:
					return "Reflection".ToLocalizableText();

				case SpectralMeasurementChannelType.Transmission:
					return "Transmission".ToLocalizableText();

				case SpectralMeasurementChannelType.Bypass:
					return "internal".ToLocalizableText();

				case SpectralMeasurementChannelType.Unspecified:
					return "Unspecified".ToLocalizableText();

				default:
					return EnumDescriptionReflector.GetDescription(spectralChannelType, true).ToLocalizableText();
			}
		}

		protected static LocalizableText GetLocalizedBehaviorString(
			SpectralOperationBehavior spectralOperationBehavior,
			SpectralMeasurementChannelType spectralChannelType)
		{
			// Checked before the switch: a bypass channel in minimum-reference behaviour is
			// labelled "White" rather than "Black".
			if (spectralChannelType == SpectralMeasurementChannelType.Bypass &&
				spectralOperationBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
			{
				return "White".ToLocalizableText();
			}

			switch (spectralOperationBehavior)
			{
				case SpectralOperationBehavior.DarkMeasurementBehaviour:
					return "DarkUc".ToLocalizableText();

				case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
				case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
					return "White".ToLocalizableText();

				case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
					return "Black".ToLocalizableText();

				case SpectralOperationBehavior.SampleMeasurementBehaviour:
					return "Sample".ToLocalizableText();

				default:
					return spectralOperationBehavior.ToString().ToLocalizableText();
			}
		}

		/// <summary>
		/// Returns the default map for the unit; overrides can supply another map.
		/// </summary>
		protected virtual ReferenceResultMap BuildResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			return ReferenceResultMap.BuildDefaultMap(spectralMeasurementUnit);
		}

		/// <summary>
		/// Starts from all behaviours of the requested types, removes those that belong to types
		/// not requested, and qualifies the rest against the current unit parameters. Example: for
		/// ExternalMax alone, dark and internal maximum are removed because no Internal bit is set,
		/// and minimum is removed because ExternalMin is absent, even if the ExternalMax map lists
		/// a dark.
		/// </summary>
		protected ToleranceLevel GetReferenceToleranceLevel(ReferenceMeasurementType referenceMeasurementType)
		{
			var measTypesToStateFlags =
				GetOperationBehaviorsForReferenceMeasurementType(referenceMeasurementType);
			if ((referenceMeasurementType & ReferenceMeasurementType.Internal) == ReferenceMeasurementType.Undefined)
			{
				if (measTypesToStateFlags.Contains(SpectralOperationBehavior.DarkMeasurementBehaviour))
				{
					measTypesToStateFlags.Remove(SpectralOperationBehavior.DarkMeasurementBehaviour);
				}
				if (measTypesToStateFlags.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
				{
					measTypesToStateFlags.Remove(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
				}
			}
			if ((referenceMeasurementType & ReferenceMeasurementType.ExternalMax) == ReferenceMeasurementType.Undefined)
			{
				if (measTypesToStateFlags.Contains(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour))
				{
					measTypesToStateFlags.Remove(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour);
				}
			}
			if ((referenceMeasurementType & ReferenceMeasurementType.ExternalMin) == ReferenceMeasurementType.Undefined)
			{
				if (measTypesToStateFlags.Contains(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
				{
					measTypesToStateFlags.Remove(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
				}
			}

			var unitParameter = this.SpectralMeasurementUnit.GetUnitParameter();
			return ReferencingServiceHelper.QualifySpectralReferenceResults(this.SpectralMeasurementUnit, measTypesToStateFlags,
				referenceMeasurementType, out _, out _, out _, out _,
				unitParameter, false);
		}

		/// <summary>
		/// Called after a read reports that the unit was reinitialized; empty by default.
		/// </summary>
		protected virtual void OnUnitWasReinitialized()
		{
		}

		/// <summary>
		/// Only a scan marked Invalid is rejected; scans with any other validity pass.
		/// </summary>
		protected virtual bool VerifyChannelScanIsValid(ChannelScan scans)
		{
			if (scans.Validity == ScanValidity.Invalid)
			{
				return false;
			}

			return true;
		}

		protected virtual void ActionBeforeOperationBehaviourChange(ReferenceMeasurementType referenceMeasurementType,
			SpectralOperationBehavior currentBehavior, SpectralOperationBehavior newBehavior,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}
		protected virtual void ActionAfterOperationBehaviourChange(ReferenceMeasurementType referenceMeasurementType,
			SpectralOperationBehavior oldBehaviour, SpectralOperationBehavior newBehavior,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		/// <summary>
		/// A dark measurement first waits until the lamp is off or shuttered;
		/// ActionAfterSpectralMeasurement then waits for it to come back.
		/// </summary>
		protected virtual void ActionBeforeSpectralMeasurement(ISpectralMeasurementUnit measurementUnit,
			ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior operationBehaviour,
			ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
		{
			if (operationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
			{
				ReferenceConditionProvider.WaitForLampOffOrShuttered(measurementUnit, cancellationToken, contextFlags);
			}
		}

		protected virtual void ActionAfterSpectralMeasurement(ISpectralMeasurementUnit measurementUnit,
			ReferenceMeasurementType referenceMeasurementType, SpectralOperationBehavior operationBehaviour,
			ReferencingServiceExecutionContextFlags contextFlags, CancellationToken cancellationToken)
		{
			if (operationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
			{
				ReferenceConditionProvider.WaitForLampOnOrUnshuttered(measurementUnit, cancellationToken, contextFlags);
			}
		}

		protected virtual SpectralUnitParameter DetermineIntegrationTimesForSampleMeasurement(
			SpectralMeasurementChannelType[] ignoreChannelTypes = null)
		{
			return SpectralMeasurementUnit.DetermineIntegrationTimesForSampleMeasurement(ignoreChannelTypes);
		}

		/// <summary>
		/// This method measures all <see cref="SpectralOperationBehavior" />s declared in all <see cref="ReferenceMeasurementType" />s , unless
		/// <param name="resultMap"></param>
		/// were specified which will override the <see cref="ReferenceMeasurementType" /> based ResultMap
		/// </summary>
		protected void MeasureSpectralOperationBehaviorsInResultMap(
			ReferenceMeasurementType referenceMeasurementType,
			List<Spectrum> moduleSpectra,
			CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags, SpectralOperationResultMap resultMap = null)
		{
			// A passed map replaces the map for the type; the nested dark measurement further down
			// relies on this.
			SpectralOperationResultMap resultsForCurrentMeasurement = resultMap ?? this.ReferenceResultMap[referenceMeasurementType];
			foreach (var operationBehaviour in resultsForCurrentMeasurement)
			{
				var stopWatch = Stopwatch.StartNew();
				var isOptional = operationBehaviour.Value.Optional;
				var withSampleMeasurementParameters = operationBehaviour.Value.WithSampleMeasurementParameters;
				List<SpectralOperationBehavior> missingReferences = new List<SpectralOperationBehavior>();
				KeyedSpectralStatusFlagCollection outFlagsDurationTimeoutExceeded =
					new KeyedSpectralStatusFlagCollection();
				KeyedSpectralStatusFlagCollection outFlagsDistanceTimeoutExceeded =
					new KeyedSpectralStatusFlagCollection();
				// The consistency check runs again for each behaviour, because measuring the
				// previous behaviour may have changed which references are missing or timed out.
				this.SpectralMeasurementUnit.CheckReferencesAreConsistent(missingReferences,
					outFlagsDurationTimeoutExceeded, outFlagsDistanceTimeoutExceeded);

				// An optional non-dark behaviour is skipped when its reference is neither missing
				// nor past either timeout.
				if (operationBehaviour.Key != SpectralOperationBehavior.DarkMeasurementBehaviour
					&& !missingReferences.Contains(operationBehaviour.Key)
					&& !outFlagsDurationTimeoutExceeded.Contains(operationBehaviour.Key)
					&& !outFlagsDistanceTimeoutExceeded.Contains(operationBehaviour.Key)
					&& isOptional)
				{
					Logger.Information(GetLoggingCatecory(),
						$"Skipping optional {operationBehaviour.Key}, since it is not missing!");
					continue;
				}

				// An optional dark is left to the minimum reference when the ExternalMin map also
				// has a dark, this call measures ExternalMax, and the type from the last prepare
				// includes ExternalMin.
				bool dependOnMinReference =
					operationBehaviour.Key == SpectralOperationBehavior.DarkMeasurementBehaviour
					&& this.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMin)
					&& this.ReferenceResultMap[ReferenceMeasurementType.ExternalMin].ContainsKey(operationBehaviour.Key)
					&& referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax)
					&& this.ReferenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin)
					&& isOptional;

				// That deferral applies only when the dark is missing or past the distance
				// timeout.
				if ((missingReferences.Contains(operationBehaviour.Key) || outFlagsDistanceTimeoutExceeded.Contains(operationBehaviour.Key)) && dependOnMinReference)
				{
					Logger.Information(GetLoggingCatecory(),
						"Skipping dark measurement because it will be done on minimum reference!");
					continue;
				}

				// An optional dark that is neither missing nor timed out is still measured if any
				// behaviour in either timeout collection carries Invalid_DistanceOutOfRange;
				// otherwise it is skipped.
				if (operationBehaviour.Key == SpectralOperationBehavior.DarkMeasurementBehaviour
					&& isOptional
					&& !missingReferences.Contains(operationBehaviour.Key)
					&& !outFlagsDurationTimeoutExceeded.Contains(operationBehaviour.Key)
					&& !outFlagsDistanceTimeoutExceeded.Contains(operationBehaviour.Key))
				{
					if (!outFlagsDurationTimeoutExceeded.Any(bh => bh.Value.HasFlag(SpectralStatusFlags.Invalid_DistanceOutOfRange)))
					{
						if (!outFlagsDistanceTimeoutExceeded.Any(bh => bh.Value.HasFlag(SpectralStatusFlags.Invalid_DistanceOutOfRange)))
						{
							Logger.Information(GetLoggingCatecory(),
								"Skipping optional dark measurement!");
							continue;
						}
					}

				}

				// Cancellation is checked before the unit's behaviour is changed.
				cancellationToken.ThrowIfCancellationRequested();
				var currentBehavior = this.SpectralMeasurementUnit.OperationBehaviour;
				// The hooks receive the previous and the new behaviour; the after hook reads the
				// new one back from the unit.
				ActionBeforeOperationBehaviourChange(referenceMeasurementType, currentBehavior,
					operationBehaviour.Key, contextFlags);
				this.SpectralMeasurementUnit.OperationBehaviour = operationBehaviour.Key;
				ActionAfterOperationBehaviourChange(referenceMeasurementType, currentBehavior, this.SpectralMeasurementUnit.OperationBehaviour, contextFlags);

				// Parameters are read after the behaviour change, then adjusted per case below
				// before being written back to the unit.
				var unitParameter = this.SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
				if (this.SpectralMeasurementUnit.OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
				{
					bool bypassTimesChanged;
					try
					{
						// A DataServiceException triggers one device reset and one retry; if the
						// retry fails, that exception propagates.
						bypassTimesChanged = AdaptIntegrationTimesForSequentialDoubleBeam(referenceMeasurementType, contextFlags);
					}
					catch (DataServiceException dex)
					{
						Logger.Error(GetLoggingCatecory(),
							$"There was an error during integration time determination, the device will be resetted: {dex.GetWellFormatedExceptionTree()}");
						ResetDevice();
						bypassTimesChanged = AdaptIntegrationTimesForSequentialDoubleBeam(referenceMeasurementType, contextFlags);
						Logger.Warning(GetLoggingCatecory(),
							"The device was successfully resetted during reference measurement!");
					}
					unitParameter = this.SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
					// The new bypass times drop the stored dark, so one is taken at them before the
					// shot, as on the external maximum.
					if (bypassTimesChanged)
					{
						// The nested call measures only a dark, over every module identifier of
						// the current map, and collects no module spectra.
						MeasureSpectralOperationBehaviorsInResultMap(referenceMeasurementType, null, cancellationToken, contextFlags,
							new SpectralOperationResultMap(referenceMeasurementType) { [SpectralOperationBehavior.DarkMeasurementBehaviour] = resultsForCurrentMeasurement.GetAllModuleIdentifiers().ToList() });
					}
				}

				else if (referenceMeasurementType == ReferenceMeasurementType.Internal)
				{
					// For internal references, each module gets, by index, the sample-measurement
					// integration time paired with the reference-measurement average.
					for (var index = 0; index < unitParameter.ModuleParameters.Count; index++)
					{
						unitParameter.ModuleParameters[index].IntegrationTime.Value = unitParameter.SampleMeasurementModuleIntegrationTimesMs[index];
						unitParameter.ModuleParameters[index].Average.Value = unitParameter.ReferenceMeasurementAverages[index];
					}
				}
				else if (referenceMeasurementType == ReferenceMeasurementType.ExternalMin ||
						 referenceMeasurementType == ReferenceMeasurementType.ExternalMax)
				{
					// For a single external type, only dark measurements change parameters. They
					// use sample or reference times and averages, depending on the entry's
					// WithSampleMeasurementParameters flag; other behaviours keep what the unit
					// already has.
					if (this.SpectralMeasurementUnit.OperationBehaviour == SpectralOperationBehavior.DarkMeasurementBehaviour)
					{
						for (var index = 0; index < unitParameter.ModuleParameters.Count; index++)
						{
							if (withSampleMeasurementParameters)
							{
								unitParameter.ModuleParameters[index].IntegrationTime.Value = unitParameter.SampleMeasurementModuleIntegrationTimesMs[index];
								unitParameter.ModuleParameters[index].Average.Value = unitParameter.SampleMeasurementAverages[index];
							}
							else
							{
								unitParameter.ModuleParameters[index].IntegrationTime.Value = unitParameter.ReferenceMeasurementModuleIntegrationTimesMs[index];
								unitParameter.ModuleParameters[index].Average.Value = unitParameter.ReferenceMeasurementAverages[index];
							}
						}
					}
				}

				this.SpectralMeasurementUnit.SetUnitParameter(unitParameter);
				ActionBeforeSpectralMeasurement(this.SpectralMeasurementUnit, referenceMeasurementType,
					operationBehaviour.Key, contextFlags, cancellationToken);
				// Read back after the hook, so the log shows the times that are actually set.
				var cmdUnitParameters =
					this.SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter();
				Logger.Information(
					GetLoggingCatecory(),
					$"Measuring {operationBehaviour.Key} with {string.Join("/", cmdUnitParameters.GetIntegrationTimes())}", ForceLogging);
				ChannelScan scan;
				bool wasReinitialized;
				try
				{
					scan = ReadReferenceSpectrum(out wasReinitialized, contextFlags);
					cancellationToken.ThrowIfCancellationRequested();
				}
				catch
				{
					// After a failed or cancelled read, the after hook still runs, with
					// CancellationToken.None so that restoring the lamp is not cut short by the
					// same cancellation; the original exception is then rethrown.
					ActionAfterSpectralMeasurement(this.SpectralMeasurementUnit, referenceMeasurementType,
						operationBehaviour.Key, contextFlags, CancellationToken.None);
					throw;
				}
				ActionAfterSpectralMeasurement(this.SpectralMeasurementUnit, referenceMeasurementType,
					operationBehaviour.Key, contextFlags, cancellationToken);

				if (wasReinitialized)
				{
					OnUnitWasReinitialized();
				}

				// An invalid scan aborts the whole loop with a localizable error.
				if (!VerifyChannelScanIsValid(scan))
				{
					throw new LocalizableException(
						new LocalizableText($"ERR_SCAN_VALIDITY"));
				}

				// Module identifiers and the sample-parameter flag come from the map entry for the
				// unit's current behaviour.
				var resultCollection = this.BuildSpectrumResults(resultsForCurrentMeasurement[SpectralMeasurementUnit.OperationBehaviour].ModuleIdentifiers,
					scan.GetSpectralChannelDataArray().ToList(),
					referenceMeasurementType, null, resultsForCurrentMeasurement[SpectralMeasurementUnit.OperationBehaviour].WithSampleMeasurementParameters);
				// The collection for the type is created on first use, so several behaviours add
				// to one collection.
				if (!this.Results.ContainsKey(referenceMeasurementType))
				{
					this.Results.Add(referenceMeasurementType, new ResultCollection());
				}

				this.Results[referenceMeasurementType].AddRange(resultCollection);
				Logger.Information(GetLoggingCatecory(),
					$"Measured {operationBehaviour.Key} in {stopWatch.ElapsedMilliseconds}ms...", ForceLogging);
			}
		}

		/// <summary>
		/// Returns null when the determination returns null.
		/// </summary>
		public double[] GetIntegrationTimesForSampleMeasurement()
		{
			return DetermineIntegrationTimesForSampleMeasurement()
				?.GetIntegrationTimes();
		}

		/// <summary>
		/// Keeps the current parameters across a reset: they are read first, then set, applied, and
		/// set once more.
		/// </summary>
		protected void ResetDevice()
		{
			try
			{
				var unitparameter = this.MeasurementUnit.GetUnitParameter();
				this.MeasurementUnit.Reset();
				this.MeasurementUnit.SetUnitParameter(unitparameter);
				this.MeasurementUnit.ApplyParameter();
				this.MeasurementUnit.SetUnitParameter(unitparameter);
			}
			catch (Exception ex)
			{
				Logger.Error(GetLoggingCatecory(),
					$"Could not reset the device during reference measurement: {ex.GetWellFormatedExceptionTree()}");
				throw;
			}
		}

		/// <summary>
		/// The base implementation reads with retries and reports through the out parameter whether
		/// the unit was reinitialized.
		/// </summary>
		protected virtual ChannelScan ReadReferenceSpectrum(out bool wasReinitialized,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
			return this.SpectralMeasurementUnit.ReadWithRetries(true, out wasReinitialized);
		}

		/// <summary>
		/// Acts only when the type is exactly ExternalMax or Internal and the unit is in internal
		/// maximum behaviour; in all other cases it returns false. Otherwise it returns whether the
		/// bypass integration time was adjusted.
		/// </summary>
		protected bool AdaptIntegrationTimesForSequentialDoubleBeam(
			ReferenceMeasurementType referenceMeasurementType,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
			if (referenceMeasurementType == ReferenceMeasurementType.ExternalMax ||
				referenceMeasurementType == ReferenceMeasurementType.Internal)
			{
				if (this.SpectralMeasurementUnit.OperationBehaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
				{
					// Target and tolerance are the midpoint and half-width of the warning window,
					// as fractions. Example: a warning minimum of 50 and maximum of 90 give a
					// target of 140 / 200 = 0.7 and a tolerance of 40 / 200 = 0.2.
					var desiSignalLevelIn = (this.SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent +
											 this.SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
					var tolSignalLevelIn = (this.SpectralMeasurementUnit.ReferenceVerification.WarningMaxSignalLevelPercent -
											this.SpectralMeasurementUnit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
					Logger.Information(this.GetLoggingCatecory(),
						$"Adjusting sequential bypass integration time for {this.SpectralMeasurementUnit.Name} ({SpectralMeasurementChannelType.Bypass})...");
					var needSampleMeasurement =
						this.SpectralMeasurementUnit.HasValuesForOrDoNotNeedAny4SampleMeasurement(
							this.SpectralMeasurementUnit.OperationBehaviour, ModuleCompensationFlags.None);
					// Captured before the determination, so that changes can be logged per source.
					var oldIntegrationTimes = this.SpectralMeasurementUnit.SpectrumSources.ToDictionary(x => x, x => x.IntegrationTimeMs);
					this.SpectralMeasurementUnit.DetermineIntegrationTime(
						SpectralMeasurementChannelType.Bypass,
						desiSignalLevelIn,
						tolSignalLevelIn,
						-1,
						ApplicationSettings.IsDebug() ? int.MaxValue : 20,
						out var isAdjusted,
						false, false);

					// Dependent modules are adjusted first; then each bypass module's new time
					// also becomes its reference-measurement time.
					var unitParameter = this.SpectralMeasurementUnit.GetUnitParameter().ToSpectralUnitParameter().AdjustIntegrationTimesOfDependentModules();
					for (int i = 0; i < unitParameter.ModuleParameters.Count; ++i)
					{
						if (unitParameter.ModuleParameters[i].ModuleType == SpectralMeasurementChannelType.Bypass)
						{
							unitParameter.ReferenceMeasurementModuleIntegrationTimesMs[i] = unitParameter.ModuleParameters[i].IntegrationTime.Value;
						}
					}

					this.SpectralMeasurementUnit.SetUnitParameter(unitParameter);
					// If no adjustment was made, or HasValuesForOrDoNotNeedAny4SampleMeasurement
					// returned false, the method returns without logging the warning or calling
					// the hook.
					if (!isAdjusted || !needSampleMeasurement)
					{
						return isAdjusted;
					}
					var newIntegrationTimes = this.SpectralMeasurementUnit.SpectrumSources.ToDictionary(x => x, x => x.IntegrationTimeMs);
					var sb = new StringBuilder();
					sb.Append("Bypass integration times for '" + this.SpectralMeasurementUnit.Name + "' were changed during reference measurement!" + Environment.NewLine);
					// Logs the old and new time of each source with two decimals.
					foreach (var spectrumSource in oldIntegrationTimes.Keys)
					{
						var oldIntegrationTime = oldIntegrationTimes[spectrumSource];
						var newIntegrationTime = newIntegrationTimes[spectrumSource];
						sb.Append($"'{spectrumSource.Name}': {oldIntegrationTime.ToString("F2")} ms > {newIntegrationTime.ToString("F2")} ms" + Environment.NewLine);
					}
					Logger.Warning(this.GetType().Name, sb.ToString());
					this.OnBypassIntegrationTimeChangedOnInternalReference();
					return true;
				}
			}
			return false;
		}

		protected virtual void OnBypassIntegrationTimeChangedOnInternalReference()
		{
		}

		/// <summary>
		/// The result name is either localized now or kept as the plain string form of the
		/// localizable text.
		/// </summary>
		private string GetReferenceResultResultName(ReferenceMeasurementType refMeasType,
			SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralChannelType,
			SpectralRange spectralRange, bool withSampleMeasurementParameters)
		{
			if (this._createLocalizedResultNames)
				return this.GetLocalizableReferenceResultName(refMeasType, spectralOperationBehavior,
					spectralChannelType, spectralRange, withSampleMeasurementParameters).Localize();
			else
				return (string) this.GetLocalizableReferenceResultName(refMeasType, spectralOperationBehavior,
				spectralChannelType, spectralRange, withSampleMeasurementParameters);

		}

		/// <summary>
		/// Collects behaviours in the order Internal, ExternalMax, ExternalMin, for each requested
		/// flag present in the map, and removes duplicates. A fresh list is returned, so callers
		/// may remove entries from it.
		/// </summary>
		private List<SpectralOperationBehavior> GetOperationBehaviorsForReferenceMeasurementType(
			ReferenceMeasurementType referenceMeasurementType)
		{
			var measTypesToStateFlags = new List<SpectralOperationBehavior>();
			if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.Internal) &&
				this.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.Internal))
			{
				measTypesToStateFlags.AddRange(this.ReferenceResultMap[ReferenceMeasurementType.Internal]
					.GetSpectralOperationBehaviours());
			}
			if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMax) &&
			    this.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMax))
			{
				measTypesToStateFlags.AddRange(this.ReferenceResultMap[ReferenceMeasurementType.ExternalMax]
					.GetSpectralOperationBehaviours());
			}
			if (referenceMeasurementType.HasFlag(ReferenceMeasurementType.ExternalMin) &&
			    this.ReferenceResultMap.ContainsKey(ReferenceMeasurementType.ExternalMin))
			{
				measTypesToStateFlags.AddRange(this.ReferenceResultMap[ReferenceMeasurementType.ExternalMin]
					.GetSpectralOperationBehaviours());
			}
			return measTypesToStateFlags.Distinct().ToList();
		}

		/// <summary>
		/// On accept, the unit's current sample and reference arrays are copied into the snapshot,
		/// and the sample values become its module integration times and averages. On reject, the
		/// snapshot is applied as it was taken. Either way, the beam state is restored afterwards
		/// and AntiSolarization is called.
		/// </summary>
		private void PopSpectralUnitParameters(bool acceptReferenceMeasurement = false)
		{
			if (acceptReferenceMeasurement)
			{
				PushedUnitParameters.SampleMeasurementModuleIntegrationTimesMs =
					this.SpectralMeasurementUnit.SampleMeasurementModuleIntegrationTimesMs.ShallowCopy();
				PushedUnitParameters.SampleMeasurementAverages =
					this.SpectralMeasurementUnit.SampleMeasurementAverages.ShallowCopy();
				PushedUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs =
					this.SpectralMeasurementUnit.ReferenceMeasurementModuleIntegrationTimesMs.ShallowCopy();
				PushedUnitParameters.ReferenceMeasurementAverages =
					this.SpectralMeasurementUnit.ReferenceMeasurementAverages.ShallowCopy();
				PushedUnitParameters.SampleMeasurementIntegrationTimeFactors =
					this.SpectralMeasurementUnit.SampleMeasurementIntegrationTimeFactors.ShallowCopy();

				PushedUnitParameters.SetIntegrationTimeAndAverage(PushedUnitParameters.SampleMeasurementModuleIntegrationTimesMs,
					PushedUnitParameters.SampleMeasurementAverages);
			}

			SpectralMeasurementUnit.SetUnitParameter(PushedUnitParameters);
			Logger.Information(GetLoggingCatecory(),
				"Module parameters (sample): IT=" +
				$"{string.Join("/", PushedUnitParameters.SampleMeasurementModuleIntegrationTimesMs)}" +
				", AVG=IT=" + $"{string.Join("/", PushedUnitParameters.SampleMeasurementAverages)}", ForceLogging);
			Logger.Information(GetLoggingCatecory(),
				"Module parameters (reference): IT=" +
				$"{string.Join("/", PushedUnitParameters.ReferenceMeasurementModuleIntegrationTimesMs)}" +
				", AVG=IT=" + $"{string.Join("/", PushedUnitParameters.ReferenceMeasurementAverages)}", ForceLogging);
			Logger.Information(GetLoggingCatecory(),
				"Module parameters: IT=" +
				$"{string.Join("/", PushedUnitParameters.ModuleParameters.Select(mp => mp.IntegrationTime))}" +
				", AVG=IT=" + $"{string.Join("/", PushedUnitParameters.ModuleParameters.Select(mp => mp.Average))}", ForceLogging);

			if (this.OldDefaultMeasuringBeamState.HasValue)
			{
				this.SpectralMeasurementUnit.DefaultMeasuringBeamState = (MeasuringBeamState) this.OldDefaultMeasuringBeamState;
			}
			this.SpectralMeasurementUnit.AntiSolarization();
		}

		#endregion

		#region Accessory classes

		/// <summary>
		/// Identifies a result by a text key; equality and hashing use only that text.
		/// </summary>
		protected class ReferenceResultKey : IEquatable<ReferenceResultKey>
		{
			private readonly string _key;

			public ReferenceResultKey(bool createInterlinkedReferenceSpectra,
				string measurementUnitName,
				ReferenceMeasurementType referenceMeasurementType,
				SpectralMeasurementChannelType spectralMeasurementChannelType,
				SpectralOperationBehavior spectralOperationBehavior, SpectralRange spectralRange,
				bool withSampleMeasurementParameters = false)
			{
				CreateInterlinkedReferenceSpectra = createInterlinkedReferenceSpectra;
				MeasurementUnitName = measurementUnitName;
				ReferenceMeasurementType = referenceMeasurementType;
				SpectralMeasurementChannelType = spectralMeasurementChannelType;
				SpectralOperationBehavior = spectralOperationBehavior;
				SpectralRange = spectralRange;
				WithSampleMeasurementParameters = withSampleMeasurementParameters;
				// Interlinked keys leave out the range. Example: unit "U1", ExternalMax,
				// Reflection, dark, not interlinked, range All gives
				// "U1_ExternalMax_Reflection_DarkMeasurementBehaviour_All". The interlinked form
				// drops "_All", and sample parameters append "_SampleParameters".
				_key =
					this.CreateInterlinkedReferenceSpectra
						? $"{this.MeasurementUnitName}_{this.ReferenceMeasurementType}_{this.SpectralMeasurementChannelType}_{this.SpectralOperationBehavior}"
						: $"{this.MeasurementUnitName}_{this.ReferenceMeasurementType}_{this.SpectralMeasurementChannelType}_{this.SpectralOperationBehavior}_{this.SpectralRange}";
					
				if(this.WithSampleMeasurementParameters)
				{
					this._key += $"_SampleParameters";
				}
			}

			public bool CreateInterlinkedReferenceSpectra { get; }

			public string MeasurementUnitName { get; }

			public ReferenceMeasurementType ReferenceMeasurementType { get; }

			public SpectralMeasurementChannelType SpectralMeasurementChannelType { get; }
			public SpectralOperationBehavior SpectralOperationBehavior { get; }

			public SpectralRange SpectralRange { get; }

			public bool WithSampleMeasurementParameters { get; }

			public override string ToString() => this._key;

			public override bool Equals(object obj) => this.Equals(obj as ReferenceResultKey);

			/// <summary>
			/// A null other compares false, because the key text is never null.
			/// </summary>
			public bool Equals(ReferenceResultKey other) => this._key == other?._key;

			public override int GetHashCode() => this._key.GetHashCode();

			/// <summary>
			/// Goes through EqualityComparer.Default, which treats two nulls as equal and otherwise
			/// calls Equals.
			/// </summary>
			public static bool operator ==(ReferenceResultKey left, ReferenceResultKey right) =>
				EqualityComparer<ReferenceResultKey>.Default.Equals(left, right);

			public static bool operator !=(ReferenceResultKey left, ReferenceResultKey right) => !(left == right);
		}

		#endregion
	}
}
