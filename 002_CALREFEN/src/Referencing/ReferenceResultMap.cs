/*
 * Builds and queries a per-unit plan that says, for each reference measurement type (ExternalMax,
 * ExternalMin, Internal), which spectral operation behaviours run and on which spectrum-source
 * modules. The public BuildDefaultMap overloads pick a layout from the unit's kind. Each private
 * builder gathers module lists with BuildModuleIdentifiers, which filters the unit's spectrum
 * sources by channel type and stamps each match with a behaviour.
 * HasAdditionDarkMeasurementForSampleParameters, MeasureDarkOnExternalMax and
 * MeasureDarkOnExternalMin read unit settings that decide whether an extra dark assignment is
 * attached and which flag the dark entries carry. Callers then query the finished map with
 * GetIncludedReferenceTypesAsMask and GetIncludedOperationBehaviours.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Referencing
{
	using Math = System.Math;
	/// <summary>
	/// Keyed by reference measurement type. Each value is the SpectralOperationResultMap for that
	/// type, whose keys are behaviours and whose values are BehaviorModuleAssignment entries. The
	/// builders add each type at most once, since Dictionary.Add, which the collection initialisers
	/// also use, throws on a duplicate key. A missing key means that reference type is not part of
	/// the plan for this unit.
	/// </summary>
	public class ReferenceResultMap : Dictionary<ReferenceMeasurementType, SpectralOperationResultMap>
	{
		/// <summary>
		/// Set once in the constructor. Every builder passes the unit's Name, so it records which
		/// resistance or spectral unit the map was built for.
		/// </summary>
		public string MeasurementUnitName { get; }

		public ReferenceResultMap(string measurementUnitName)
		{
			MeasurementUnitName = measurementUnitName;
		}

		/// <summary>
		/// Folds every key into one flags value with bitwise OR. It returns null, not a zero value,
		/// when the map is empty, so callers can tell an empty plan apart from a combined value.
		/// Example: a map holding ExternalMax and Internal yields ExternalMax | Internal. The order
		/// in which keys are met does not change the result.
		/// </summary>
		public ReferenceMeasurementType? GetIncludedReferenceTypesAsMask()
		{
			ReferenceMeasurementType? mask = null;

			foreach (KeyValuePair<ReferenceMeasurementType, SpectralOperationResultMap> pair in this)
			{
				// The first key seeds the mask directly because a null mask has nothing to OR
				// with. Later keys are combined with it.
				mask = mask.HasValue ? mask | pair.Key : pair.Key;
			}

			return mask;
		}

		/// <summary>
		/// Collects the distinct behaviours used by every reference type that shares at least one
		/// bit with refTypes, in the order they are first met. Example: if ExternalMax holds Max
		/// and Dark and Internal holds Dark, passing ExternalMax | Internal returns [Max, Dark],
		/// with Dark listed once. A refTypes with no matching bit gives an empty list, never null.
		/// </summary>
		public List<SpectralOperationBehavior> GetIncludedOperationBehaviours(ReferenceMeasurementType refTypes)
		{
			List<SpectralOperationBehavior> operationBehaviours = new List<SpectralOperationBehavior>();

			foreach (KeyValuePair<ReferenceMeasurementType, SpectralOperationResultMap> pair in this)
			{
				// Any overlapping bit counts, so a combined mask selects every type it contains
				// instead of requiring an exact key match.
				if ((pair.Key & refTypes) != 0)
				{
					// The Where filter runs lazily as the loop enumerates, so it checks against
					// the list as it grows. This keeps a behaviour already taken from an earlier
					// reference type from being added again. Only the keys are read here, so null
					// module assignments, as in the resistance map, do no harm.
					foreach (KeyValuePair<SpectralOperationBehavior, BehaviorModuleAssignment> channel in pair.Value.Where(keyValuePair => !operationBehaviours.Contains(keyValuePair.Key)))
					{
						operationBehaviours.Add(channel.Key);
					}
				}
			}

			return operationBehaviours;
		}

		/// <summary>
		/// Resistance units get a fixed plan with no channel lookup: one ExternalMin type that
		/// holds only the minimum reference behaviour, and no ExternalMax or Internal entries.
		/// </summary>
		public static ReferenceResultMap BuildDefaultMap(IResistanceMeasurementUnit resistanceMeasurementUnit)
		{
			ReferenceResultMap referenceResultMap = new ReferenceResultMap(resistanceMeasurementUnit.Name);

			// The resistance plan has a single ExternalMin entry for MinimumReferenceMeasurementBehaviour with no
			// module assignment (null). Consumers of this map must accept a null value.
			SpectralOperationResultMap externalMinResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin)
			{
				{ SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, null }
			};

			// Because this is the only key, GetIncludedReferenceTypesAsMask on this map returns
			// ExternalMin. GetIncludedOperationBehaviours returns the single minimum behaviour
			// whenever refTypes shares a bit with ExternalMin.
			referenceResultMap.Add(ReferenceMeasurementType.ExternalMin, externalMinResultMap);

			return referenceResultMap;
		}

		/// <summary>
		/// Chooses a builder from the unit's configuration predicates, tested in a fixed order. The
		/// first predicate that is true wins, so a unit matching more than one kind gets the
		/// earliest layout listed here. Reordering these checks can change which plan such a unit
		/// receives.
		/// </summary>
		public static ReferenceResultMap BuildDefaultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// Single-beam and double-beam transmission share one builder. Only the isDoubleBeam
			// flag differs, and it lets Bypass modules join the shots.
			if (spectralMeasurementUnit.IsSingleBeamTransmission())
			{
				return BuildTransmissionResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsSingleBeamEmission())
			{
				return BuildEmissionResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsDoubleBeamTransmission())
			{
				// Passing true makes the transmission builder add Bypass sources to every list,
				// provided the unit has at least one Bypass source.
				return BuildTransmissionResultMap(spectralMeasurementUnit, true);
			}

			if (spectralMeasurementUnit.IsSequentialDoubleBeamTransmission())
			{
				return BuildSequentialDoubleBeamTransmissionResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsSequentialDoubleBeamReflection())
			{
				return BuildSequentialDoubleBeamReflectionResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsDoubleBeamReflection())
			{
				return BuildDoubleBeamReflectionResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsTripleBeam())
			{
				return BuildTripleBeamResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsSingleBeamReflectionWithSwitchableMeasuringBeam())
			{
				return BuildSingleBeamReflectionWithSwitchableMeasuringBeamResultMap(spectralMeasurementUnit);
			}

			if (spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
			{
				return BuildSingleBeamReflectionWithNonSwitchableMeasuringBeamResultMap(spectralMeasurementUnit);
			}

			// Reached when none of the predicates holds. No empty or partial map is returned, so
			// callers get an exception instead of a plan without reference types.
			throw new NotSupportedException($"No default reference result map could be created for \"{spectralMeasurementUnit.Name}\"");
		}

		/// <summary>
		/// Switchable measuring beam: ExternalMax sets the integration time with a single shot and
		/// takes the inline pseudo-reference. Internal repeats the inline shot on the Reflection
		/// channel. There is no ExternalMin.
		/// </summary>
		private static ReferenceResultMap BuildSingleBeamReflectionWithSwitchableMeasuringBeamResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// Reflection sources stamped with the maximum reference behaviour. This list drives
			// the ExternalMax integration-time shot.
			List<ModuleIdentifier> integrationTimeReferenceModulesSingleShot = new List<ModuleIdentifier>();
			integrationTimeReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> pseudoReferenceModulesSingleShot = new List<ModuleIdentifier>();
			// The same Reflection sources, stamped with the dark behaviour. This one list object
			// is handed to the ExternalMax dark entry, the optional additional dark and the
			// Internal entry.
			pseudoReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMaxResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSingleShot);
			// The second argument is the negation of MeasureDarkOnExternalMax, so it is false when
			// the unit measures dark on ExternalMax. The third argument is false for this regular
			// entry, while the additional-dark assignment below passes true.
			externalMaxResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			// Only some unit settings ask for the extra assignment. Otherwise
			// AdditionalDarkMeasurementsForSampleMeasurementParameters is not set here.
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMaxResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			// Internal receives the list directly with no dark flags, unlike the ExternalMax dark
			// entry, which wraps it in a BehaviorModuleAssignment.
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, pseudoReferenceModulesSingleShot);

			// Only ExternalMax and Internal are included, so the mask of this map is ExternalMax |
			// Internal.
			return new ReferenceResultMap(spectralMeasurementUnit.Name)
			{
				{ externalMaxResultMap.ReferenceMeasurementType, externalMaxResultMap },
				{ internalResultMap.ReferenceMeasurementType, internalResultMap }
			};
		}

		/// <summary>
		/// Non-switchable measuring beam: ExternalMax only sets the integration time. The inline
		/// shot moves to ExternalMin, and Internal uses the same Reflection inline modules.
		/// </summary>
		private static ReferenceResultMap BuildSingleBeamReflectionWithNonSwitchableMeasuringBeamResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// Only the integration-time shot stays on ExternalMax in this layout. No dark entry is
			// attached to ExternalMax.
			List<ModuleIdentifier> integrationTimeReferenceModulesSingleShot = new List<ModuleIdentifier>();
			integrationTimeReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			SpectralOperationResultMap externalMaxResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSingleShot);

			List<ModuleIdentifier> pseudoReferenceModulesSingleShot = new List<ModuleIdentifier>();
			pseudoReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMinResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
			// The inline shot sits on ExternalMin here, and its regular entry receives the list
			// directly. The optional additional dark below takes its flag from
			// MeasureDarkOnExternalMin, not from the ExternalMax setting.
			externalMinResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, pseudoReferenceModulesSingleShot);
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMinResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
			}

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, pseudoReferenceModulesSingleShot);

			// ExternalMin is added unconditionally here. The sequential and double-beam reflection
			// builders, by contrast, add it only when IgnoresMinimumReferenceForNormalization is
			// false.
			return new ReferenceResultMap(spectralMeasurementUnit.Name)
			{
				{ externalMaxResultMap.ReferenceMeasurementType, externalMaxResultMap },
				{ externalMinResultMap.ReferenceMeasurementType, externalMinResultMap },
				{ internalResultMap.ReferenceMeasurementType, internalResultMap }
			};
		}

		/// <summary>
		/// Sequential double-beam transmission: the Bypass channel runs in chopper mode next to
		/// Transmission single and inline shots. Internal repeats the chopper shot and the inline
		/// shot on both channels.
		/// </summary>
		private static ReferenceResultMap BuildSequentialDoubleBeamTransmissionResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// Bypass sources stamped with the internal maximum behaviour. They form the
			// chopper-mode part of the ExternalMax plan.
			List<ModuleIdentifier> referenceModulesSample = new List<ModuleIdentifier>();
			referenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));

			List<ModuleIdentifier> integrationTimeReferenceModulesSample = new List<ModuleIdentifier>();
			// Transmission sources only. The integration-time shot does not include Bypass in this
			// layout.
			integrationTimeReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> pseudoReferenceModulesSample = new List<ModuleIdentifier>();
			// Transmission sources come first, then Bypass, so the dark list keeps that channel
			// order. Within each group, sources keep their SpectrumSources order.
			pseudoReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMaxInlineResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSample);
			// Both the internal-maximum entry and the dark entry take their flag from
			// MeasureDarkOnExternalMax. ExternalMax here therefore holds three behaviours.
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, new BehaviorModuleAssignment(referenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				// Reuses the Transmission plus Bypass dark list, with true as the third argument
				// to mark it as the additional assignment.
				externalMaxInlineResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> integrationTimeReferenceModulesChopper = new List<ModuleIdentifier>();
			// Built with the same filter and behaviour as referenceModulesSample, but as a
			// separate list for the Internal plan.
			integrationTimeReferenceModulesChopper.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));

			List<ModuleIdentifier> pseudoReferenceModulesChopper = new List<ModuleIdentifier>();
			pseudoReferenceModulesChopper.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesChopper.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			internalResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, integrationTimeReferenceModulesChopper);
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, pseudoReferenceModulesChopper);

			// No ExternalMin entry is produced for this layout, so a mask query on this map yields
			// ExternalMax | Internal.
			return new ReferenceResultMap(spectralMeasurementUnit.Name)
			{
				{ externalMaxInlineResultMap.ReferenceMeasurementType, externalMaxInlineResultMap },
				{ internalResultMap.ReferenceMeasurementType, internalResultMap }
			};
		}

		/// <summary>
		/// Sequential double-beam reflection: like the transmission variant but on the Reflection
		/// channel. It adds an ExternalMin plan whose inclusion depends on the normalisation
		/// setting.
		/// </summary>
		private static ReferenceResultMap BuildSequentialDoubleBeamReflectionResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			List<ModuleIdentifier> referenceModulesSample = new List<ModuleIdentifier>();
			// Bypass sources for the chopper part of ExternalMax, stamped with the internal
			// maximum behaviour as in the transmission variant.
			referenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));

			List<ModuleIdentifier> integrationTimeReferenceModulesSample = new List<ModuleIdentifier>();
			// Reflection takes the place of Transmission for the integration-time shot.
			integrationTimeReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> pseudoReferenceModulesSample = new List<ModuleIdentifier>();
			// Reflection first, then Bypass. This list is shared by the ExternalMax dark entry and
			// the ExternalMin dark entry below.
			pseudoReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMaxInlineResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSample);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, new BehaviorModuleAssignment(referenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				// The additional dark here uses only the Reflection inline modules, built afresh, and
				// not the Reflection plus Bypass list used for the inline shot above.
				externalMaxInlineResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour), !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			// Bypass internal-maximum list used by the ExternalMin chopper entry.
			List<ModuleIdentifier> integrationTimeReferenceModulesChopper = new List<ModuleIdentifier>();
			integrationTimeReferenceModulesChopper.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));

			List<ModuleIdentifier> pseudoReferenceModulesReference = new List<ModuleIdentifier>();
			// The minimum shot in this plan uses the Reflection channel only. The Bypass channel
			// takes part through the chopper and inline entries below.
			pseudoReferenceModulesReference.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));

			SpectralOperationResultMap externalMinChopperResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
			externalMinChopperResultMap.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, pseudoReferenceModulesReference);
			// Entries on ExternalMin take their flag from MeasureDarkOnExternalMin. The
			// ExternalMax and ExternalMin plans can therefore differ in that flag when the unit
			// measures dark on only one side.
			externalMinChopperResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, new BehaviorModuleAssignment(integrationTimeReferenceModulesChopper, !MeasureDarkOnExternalMin(spectralMeasurementUnit), false));
			// Reuses pseudoReferenceModulesSample from the ExternalMax section instead of building
			// a new Reflection plus Bypass list.
			externalMinChopperResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSample, !MeasureDarkOnExternalMin(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				// As for ExternalMax, the additional dark covers Reflection inline modules only, not
				// the Bypass ones.
				externalMinChopperResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour), !MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> referenceModulesChopper = new List<ModuleIdentifier>();
			// Same contents as integrationTimeReferenceModulesChopper, built again for the
			// Internal plan.
			referenceModulesChopper.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));

			List<ModuleIdentifier> pseudoReferenceModulesSample1 = new List<ModuleIdentifier>();
			// Reflection first, then Bypass again, in a fresh list for Internal.
			pseudoReferenceModulesSample1.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesSample1.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			internalResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, referenceModulesChopper);
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, pseudoReferenceModulesSample1);

			// Built step by step, not with an initialiser, so ExternalMin can be left out.
			ReferenceResultMap referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
			referenceResultMap.Add(externalMaxInlineResultMap.ReferenceMeasurementType, externalMaxInlineResultMap);
			// When the unit ignores the minimum reference for normalisation, the ExternalMin plan
			// is built but not added. Mask queries then return ExternalMax | Internal only.
			if (!spectralMeasurementUnit.IgnoresMinimumReferenceForNormalization)
			{
				referenceResultMap.Add(externalMinChopperResultMap.ReferenceMeasurementType, externalMinChopperResultMap);
			}
			// Internal is added in both cases, after the optional ExternalMin.
			referenceResultMap.Add(internalResultMap.ReferenceMeasurementType, internalResultMap);
			return referenceResultMap;
		}

		/// <summary>
		/// Triple beam: Reflection and Bypass set the integration time on ExternalMax. ExternalMin
		/// and Internal cover all three channels inline.
		/// </summary>
		private static ReferenceResultMap BuildTripleBeamResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			List<ModuleIdentifier> integrationTimeReferenceModulesSample = new List<ModuleIdentifier>();
			// Reflection first, then Bypass. The Transmission channel takes no part in the
			// ExternalMax integration-time shot.
			integrationTimeReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
			integrationTimeReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> pseudoReferenceModulesSample = new List<ModuleIdentifier>();
			// The ExternalMax dark list also leaves out Transmission, while the ExternalMin and
			// Internal dark lists below include it.
			pseudoReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMaxInlineResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSample);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMaxInlineResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> minimumReferenceModules = new List<ModuleIdentifier>();
			// The resulting order is Reflection, Transmission, Bypass, with each group in
			// SpectrumSources order.
			minimumReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
			// The Transmission channel is included with MaximumReferenceMeasurementBehaviour here, while
			// Reflection and Bypass use MinimumReferenceMeasurementBehaviour.
			minimumReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
			minimumReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> pseudoReferenceModulesMinimum = new List<ModuleIdentifier>();
			// All three channels with the dark behaviour. This list is shared by the regular and
			// additional ExternalMin dark entries.
			pseudoReferenceModulesMinimum.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesMinimum.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
			pseudoReferenceModulesMinimum.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMinResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
			externalMinResultMap.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, minimumReferenceModules);
			externalMinResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesMinimum, !MeasureDarkOnExternalMin(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMinResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesMinimum, !MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> integrationTimeInlineReferenceModules = new List<ModuleIdentifier>();
			// Same three channels as pseudoReferenceModulesMinimum, built as a separate list for
			// Internal.
			integrationTimeInlineReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			integrationTimeInlineReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
			integrationTimeInlineReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, integrationTimeInlineReferenceModules);

			// ExternalMin is always included for triple-beam units.
			// IgnoresMinimumReferenceForNormalization is not read here.
			return new ReferenceResultMap(spectralMeasurementUnit.Name)
			{
				{ externalMaxInlineResultMap.ReferenceMeasurementType, externalMaxInlineResultMap },
				{ externalMinResultMap.ReferenceMeasurementType, externalMinResultMap },
				{ internalResultMap.ReferenceMeasurementType, internalResultMap }
			};
		}

		/// <summary>
		/// Serves both single-beam and double-beam transmission. Bypass sources join the
		/// ExternalMax and Internal lists only when isDoubleBeam is true and the unit has a Bypass
		/// source. Example: sources T1 (Transmission) and B1 (Bypass) give the max list [T1] for
		/// single beam and [T1, B1] for double beam. This layout never has an ExternalMin entry.
		/// </summary>
		private static ReferenceResultMap BuildTransmissionResultMap(ISpectralMeasurementUnit spectralMeasurementUnit, bool isDoubleBeam = false)
		{
			List<ModuleIdentifier> integrationTimeReferenceModulesSingleShot = new List<ModuleIdentifier>();
			integrationTimeReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			// With isDoubleBeam false, any Bypass sources are ignored. With it true and no Bypass
			// source, the check skips a call that would have returned an empty list anyway.
			if (isDoubleBeam && spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass))
			{
				integrationTimeReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
			}

			List<ModuleIdentifier> pseudoReferenceModulesSingleShot = new List<ModuleIdentifier>();
			// Transmission dark modules, reused by the regular and additional ExternalMax dark
			// entries.
			pseudoReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));

			if (isDoubleBeam && spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass))
			{
				pseudoReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
			}

			SpectralOperationResultMap externalMaxResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSingleShot);
			externalMaxResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMaxResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> integrationTimeInlineReferenceModulesSingleShot = new List<ModuleIdentifier>();
			// Rebuilt separately for Internal, with the same channel rule as the ExternalMax dark
			// list.
			integrationTimeInlineReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));

			if (isDoubleBeam && spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass))
			{
				integrationTimeInlineReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
			}

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			// Internal receives the list directly, with no dark flags.
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, integrationTimeInlineReferenceModulesSingleShot);

			return new ReferenceResultMap(spectralMeasurementUnit.Name)
			{
				{ externalMaxResultMap.ReferenceMeasurementType, externalMaxResultMap },
				{ internalResultMap.ReferenceMeasurementType, internalResultMap }
			};
		}

		/// <summary>
		/// Same shape as the single-beam transmission map, but on the Emission channel only.
		/// ExternalMax gets maximum and dark entries plus an optional additional dark, and Internal
		/// gets one dark entry.
		/// </summary>
		private static ReferenceResultMap BuildEmissionResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			List<ModuleIdentifier> integrationTimeReferenceModulesSingleShot = new List<ModuleIdentifier>();
			// Only sources whose SpectralType is Emission are used. A unit without such sources
			// yields empty lists here and below, not an error.
			integrationTimeReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Emission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> pseudoReferenceModulesSingleShot = new List<ModuleIdentifier>();
			pseudoReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Emission, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMaxResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSingleShot);
			externalMaxResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMaxResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(pseudoReferenceModulesSingleShot, !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> integrationTimeInlineReferenceModulesSingleShot = new List<ModuleIdentifier>();
			integrationTimeInlineReferenceModulesSingleShot.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Emission, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, integrationTimeInlineReferenceModulesSingleShot);

			return new ReferenceResultMap(spectralMeasurementUnit.Name)
			{
				{ externalMaxResultMap.ReferenceMeasurementType, externalMaxResultMap },
				{ internalResultMap.ReferenceMeasurementType, internalResultMap }
			};
		}

		/// <summary>
		/// Double-beam reflection: Reflection and Bypass take part in every shot. ExternalMin is
		/// added only when the unit uses the minimum reference for normalisation.
		/// </summary>
		private static ReferenceResultMap BuildDoubleBeamReflectionResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			List<ModuleIdentifier> integrationTimeReferenceModulesSample = new List<ModuleIdentifier>();
			// Reflection first, then Bypass. Both channels join the integration-time shot, unlike
			// the sequential layout, where Bypass runs on the internal maximum behaviour.
			integrationTimeReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
			integrationTimeReferenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> referenceModulesSample = new List<ModuleIdentifier>();
			// Dark list for ExternalMax, shared by its regular and additional dark entries.
			referenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			referenceModulesSample.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMaxInlineResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, integrationTimeReferenceModulesSample);
			externalMaxInlineResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(referenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMaxInlineResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(referenceModulesSample, !MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> minimumReferenceModules = new List<ModuleIdentifier>();
			// The minimum shot uses Reflection and Bypass with the minimum behaviour.
			minimumReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
			minimumReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));

			List<ModuleIdentifier> referenceModulesReference = new List<ModuleIdentifier>();
			referenceModulesReference.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			referenceModulesReference.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap externalMinInlineResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
			externalMinInlineResultMap.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, minimumReferenceModules);
			// Flags on ExternalMin follow MeasureDarkOnExternalMin.
			externalMinInlineResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(referenceModulesReference, !MeasureDarkOnExternalMin(spectralMeasurementUnit), false));
			if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
			{
				externalMinInlineResultMap.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(referenceModulesReference, !MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
			}

			List<ModuleIdentifier> integrationTimeInlineReferenceModules = new List<ModuleIdentifier>();
			integrationTimeInlineReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
			integrationTimeInlineReferenceModules.AddRange(BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

			SpectralOperationResultMap internalResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
			internalResultMap.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, integrationTimeInlineReferenceModules);

			// Built step by step so that ExternalMin can be skipped. ExternalMax is added first
			// and Internal last.
			ReferenceResultMap referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
			referenceResultMap.Add(externalMaxInlineResultMap.ReferenceMeasurementType, externalMaxInlineResultMap);
			// Example: with IgnoresMinimumReferenceForNormalization true, the map holds only
			// ExternalMax and Internal, and its mask is ExternalMax | Internal.
			if (!spectralMeasurementUnit.IgnoresMinimumReferenceForNormalization)
			{
				referenceResultMap.Add(externalMinInlineResultMap.ReferenceMeasurementType, externalMinInlineResultMap);
			}
			referenceResultMap.Add(internalResultMap.ReferenceMeasurementType, internalResultMap);
			return referenceResultMap;
		}

		/// <summary>
		/// Returns true if any of four unit settings asks for an extra dark with sample parameters.
		/// They are: manual sample integration time; synchronised measurements with a multi-module
		/// sample channel; synchronised measurements on a non-sequential unit; or any sample
		/// integration-time factor that differs from 1 by more than 0.01. The checks run in order,
		/// and the first true one returns.
		/// </summary>
		private static bool HasAdditionDarkMeasurementForSampleParameters(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// Read up front, even though the first check may return before it is used.
			bool hasMultiModuleSample = spectralMeasurementUnit.HasMultiModuleSampleChannel();

			if (spectralMeasurementUnit.SampleMeasurementUseManualIntegrationTime)
			{
				return true;
			}
			// Taken together, the two SynchronizeMeasurements checks return true for synchronised
			// units unless the unit is sequential and has no multi-module sample channel.
			if (spectralMeasurementUnit.SynchronizeMeasurements && hasMultiModuleSample)
			{
				return true;
			}
			if (spectralMeasurementUnit.SynchronizeMeasurements && !spectralMeasurementUnit.IsSequential())
			{
				return true;
			}
			// Example: factors [1.0, 1.02] give |1.02 - 1| = 0.02 > 0.01, so the result is true.
			// Factors [1.005] give 0.005 and fall through to false. An empty factor list makes Any
			// false.
			if (spectralMeasurementUnit.SampleMeasurementIntegrationTimeFactors.Any(f => Math.Abs(f - 1) > 0.01))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True for the two DarkOnExternalReferenceBehavior values that include the external
		/// maximum measurement. Any other value gives false. The builders pass the negation of this
		/// result into the ExternalMax assignments.
		/// </summary>
		private static bool MeasureDarkOnExternalMax(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			return spectralMeasurementUnit.DarkOnExternalReferenceBehavior == Driver.DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement || spectralMeasurementUnit.DarkOnExternalReferenceBehavior == Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;
		}

		/// <summary>
		/// Mirror of MeasureDarkOnExternalMax for the minimum side. Example:
		/// OnExternalMinimumMeasurement gives false there and true here. ExternalMax dark entries
		/// then get true as the second argument, and ExternalMin entries get false.
		/// </summary>
		private static bool MeasureDarkOnExternalMin(ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			return spectralMeasurementUnit.DarkOnExternalReferenceBehavior == Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement || spectralMeasurementUnit.DarkOnExternalReferenceBehavior == Driver.DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;
		}

		/// <summary>
		/// Returns a new list with one ModuleIdentifier per source whose SpectralType equals the
		/// channel, in the order of spectrumSources. Each identifier carries that source's
		/// UniqueID, SpectralRange and type plus the given behaviour. No match yields an empty
		/// list. Each call enumerates spectrumSources again and builds a new list.
		/// </summary>
		private static List<ModuleIdentifier> BuildModuleIdentifiers(IEnumerable<ISpectrumSource> spectrumSources, SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralOperationBehavior spectralOperationBehavior)
		{
			return spectrumSources.Where(ss => ss.SpectralType == spectralMeasurementChannelType).Select(source => new ModuleIdentifier(source.UniqueID, source.SpectralRange, source.SpectralType, spectralOperationBehavior)).ToList();
		}
	}
}
