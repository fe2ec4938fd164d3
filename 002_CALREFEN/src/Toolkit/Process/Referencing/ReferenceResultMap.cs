/*
 * Builds and queries maps that list, for each reference measurement type, which spectral operation
 * behaviours must run and on which spectrum source modules. The static BuildDefaultMap overloads
 * choose a layout from the unit kind. For spectral units, each private builder filters the unit's
 * spectrum sources by channel type through BuildModuleIdentifiers, groups the identifiers into one
 * SpectralOperationResultMap per reference type, and adds those to a new map named after the unit.
 * Dark assignments take a flag derived from the unit's DarkOnExternalReferenceBehavior, and an
 * extra dark assignment for sample parameters is attached when
 * HasAdditionDarkMeasurementForSampleParameters holds. Callers can then read back the combined key
 * mask or the distinct behaviours for a chosen set of reference types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Extensions;

namespace CALREFEN.Toolkit.Process.Referencing
{
  /// <summary>
  /// Keys are reference measurement types, and each value holds the behaviour-to-module assignments
  /// for that type. Because this is a standard Dictionary, adding a key twice throws
  /// ArgumentException; every builder below adds each of its reference types once.
  /// </summary>
  public class ReferenceResultMap : Dictionary<ReferenceMeasurementType, SpectralOperationResultMap>
  {
    /// <summary>
    /// Set only by the constructor; the builders pass the unit's Name, so a map can be traced back
    /// to the unit it was made for.
    /// </summary>
    public string MeasurementUnitName { get; private set; }

    public ReferenceResultMap(string measurementUnitName) => MeasurementUnitName = measurementUnitName;

    /// <summary>
    ///   Returns the reference measurement types which are part of this map.
    /// </summary>
    public ReferenceMeasurementType? GetIncludedReferenceTypesAsMask()
    {
      // Stays null while no entry has been seen, so an empty map yields null rather than a zero
      // mask.
      ReferenceMeasurementType? includedMask = null;
      foreach (var keyValuePair in this)
      {
        // The first key seeds the mask and every later key is ORed in. Example: with keys
        // ExternalMax and Internal the result is ExternalMax | Internal, whatever the enumeration
        // order, since OR is commutative.
        if (includedMask.HasValue)
        {
          // Inside this branch includedMask already has a value, so only the OR arm of the
          // conditional is taken.
          ReferenceMeasurementType? local =
            includedMask.HasValue ? includedMask.GetValueOrDefault() | keyValuePair.Key : new ReferenceMeasurementType?();
          includedMask = local;
        }
        else
        {
          includedMask = keyValuePair.Key;
        }
      }
      // Null for an empty map; otherwise the union of all keys.
      return includedMask;
    }

    /// <summary>
    ///   Gets all unique spectral operation behaviours from all results in relation to the given reference types.
    /// </summary>
    /// <param name="refTypes">
    ///   The combined mask of relevant reference types. Therefor any result of the reference type which is
    ///   relevant for the "normalziaton" range is returned in this list.
    /// </param>
    public List<SpectralOperationBehavior> GetIncludedOperationBehaviours(ReferenceMeasurementType refTypes)
    {
      // Collects behaviours in first-seen order, and the list itself serves as the duplicate
      // check.
      var behaviours = new List<SpectralOperationBehavior>();
      foreach (var keyValuePair1 in this)
      {
        // A reference type counts when ANDing it with refTypes gives anything other than
        // Undefined, so a combined mask such as ExternalMax | Internal selects both of those
        // entries.
        if ((keyValuePair1.Key & refTypes) != ReferenceMeasurementType.Undefined)
        {
          // The Where filter is evaluated lazily, item by item, so a behaviour added in this loop
          // is already visible when later items are tested. Example: ExternalMax holding Maximum
          // and Dark plus Internal holding Dark, with both requested, yields Maximum and Dark once
          // each.
          foreach (var keyValuePair2 in keyValuePair1.Value.Where(keyValuePair =>
            behaviours.Contains(keyValuePair.Key) == false))
          {
            behaviours.Add(keyValuePair2.Key);
          }
        }
      }
      // Empty when no key overlaps refTypes or when the overlapping entries hold no behaviours;
      // the order follows enumeration of this map and its inner maps.
      return behaviours;
    }

    /// <summary>
    ///   Creates the default reference result map for a resistance measurement unit.
    /// </summary>
    /// <param name="resistanceMeasurementUnit">The resistance measurement unit.</param>
    /// <returns>ReferenceResultMap.</returns>
    public static ReferenceResultMap BuildDefaultMap(IResistanceMeasurementUnit resistanceMeasurementUnit)
    {
      // The map is named after the resistance unit, as in the spectral builders.
      var referenceResultMap = new ReferenceResultMap(resistanceMeasurementUnit.Name);
      // Resistance units get only one reference type, ExternalMin, with the minimum reference
      // behaviour mapped to a null assignment; no module identifiers are built for it.
      var spectralOperationResultMap = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin) {
        {
          SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour,
          (BehaviorModuleAssignment) null
        }
      };
      // Here the outer key and the inner map's type are both written as ExternalMin, whereas the
      // spectral builders read the key from the inner map.
      referenceResultMap.Add(ReferenceMeasurementType.ExternalMin, spectralOperationResultMap);
      return referenceResultMap;
    }

    /// <summary>
    /// Picks the layout for a spectral unit by testing the unit-kind predicates in a fixed order.
    /// The first that returns true decides, so reordering the checks changes the result for any
    /// unit that satisfies more than one.
    /// </summary>
    public static ReferenceResultMap BuildDefaultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      // Single and double beam transmission share one builder; the true flag adds the bypass
      // channel for the double beam case.
      if (spectralMeasurementUnit.IsSingleBeamTransmission())
        return ReferenceResultMap.BuildTransmissionResultMap(spectralMeasurementUnit);
      if (spectralMeasurementUnit.IsDoubleBeamTransmission())
        return ReferenceResultMap.BuildTransmissionResultMap(spectralMeasurementUnit, true);
      if (spectralMeasurementUnit.IsSequentialDoubleBeamTransmission())
        return ReferenceResultMap.BuildSequentialDoubleBeamTransmissionResultMap(spectralMeasurementUnit);
      if (spectralMeasurementUnit.IsSequentialDoubleBeamReflection())
        return ReferenceResultMap.BuildSequentialDoubleBeamReflectionResultMap(spectralMeasurementUnit);
      if (spectralMeasurementUnit.IsDoubleBeamReflection())
        return ReferenceResultMap.BuildDoubleBeamReflectionResultMap(spectralMeasurementUnit);
      if (spectralMeasurementUnit.IsTripleBeam())
        return ReferenceResultMap.BuildTripleBeamResultMap(spectralMeasurementUnit);
      if (spectralMeasurementUnit.IsSingleBeamReflectionWithSwitchableMeasuringBeam())
        return ReferenceResultMap.BuildSingleBeamReflectionWithSwitchableMeasuringBeamResultMap(spectralMeasurementUnit);
      if (spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
        return ReferenceResultMap.BuildSingleBeamReflectionWithNonSwitchableMeasuringBeamResultMap(
          spectralMeasurementUnit);
      // Units matching none of the eight kinds are rejected with the unit's name in the message,
      // so a new unit kind needs its own branch and builder here.
      throw new NotSupportedException("No default reference result map could be created for \"" + spectralMeasurementUnit.Name + "\"");
    }

    /// <summary>
    /// Switchable reflection layout: ExternalMax holds the maximum and dark scans of the reflection
    /// sources, and Internal holds only the dark scans. No ExternalMin entry is created.
    /// </summary>
    private static ReferenceResultMap BuildSingleBeamReflectionWithSwitchableMeasuringBeamResultMap(
      ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      // Each list is filled from a new list returned by BuildModuleIdentifiers, with one
      // identifier per reflection source tagged with the behaviour passed in.
      var measureExtMaxScans = new List<ModuleIdentifier>();
      measureExtMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      var darkScans = new List<ModuleIdentifier>();
      darkScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMaxScans);
      // The second argument is the negation of MeasureDarkOnExternalMax. With
      // OnExternalMaximumMeasurement it is false; with OnExternalMinimumMeasurement it is true.
      spectralOperationResultMap1.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(darkScans, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      // The extra sample-parameter dark assignment reuses the same dark identifiers and the same
      // negated flag, plus a third argument of true.
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap1.AdditionalDarkMeasurementsForSampleMeasurementParameters =
          new BehaviorModuleAssignment(darkScans, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      // The Internal dark entry uses the conversion from the plain list rather than the
      // two-argument constructor, so no dark-on-external flag is passed for it.
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) darkScans);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      // Keys are taken from each inner map's own ReferenceMeasurementType, so the outer key and
      // the inner map agree.
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType, spectralOperationResultMap1);
      referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      return referenceResultMap;
    }

    /// <summary>
    /// Non-switchable reflection layout: the reflection dark scans sit in a separate ExternalMin
    /// entry instead of ExternalMax and are reused for Internal, giving three entries.
    /// </summary>
    private static ReferenceResultMap BuildSingleBeamReflectionWithNonSwitchableMeasuringBeamResultMap(
      ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      var measureExtMaxScans = new List<ModuleIdentifier>();
      measureExtMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMaxScans);
      var measureExtMinScans = new List<ModuleIdentifier>();
      // These identifiers carry DarkMeasurementBehaviour, not the minimum reference behaviour, so
      // the ExternalMin entry holds only dark scans.
      measureExtMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
      // This dark entry is added through the list conversion, with no dark-on-external flag.
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMinScans);
      // In this layout the additional dark assignment sits on ExternalMin and its flag follows
      // MeasureDarkOnExternalMin; ExternalMax has no dark entry here.
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap2.AdditionalDarkMeasurementsForSampleMeasurementParameters =
          new BehaviorModuleAssignment(measureExtMinScans, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
      var spectralOperationResultMap3 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      spectralOperationResultMap3.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMinScans);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType, spectralOperationResultMap1);
      referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      referenceResultMap.Add(spectralOperationResultMap3.ReferenceMeasurementType, spectralOperationResultMap3);
      return referenceResultMap;
    }

    /// <summary>
    /// Sequential double beam transmission: ExternalMax measures the transmission sources at
    /// maximum, the bypass sources with the intern maximum behaviour, and darks on both channels.
    /// Internal repeats the bypass intern maximum and the darks on both channels. No ExternalMin
    /// entry exists in this layout.
    /// </summary>
    private static ReferenceResultMap BuildSequentialDoubleBeamTransmissionResultMap(
      ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      // Bypass identifiers are tagged with MaximumReferenceMeasurementBehaviourIntern, which is
      // also the key they are filed under below.
      var extMaxScansIntern = new List<ModuleIdentifier>();
      extMaxScansIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));
      var measureExtMaxScans = new List<ModuleIdentifier>();
      measureExtMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      // Transmission darks come first, then bypass darks, following the order of these two
      // AddRange calls.
      var darkScansExtMax = new List<ModuleIdentifier>();
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMaxScans);
      // Both the intern maximum entry and the dark entry of ExternalMax take the negated
      // MeasureDarkOnExternalMax flag, while the plain maximum entry goes through the list
      // conversion.
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, new BehaviorModuleAssignment(extMaxScansIntern, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      spectralOperationResultMap1.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap1.AdditionalDarkMeasurementsForSampleMeasurementParameters =
          new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
      // Internal gets its own newly built lists with the same content as the ExternalMax ones,
      // rather than sharing those list objects.
      var extMaxScansInternIntern = new List<ModuleIdentifier>();
      extMaxScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));
      var darkScansInternIntern = new List<ModuleIdentifier>();
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, (BehaviorModuleAssignment) extMaxScansInternIntern);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) darkScansInternIntern);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType, spectralOperationResultMap1);
      referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      return referenceResultMap;
    }

    /// <summary>
    /// Sequential double beam reflection: like the transmission variant, but with reflection in
    /// place of transmission. It adds an ExternalMin entry with the minimum reflection scans, the
    /// bypass intern maximum scans and the shared dark scans.
    /// </summary>
    private static ReferenceResultMap BuildSequentialDoubleBeamReflectionResultMap(
      ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      var extMaxScansIntern = new List<ModuleIdentifier>();
      extMaxScansIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));
      var measureExtMaxScans = new List<ModuleIdentifier>();
      measureExtMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      // This list is used by both the ExternalMax and the ExternalMin dark entries.
      var darkScansExtMax = new List<ModuleIdentifier>();
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMaxScans);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, new BehaviorModuleAssignment(extMaxScansIntern, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      spectralOperationResultMap1.Add(SpectralOperationBehavior.DarkMeasurementBehaviour,
        new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      // The additional sample-parameter dark assignment is built from reflection sources only, so
      // unlike darkScansExtMax it excludes bypass modules. Example: one reflection source and one
      // bypass source give two dark identifiers in darkScansExtMax but only one in this
      // assignment.
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap1.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(
          ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources,
            SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour),
          !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
      var extMinScansIntern = new List<ModuleIdentifier>();
      // ExternalMin also needs the bypass intern maximum scans; despite the ExtMin name they carry
      // MaximumReferenceMeasurementBehaviourIntern.
      extMinScansIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));
      var measureExtMinScans = new List<ModuleIdentifier>();
      measureExtMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMinScans);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, new BehaviorModuleAssignment(extMinScansIntern, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit)));
      // ExternalMin reuses darkScansExtMax, but its flag follows MeasureDarkOnExternalMin instead.
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour,
        new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit)));
      // Same reflection-only dark set as for ExternalMax, with the flag taken from
      // MeasureDarkOnExternalMin.
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap2.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(
          ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources,
            SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour),
          !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
      // Internal gets the bypass intern maximum scans and darks from reflection and bypass, as in
      // the transmission variant.
      var extMaxPureScansInternIntern = new List<ModuleIdentifier>();
      extMaxPureScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern));
      var darkScansInternIntern = new List<ModuleIdentifier>();
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap3 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      spectralOperationResultMap3.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern,
        (BehaviorModuleAssignment) extMaxPureScansInternIntern);
      spectralOperationResultMap3.Add(SpectralOperationBehavior.DarkMeasurementBehaviour,
        (BehaviorModuleAssignment) darkScansInternIntern);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType,
        spectralOperationResultMap1);
      // ExternalMin is built in full but added only when the unit does not ignore the minimum
      // reference for normalization, so such units end up with only ExternalMax and Internal.
      if (!spectralMeasurementUnit.IgnoresMinimumReferenceForNormalization)
        referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      referenceResultMap.Add(spectralOperationResultMap3.ReferenceMeasurementType, spectralOperationResultMap3);
      return referenceResultMap;
    }

    /// <summary>
    /// Triple beam layout with three entries: ExternalMax covers reflection and bypass, ExternalMin
    /// covers all three channels, and Internal holds the darks of all three. Unlike the double beam
    /// reflection builders, this one adds ExternalMin unconditionally.
    /// </summary>
    private static ReferenceResultMap BuildTripleBeamResultMap(ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      var extMaxScans = new List<ModuleIdentifier>();
      extMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      extMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      var darkScansExtMax = new List<ModuleIdentifier>();
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) extMaxScans);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.DarkMeasurementBehaviour,
        new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap1.AdditionalDarkMeasurementsForSampleMeasurementParameters =
          new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit), true);
      var extMinScans = new List<ModuleIdentifier>();
      extMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
      // Transmission sources join the minimum set tagged with
      // MaximumReferenceMeasurementBehaviour, yet all are filed under the
      // MinimumReferenceMeasurementBehaviour key, and each identifier keeps the behaviour it was
      // built with. Example: one source per channel yields three identifiers tagged minimum,
      // maximum and minimum, for reflection, transmission and bypass in that order.
      extMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      extMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
      // The ExternalMin darks span all three channels, whereas the ExternalMax darks cover only
      // reflection and bypass.
      var darkScansExtMin = new List<ModuleIdentifier>();
      darkScansExtMin.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMin.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMin.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) extMinScans);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour,
        new BehaviorModuleAssignment(darkScansExtMin, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit)));
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap2.AdditionalDarkMeasurementsForSampleMeasurementParameters =
          new BehaviorModuleAssignment(darkScansExtMin, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit), true);
      var darkScansInternIntern = new List<ModuleIdentifier>();
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));
      var spectralOperationResultMap3 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      // In this layout Internal holds only darks, with no maximum scans.
      spectralOperationResultMap3.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) darkScansInternIntern);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType, spectralOperationResultMap1);
      referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      referenceResultMap.Add(spectralOperationResultMap3.ReferenceMeasurementType, spectralOperationResultMap3);
      return referenceResultMap;
    }

    /// <summary>
    /// Shared by single and double beam transmission. With isDoubleBeam false, only transmission
    /// sources are used, giving ExternalMax with maximum and dark scans and Internal with dark
    /// scans.
    /// </summary>
    private static ReferenceResultMap BuildTransmissionResultMap(ISpectralMeasurementUnit spectralMeasurementUnit,
      bool isDoubleBeam = false)
    {
      var measureExtMaxScans = new List<ModuleIdentifier>();
      measureExtMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      // Bypass sources are added only for a double beam unit that has at least one bypass source;
      // the same guard is repeated for each list so that all three stay consistent.
      if (isDoubleBeam && spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass))
        measureExtMaxScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

      var darkScans = new List<ModuleIdentifier>();
      darkScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
      if (isDoubleBeam && spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass))
        darkScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      // The maximum entry goes through the list conversion, while the dark entry records the
      // negated MeasureDarkOnExternalMax flag, as in the other layouts.
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) measureExtMaxScans);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(darkScans, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      if (HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap1.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(darkScans, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit), true);

      var darkScansInternIntern = new List<ModuleIdentifier>();
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Transmission, SpectralOperationBehavior.DarkMeasurementBehaviour));
      if (isDoubleBeam && spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass))
        darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

      // Internal mirrors the dark set of ExternalMax, built again as a separate list.
      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) darkScansInternIntern);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType, spectralOperationResultMap1);
      referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      return referenceResultMap;
    }

    /// <summary>
    /// Double beam reflection layout: reflection and bypass channels for ExternalMax, ExternalMin
    /// and Internal. ExternalMin follows the same IgnoresMinimumReferenceForNormalization rule as
    /// in the sequential reflection builder.
    /// </summary>
    private static ReferenceResultMap BuildDoubleBeamReflectionResultMap(
      ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      var scansExtMax = new List<ModuleIdentifier>();
      scansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));
      scansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour));

      var darkScansExtMax = new List<ModuleIdentifier>();
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMax.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

      var spectralOperationResultMap1 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) scansExtMax);
      spectralOperationResultMap1.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit)));
      if (ReferenceResultMap.HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap1.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(darkScansExtMax, !ReferenceResultMap.MeasureDarkOnExternalMax(spectralMeasurementUnit), true);

      // Unlike the triple beam layout, the minimum set holds only minimum-tagged identifiers from
      // reflection and bypass sources.
      var extMinScans = new List<ModuleIdentifier>();
      extMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));
      extMinScans.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour));

      var darkScansExtMin = new List<ModuleIdentifier>();
      darkScansExtMin.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansExtMin.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

      var spectralOperationResultMap2 = new SpectralOperationResultMap(ReferenceMeasurementType.ExternalMin);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, (BehaviorModuleAssignment) extMinScans);
      spectralOperationResultMap2.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, new BehaviorModuleAssignment(darkScansExtMin, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit)));
      if (ReferenceResultMap.HasAdditionDarkMeasurementForSampleParameters(spectralMeasurementUnit))
        spectralOperationResultMap2.AdditionalDarkMeasurementsForSampleMeasurementParameters = new BehaviorModuleAssignment(darkScansExtMin, !ReferenceResultMap.MeasureDarkOnExternalMin(spectralMeasurementUnit), true);

      var darkScansInternIntern = new List<ModuleIdentifier>();
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Reflection, SpectralOperationBehavior.DarkMeasurementBehaviour));
      darkScansInternIntern.AddRange(ReferenceResultMap.BuildModuleIdentifiers(spectralMeasurementUnit.SpectrumSources, SpectralMeasurementChannelType.Bypass, SpectralOperationBehavior.DarkMeasurementBehaviour));

      var spectralOperationResultMap3 = new SpectralOperationResultMap(ReferenceMeasurementType.Internal);
      spectralOperationResultMap3.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, (BehaviorModuleAssignment) darkScansInternIntern);
      var referenceResultMap = new ReferenceResultMap(spectralMeasurementUnit.Name);
      referenceResultMap.Add(spectralOperationResultMap1.ReferenceMeasurementType, spectralOperationResultMap1);
      // When ExternalMin is skipped, GetIncludedReferenceTypesAsMask returns no ExternalMin flag
      // for this unit's map.
      if (!spectralMeasurementUnit.IgnoresMinimumReferenceForNormalization)
        referenceResultMap.Add(spectralOperationResultMap2.ReferenceMeasurementType, spectralOperationResultMap2);
      referenceResultMap.Add(spectralOperationResultMap3.ReferenceMeasurementType, spectralOperationResultMap3);
      return referenceResultMap;
    }

    /// <summary>
    /// Decides whether an extra dark measurement matching the sample parameters is attached to the
    /// external reference entries.
    /// </summary>
    private static bool HasAdditionDarkMeasurementForSampleParameters(ISpectralMeasurementUnit spectralMeasurementUnit)
    {
      // The multi-module check is evaluated up front, even when the short-circuit below would not
      // need it.
      var flag = spectralMeasurementUnit.HasMultiModuleSampleChannel();
      // Because && binds tighter than ||, the result is true in three cases: manual integration
      // time is used; measurements are synchronized and the unit either has a multi-module sample
      // channel or is not sequential; or any sample integration time factor differs from 1.0 by
      // more than 0.01. Example: factors 1.0 and 1.005 do not trigger the last test, while 1.02
      // does; an empty factor list never does.
      return spectralMeasurementUnit.SampleMeasurementUseManualIntegrationTime || spectralMeasurementUnit.SynchronizeMeasurements &&
             (flag || !spectralMeasurementUnit.IsSequential()) ||
             spectralMeasurementUnit.SampleMeasurementIntegrationTimeFactors.Any(f => Math.Abs(f - 1.0) > 0.01);
    }

    /// <summary>
    /// True when darks are taken on the external maximum measurement, alone or together with the
    /// minimum; the builders pass the negation of this to the dark assignments.
    /// </summary>
    private static bool MeasureDarkOnExternalMax(ISpectralMeasurementUnit spectralMeasurementUnit) => spectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement ||
                                                                                                      spectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;

    /// <summary>
    /// Mirror of MeasureDarkOnExternalMax for the external minimum; the combined setting makes both
    /// helpers return true.
    /// </summary>
    private static bool MeasureDarkOnExternalMin(ISpectralMeasurementUnit spectralMeasurementUnit) => spectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurement ||
                                                                                                      spectralMeasurementUnit.DarkOnExternalReferenceBehavior == DarkOnExternalReferenceBehavior.OnExternalMinimumMeasurementAndOnExternalMaximumMeasurement;

    /// <summary>
    /// Maps each spectrum source whose SpectralType equals the requested channel to a
    /// ModuleIdentifier carrying its UniqueID, range, type and the given behaviour, keeping source
    /// order.
    /// </summary>
    private static List<ModuleIdentifier> BuildModuleIdentifiers(IEnumerable<ISpectrumSource> spectrumSources,
      SpectralMeasurementChannelType spectralMeasurementChannelType,
      SpectralOperationBehavior spectralOperationBehavior)
    {
      // ToList runs the query at once, so each call returns a new list. A unit with no source on
      // that channel yields an empty list, not null.
      return spectrumSources.Where(ss =>
        ss.SpectralType == spectralMeasurementChannelType).Select(source =>
        new ModuleIdentifier(source.UniqueID, source.SpectralRange, source.SpectralType,
          spectralOperationBehavior)).ToList();
    }
  }
}
