/*
 * Manages the reference (compensation) data for a measurement unit's spectral sources, with one
 * compensation object per spectral spectrum source. The constructor creates or reuses these
 * objects and links them to one shared verification settings instance. Load, save and reset then
 * move reference data between the compensation objects, each source's stored ReferenceData and
 * externally supplied per-module data. Any failed load resets every reference. Further helpers
 * copy averages and integration times from the references onto the sources, and GetTimes works out
 * when a reference was measured and when it expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Compensation;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
namespace CALREFEN.Driver.Spectrometer
{
	/// <summary>
	///   Provides access to the compensation data (references) of the spectrum sources of a measurement unit.
	/// </summary>
	public class MeasurementUnitCompensationInfo
	{
		/// <summary>
		///   The distance compensation a measurement unit applies (held by SpectralMeasurementUnitBase.CompensationSetting).
		/// </summary>
		public enum DistanceCompensationSetting
		{
		}

		#region private member
		/// <summary>
		/// Kept so that ResetReferences can enumerate the same sources again; only
		/// SpectralSpectrumSource items are ever used.
		/// </summary>
		private readonly IEnumerable<ISpectrumSource> _spectrumSources;
		private readonly bool _switchExternalMinAndMaxRefForTransmission;
		private readonly bool _requiresInternalMaximumReference;
		#endregion

		#region constructors
		public MeasurementUnitCompensationInfo(IEnumerable<ISpectrumSource> spectrumSources, bool switchExternalMinAndMaxRefForTransmission, bool requiresInternalMaximumReference, IInterpolationSettings iis)
		{
			// One settings object is created here and handed to every source and compensation, so
			// a later change to its values is seen by all of them.
			ReferenceVerification = new ReferenceMeasurementSettings();
			_spectrumSources = spectrumSources;
			_switchExternalMinAndMaxRefForTransmission = switchExternalMinAndMaxRefForTransmission;
			_requiresInternalMaximumReference = requiresInternalMaximumReference;
			SpectrumSourceCompensationList = new List<SpectrumSourceCompensation>();
			foreach (SpectralSpectrumSource spectrumSource in _spectrumSources.OfType<SpectralSpectrumSource>())
			{

				spectrumSource.ReferenceVerification = ReferenceVerification;
				// An existing compensation is reused only when it belongs to the same module
				// serial, compared case-insensitively; a missing one or one from another module is
				// replaced by a new compensation.
				if (spectrumSource.SourceCompensation == null ||  string.Compare(spectrumSource.SourceCompensation.ModuleSerial, spectrumSource.ModuleSerial, StringComparison.InvariantCultureIgnoreCase) != 0 )
					spectrumSource.SourceCompensation = new SpectrumSourceCompensation(spectrumSource, ReferenceVerification, _switchExternalMinAndMaxRefForTransmission, iis);
				else
					spectrumSource.SourceCompensation.UpdateReferenceVerification(spectrumSource, ReferenceVerification, iis);

				SpectrumSourceCompensationList.Add(spectrumSource.SourceCompensation);
			}
			// Starts cleared; only LoadReferences sets this flag.
			NonMatchingReferenceDuringLastLoad = false;
		}
		#endregion

		#region public properties
		/// <summary>
		/// Contains one entry per spectral spectrum source, in enumeration order; index-based
		/// getters below address entries by this order.
		/// </summary>
		public List<SpectrumSourceCompensation> SpectrumSourceCompensationList { get; private set; }

		public bool NonMatchingReferenceDuringLastLoad { get; private set; }

		/// <summary>
		/// Read by GetTimes for refresh and deferment periods; it is also passed to compensations
		/// when they are created or reset.
		/// </summary>
		public ReferenceMeasurementSettings ReferenceVerification;
		#endregion

		#region public helper
		public void ResetReferences(IInterpolationSettings iis)
		{
			// The list is rebuilt rather than cleared, so a list obtained earlier from the
			// property keeps its old entries.
			SpectrumSourceCompensationList = new List<SpectrumSourceCompensation>();
			foreach (SpectralSpectrumSource spectrumSource in _spectrumSources.OfType<SpectralSpectrumSource>())
			{
				// Hardware-specific wave trace data of each module is removed before its
				// compensation is reset or recreated.
				WaveTrace.RemoveHardwareSpecificData(spectrumSource?.Module as SpectralModuleBase);
				if (spectrumSource.SourceCompensation == null)
					spectrumSource.SourceCompensation = new SpectrumSourceCompensation(spectrumSource, ReferenceVerification, _switchExternalMinAndMaxRefForTransmission, iis);
				else
					spectrumSource.SourceCompensation.Reset(spectrumSource, ReferenceVerification, iis);

				SpectrumSourceCompensationList.Add(spectrumSource.SourceCompensation);
			}
		}

		/// <summary>
		/// Returns false and resets all references if any compensation fails to load. When
		/// compensationData is null, each compensation reloads from its source's own stored
		/// ReferenceData instead.
		/// </summary>
		public bool LoadReferences(IEnumerable<SpectrumSourceCompensationData> compensationData, IInterpolationSettings iis)
		{
			NonMatchingReferenceDuringLastLoad = false;
			bool nonMatchingReferenceDuringLastLoad = false;
			foreach (SpectrumSourceCompensation compDest in SpectrumSourceCompensationList)
			{
				if (compensationData != null)
				{
					foreach (SpectrumSourceCompensationData data in compensationData)
					{
						// Supplied data is matched to a compensation by module serial, compared
						// case-insensitively.
						if (string.Compare(compDest.SpectrumSource.ModuleSerial, data.ModuleSerial, true) != 0)
							continue;

						bool sourceTypeMatches;
						// Transmission sources accept only behaviours tagged with exactly their
						// type, while other sources also accept the All type. Behaviours that are
						// null or lack extended info are ignored, so a data set with none left
						// counts as matching.
						if (compDest.SpectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
							sourceTypeMatches = data.Where(compBehaviour => compBehaviour != null && compBehaviour.ExtendedInfo != null)
								.All(compBehaviour => compBehaviour.ExtendedInfo.SourceType == compDest.SpectrumSource.SpectralType);
						else
							sourceTypeMatches = data.Where(compBehaviour => compBehaviour != null && compBehaviour.ExtendedInfo != null)
								.All(compBehaviour => compBehaviour.ExtendedInfo.SourceType == SpectralMeasurementChannelType.All || compBehaviour.ExtendedInfo.SourceType == compDest.SpectrumSource.SpectralType);

						if (sourceTypeMatches)
						{
							// Only the first matching data set is loaded; if none matches, this
							// compensation keeps its current references and no failure is
							// recorded.
							if (!SpectrumSourceCompensation.LoadReferences(compDest, data))
							{
								nonMatchingReferenceDuringLastLoad = true;
								NonMatchingReferenceDuringLastLoad = true;
							}
							break;
						}
					}
					// With supplied data, the stored-data path below is never taken for any
					// compensation.
					continue;
				}
				if (!compDest.LoadReferences(compDest.SpectrumSource.ReferenceData))
				{
					nonMatchingReferenceDuringLastLoad = true;
					// Here the public flag mirrors whether any compensation reports a non-matching
					// load.
					NonMatchingReferenceDuringLastLoad = SpectrumSourceCompensationList.Any(comp => comp.NonMatchingReferenceDuringLastLoad);
				}
			}

			if (nonMatchingReferenceDuringLastLoad) {
				// Reset happens after the whole loop, so one failure discards references that did
				// load successfully; the public flag is not cleared by this reset.
				ResetReferences(iis);
			}
			return !nonMatchingReferenceDuringLastLoad;
		}

		public void SynchronizeMeasParaWithSpectrumSources(bool useManualIntegrationTimeSampleMeasurement, bool useManualIntegrationTimeReferenceMeasurement)
		{
			// Sample average and integration time are copied first; the reference and sample
			// module integration times are then overwritten unless manual mode is requested.
			TransferMeasurementParameterToSpectrumSource();
			foreach (SpectrumSourceCompensation compensation in SpectrumSourceCompensationList)
			{
				SpectralSpectrumSource spectrumSource = compensation.SpectrumSource as SpectralSpectrumSource;
				if (!useManualIntegrationTimeReferenceMeasurement)
				{
					double referenceIntegrationTime = compensation.GetIntegrationTimeMs(true, _requiresInternalMaximumReference);
					// Values of zero or less mean the reference provides no time, so the current
					// setting stays.
					if (referenceIntegrationTime > 0d)
						spectrumSource.ReferenceMeasurementModuleIntegrationTimeMs = spectrumSource.GetIntegFlash(referenceIntegrationTime);
				}
				if (!useManualIntegrationTimeSampleMeasurement)
				{
					double sampleIntegrationTime = compensation.GetIntegrationTimeMs(false, _requiresInternalMaximumReference);
					if (sampleIntegrationTime > 0d)
						spectrumSource.SampleMeasurementModuleIntegrationTimeMs = spectrumSource.GetIntegFlash(sampleIntegrationTime);
				}
			}
		}

		public Spectrum[,] GetReferencesAsSpectra()
		{
			// The result has one row per compensation and one column per reference spectrum; with
			// no compensations an empty 0x0 array is returned.
			int sourceCount = SpectrumSourceCompensationList.Count;
			if (sourceCount <= 0)
				return new Spectrum[0, 0];
			// Every compensation must supply exactly six references, otherwise
			// DataServiceException is thrown.
			int referenceCount = 6;
			Spectrum[,] spectra = new Spectrum[sourceCount, referenceCount];
			for (int i = 0; i < sourceCount; i++)
			{
				SpectrumCollection references = SpectrumSourceCompensationList[i].GetReferences();
				if (references.Count != referenceCount)
					throw new DataServiceException("invalid reference values");
				for (int j = 0; j < referenceCount; j++)
					spectra[i, j] = references[j];
			}
			return spectra;
		}

		public IEnumerable<SpectrumSourceCompensationData> GetReferences()
		{
			List<SpectrumSourceCompensationData> references = new List<SpectrumSourceCompensationData>();
			foreach (SpectrumSourceCompensation compensation in SpectrumSourceCompensationList)
				references.Add(new SpectrumSourceCompensationData(compensation.SpectrumSource.ModuleSerial, compensation.GetReferences()));
			return references;
		}

		public bool SaveReferences()
		{
			foreach (SpectrumSourceCompensation compensation in SpectrumSourceCompensationList)
				compensation.SpectrumSource.ReferenceData = compensation.SaveReferences();
			return true;
		}

		public void TransferMeasurementParameterToSpectrumSource()
		{
			foreach (SpectrumSourceCompensation compensation in SpectrumSourceCompensationList)
			{
				// A first argument of false requests the sample-side value. Zero means none is
				// available and leaves the source unchanged.
				uint average = compensation.GetAverage(false, _requiresInternalMaximumReference);
				if (average > 0u)
					compensation.SpectrumSource.Average = average;
				double integrationTime = compensation.GetIntegrationTimeMs(false, _requiresInternalMaximumReference);
				if (integrationTime > 0d)
					compensation.SpectrumSource.IntegrationTimeMs = (compensation.SpectrumSource as SpectralSpectrumSource).GetIntegFlash(integrationTime);
			}
		}

		public double GetIntTimeOrFlashNumbFromReference(int index)
		{
			// An index beyond the list returns 0 instead of throwing.
			if (SpectrumSourceCompensationList.Count <= index)
				return 0d;
			double integrationTime = SpectrumSourceCompensationList[index].GetIntegrationTimeMs(true, _requiresInternalMaximumReference);
			SpectralSpectrumSource spectrumSource = SpectrumSourceCompensationList[index].SpectrumSource as SpectralSpectrumSource;
			// Converts through GetIntegFlash only for spectral sources with a positive time;
			// otherwise the raw value from the reference is returned.
			if (spectrumSource != null && integrationTime > 0d)
				return spectrumSource.GetIntegFlash(integrationTime);
			return integrationTime;
		}

		public uint GetAverageFromReference(int index)
		{
			if (SpectrumSourceCompensationList.Count <= index)
				return 0u;
			// Returns the reference-side average, or 0 when the index is beyond the list.
			return SpectrumSourceCompensationList[index].GetAverage(true, _requiresInternalMaximumReference);
		}

		public void GetTimes(SpectralOperationBehavior opBeh, out DateTime? measurementTime, out DateTime? expirationTime)
		{
			measurementTime = null;
			expirationTime = null;
			foreach (SpectrumSourceCompensation compensation in SpectrumSourceCompensationList)
			{
				// In bypass mode only bypass compensations are considered; the first compensation
				// with a non-empty buffer decides both times, and if none has one both stay null.
				if (opBeh == SpectralOperationBehavior.BypassReference && !compensation.IsBypass)
					continue;
				ModuleCompensationBuffer buffer = compensation.GetCompensationBuffer(opBeh);
				if (buffer == null || buffer.IsEmpty)
					continue;

				measurementTime = buffer.StampOfRaw;
				// Without verification settings only the measurement time is reported.
				if (ReferenceVerification == null)
					return;

				int validitySeconds = 0;
				switch (opBeh)
				{
					case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
					case SpectralOperationBehavior.BypassReference:
						validitySeconds = ReferenceVerification.MaxRefreshTimeInSecondsForInternalReference;
						if (validitySeconds > 0)
							validitySeconds += ReferenceVerification.DefermentPeriodForInternalReference;
						break;
					case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
					case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
						validitySeconds = ReferenceVerification.MaxRefreshTimeInSecondsForExternalReference;
						if (validitySeconds > 0)
							validitySeconds += ReferenceVerification.DefermentPeriodForExternalReference;
						break;
				}
				// Behaviours not listed above, or a refresh time of zero, leave the expiration
				// time null, meaning the reference does not expire.
				if (validitySeconds > 0)
					expirationTime = measurementTime + TimeSpan.FromSeconds(validitySeconds);
				return;
			}
		}
		#endregion
	}
}
