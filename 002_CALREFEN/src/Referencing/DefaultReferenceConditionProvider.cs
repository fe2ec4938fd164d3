/*
 * Works out which reference conditions each measurement unit cannot set up by itself, and passes
 * those units to protected virtual wait hooks that do nothing here, so a subclass supplies the
 * actual waiting or prompting. The white, black and dark capability checks read the unit's
 * AutoWhiteReference, AutoBlackReference and AutoDarkReference flags, and resistance units never
 * report a minimum they can set up alone. Single-unit and collection overloads use the same
 * filters. The collection overloads first group the units by condition, then call the matching
 * Multiple hook once for each group that is not empty. Helpers build LocalizableText prompts and
 * title keys that list unit names and, where present, certificate file names.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Extensions;

namespace CALREFEN.Referencing
{
	/// <summary>
	/// Default provider: it decides which units need an outside reference step, and subclasses
	/// override the empty hooks to carry that step out.
	/// </summary>
	public class DefaultReferenceConditionProvider : IReferenceConditionProvider
	{
		#region IReferenceConditionProvider implementation

		/// <summary>
		/// All three white checks read the same AutoWhiteReference flag whatever the unit's mode;
		/// they are virtual so a subclass can judge each mode separately.
		/// </summary>
		public virtual bool CanProvideTransmissionWhiteCondition(ISpectralMeasurementUnit measurementUnit)
		{
			return measurementUnit.AutoWhiteReference;
		}

		public virtual bool CanProvideReflectionWhiteCondition(ISpectralMeasurementUnit measurementUnit)
		{
			return measurementUnit.AutoWhiteReference;
		}

		public virtual bool CanProvideEmissionWhiteCondition(ISpectralMeasurementUnit measurementUnit)
		{
			return measurementUnit.AutoWhiteReference;
		}

		/// <summary>
		/// The black check feeds both minimum-condition overloads and the blank-or-black branch of
		/// WaitForReferenceCondition.
		/// </summary>
		public virtual bool CanProvideBlackCondition(ISpectralMeasurementUnit measurementUnit)
		{
			return measurementUnit.AutoBlackReference;
		}

		/// <summary>
		/// The dark check gates both lamp-off and lamp-on waits, so overriding it changes both
		/// together.
		/// </summary>
		public virtual bool CanProvideDarkCondition(ISpectralMeasurementUnit measurementUnit)
		{
			return measurementUnit.AutoDarkReference;
		}

		/// <summary>
		/// The checks run in the order transmission, reflection, emission, and each one is tested
		/// on its own, so a unit that passes more than one gets each matching hook in turn; a unit
		/// that is not spectral gets none.
		/// </summary>
		public void WaitForExternalMaximumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;

			if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsTransmissionOnly() && !CanProvideTransmissionWhiteCondition(spectralMeasurementUnit))
			{
				WaitForTransmissionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
			}

			if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsReflection() && !CanProvideReflectionWhiteCondition(spectralMeasurementUnit))
			{
				WaitForReflectionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
			}

			if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsSingleBeamEmission() && !CanProvideEmissionWhiteCondition(spectralMeasurementUnit))
			{
				WaitForEmission(spectralMeasurementUnit, cancellationToken, contextFlags);
			}
		}

		/// <summary>
		/// Every group is built into an array before any hook runs, so a hook always sees a fixed
		/// set. The hooks run as reflection, then transmission, then emission, which is not the
		/// order of the single-unit overload.
		/// </summary>
		public void WaitForExternalMaximumCondition(System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			var musNonAutoMaxReflection = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsReflection() && !CanProvideReflectionWhiteCondition(smu)).ToArray();
			var musNonAutoMaxTransmission = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsTransmissionOnly() && !CanProvideTransmissionWhiteCondition(smu)).ToArray();
			var musNonAutoMaxEmission = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsSingleBeamEmission() && !CanProvideEmissionWhiteCondition(smu)).ToArray();

			if (musNonAutoMaxReflection.Any())
			{
				WaitForReflectionWhiteMultiple(musNonAutoMaxReflection, cancellationToken, contextFlags);
			}

			if (musNonAutoMaxTransmission.Any())
			{
				WaitForTransmissionWhiteMultiple(musNonAutoMaxTransmission, cancellationToken, contextFlags);
			}

			if (musNonAutoMaxEmission.Any())
			{
				WaitForEmissionMultiple(musNonAutoMaxEmission, cancellationToken, contextFlags);
			}
		}

		/// <summary>
		/// A unit that is both spectral and resistance gets the black hook first and then the
		/// resistance hook.
		/// </summary>
		public void WaitForExternalMinimumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			// Measure zero reference spectrum for reflection and transmission
			var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;

			if (spectralMeasurementUnit != null && !CanProvideBlackCondition(spectralMeasurementUnit))
			{
				WaitForBlack(spectralMeasurementUnit, cancellationToken, contextFlags);
			}

			var resistanceMeasurementUnit = measurementUnit as IResistanceMeasurementUnit;

			if (resistanceMeasurementUnit != null && !CanProvideResistanceMinimumCondition(resistanceMeasurementUnit))
			{
				WaitForResistanceMinimum(resistanceMeasurementUnit, cancellationToken, contextFlags);
			}
		}

		/// <summary>
		/// Always false and not virtual, so every resistance unit is sent to the resistance minimum
		/// hooks.
		/// </summary>
		public bool CanProvideResistanceMinimumCondition(IResistanceMeasurementUnit rmu)
		{
			return false;
		}

		public void WaitForExternalMinimumCondition(System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
			// This filter checks only the black capability, not the mode, so every spectral unit
			// without AutoBlackReference is put in the group.
			var spectralMeasurementUnits = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideBlackCondition(smu)).ToArray();
			if (spectralMeasurementUnits.Any())
			{
				WaitForBlackMultiple(spectralMeasurementUnits, cancellationToken, contextFlags);
			}

			var resistanceMeasurementUnits = measurementUnits.OfType<IResistanceMeasurementUnit>().Where(rmu => !CanProvideResistanceMinimumCondition(rmu)).ToArray();

			if (resistanceMeasurementUnits.Any())
			{
				WaitForResistanceMinimumMultiple(resistanceMeasurementUnits, cancellationToken, contextFlags);
			}
		}

		/// <summary>
		/// No capability flag is checked here: a single-beam reflection unit with a non-switchable
		/// measuring beam always gets the black hook, even if AutoBlackReference is set.
		/// </summary>
		public void WaitForInternalCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			// Measure internal black
			var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;

			// Only units that pass this test are handled. The lamp methods below skip exactly
			// these units, so the internal black stands in for their dark step.
			if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
			{
				WaitForBlack(spectralMeasurementUnit, cancellationToken, contextFlags);
            }
		}

		public void WaitForInternalCondition(System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
			var spectralMeasurementUnits = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
				.ToArray();

			if (spectralMeasurementUnits.Any())
			{
				WaitForBlackMultiple(spectralMeasurementUnits, cancellationToken, contextFlags);
			}
		}

		/// <summary>
		/// Passes true for the dark argument; the lamp-on overloads pass false with the same
		/// filter, so on and off calls reach the same set of units.
		/// </summary>
		public void WaitForLampOffOrShuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;

			if (spectralMeasurementUnit != null && !CanProvideDarkCondition(spectralMeasurementUnit) && !spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
			{
				// Units that pass the AutoDarkReference check or have a non-switchable beam are
				// skipped without any call.
				WaitForDark(spectralMeasurementUnit, cancellationToken, true, contextFlags);
			}
		}

		public void WaitForLampOffOrShuttered(System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
			var spectralMeasurementUnits = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideDarkCondition(smu) && !smu.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
				.ToArray();
			if (spectralMeasurementUnits.Any())
			{
				WaitForDarkMultiple(spectralMeasurementUnits, cancellationToken, true, contextFlags);
			}
		}

		/// <summary>
		/// Mirrors WaitForLampOffOrShuttered with the dark argument false.
		/// </summary>
		public void WaitForLampOnOrUnshuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;

			if (spectralMeasurementUnit != null && !CanProvideDarkCondition(spectralMeasurementUnit) &&
				!spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
			{
				WaitForDark(spectralMeasurementUnit, cancellationToken, false, contextFlags);
			}
		}

		public void WaitForLampOnOrUnshuttered(System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
			var spectralMeasurementUnits = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideDarkCondition(smu) && !smu.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
				.ToArray();

			if (spectralMeasurementUnits.Any())
			{
				WaitForDarkMultiple(spectralMeasurementUnits, cancellationToken, false, contextFlags);
			}
		}

		/// <summary>
		/// Does nothing here; it is virtual so a subclass can clear any state it keeps between
		/// runs.
		/// </summary>
		public virtual void Reset()
		{
		}

		/// <summary>
		/// Builds one list of the units that need the given condition, then sends it to the single
		/// hook when it holds one entry, to the multiple hook when it holds more, and to neither
		/// when it is empty. Example: ExternalWhite with two reflection units lacking auto white
		/// gives a count of 2 and one WaitForReferenceConditionMultiple call.
		/// </summary>
		public void WaitForReferenceCondition(ReferenceConditionType conditionType, int groupIndex, System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits,
			CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
			// An empty input returns before any filtering or hook call.
			if (!measurementUnits.ToArray().Any())
			{
				return;
			}

			// The list is not de-duplicated: a unit that passes two filters below is added twice
			// and counts twice.
			var measurementUnitsToReference = new System.Collections.Generic.List<IMeasurementUnit>();
			if (conditionType == ReferenceConditionType.ExternalWhite)
			{
				measurementUnitsToReference.AddRange(measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsReflection() && !CanProvideReflectionWhiteCondition(smu)).ToArray());
			}
			// For blank or black, the list takes transmission-only units lacking the white
			// capability, reflection units lacking black, and all resistance units, since their
			// minimum check is always false.
			if (conditionType == ReferenceConditionType.ExternalBlankOrBlack)
			{
				measurementUnitsToReference.AddRange(measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsTransmissionOnly() && !CanProvideTransmissionWhiteCondition(smu)).ToArray());
				measurementUnitsToReference.AddRange(measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsReflection() && !CanProvideBlackCondition(smu)).ToArray());
				measurementUnitsToReference.AddRange(measurementUnits.OfType<IResistanceMeasurementUnit>().Where(rmu => !CanProvideResistanceMinimumCondition(rmu)).ToArray());
			}
			// Internal takes every spectral unit lacking AutoDarkReference, whatever its mode; any
			// other condition type leaves the list empty.
			if (conditionType == ReferenceConditionType.Internal)
			{
				measurementUnitsToReference.AddRange(measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideDarkCondition(smu)).ToArray());
			}
			if (measurementUnitsToReference.Count == 1)
			{
				WaitForReferenceCondition(conditionType, groupIndex, measurementUnitsToReference.First(), cancellationToken, contextFlags);
			}
			else if (measurementUnitsToReference.Count > 1)
			{
				WaitForReferenceConditionMultiple(conditionType, groupIndex, measurementUnitsToReference, cancellationToken, contextFlags);
			}
		}

		/// <summary>
		/// Empty hook for the exactly-one case of WaitForReferenceCondition; subclasses override
		/// it.
		/// </summary>
		protected virtual void WaitForReferenceCondition(ReferenceConditionType conditionType, int groupIndex, IMeasurementUnit measurementUnit,
			CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForReferenceConditionMultiple(ReferenceConditionType conditionType, int groupIndex,
			System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		/// <summary>
		/// This hook and the ones after it are empty defaults. The public methods above choose
		/// which to call and with which units, so overriding them changes only what waiting means,
		/// not which units reach them.
		/// </summary>
		protected virtual void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForReflectionWhiteMultiple(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> musNonAutoMaxReflection, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForEmission(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		/// <summary>
		/// Despite its parameter name, this hook receives the emission group from the collection
		/// overload of WaitForExternalMaximumCondition.
		/// </summary>
		protected virtual void WaitForEmissionMultiple(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> musNonAutoMaxReflection, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForTransmissionWhiteMultiple(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> musNonAutoMaxTransmission, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForBlackMultiple(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForResistanceMinimum(IResistanceMeasurementUnit resistanceMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForResistanceMinimumMultiple(System.Collections.Generic.IEnumerable<IResistanceMeasurementUnit> resistanceMeasurementUnits, CancellationToken cancellationToken,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		/// <summary>
		/// The dark argument is true when called from the lamp-off methods and false from the
		/// lamp-on methods.
		/// </summary>
		protected virtual void WaitForDark(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		protected virtual void WaitForDarkMultiple(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, bool dark,
			ReferencingServiceExecutionContextFlags contextFlags)
		{
		}

		/// <summary>
		/// Chooses the prompt text for a condition by checking the whole set. For blank or black it
		/// uses the reflection black request if every unit is reflection-only spectral, the
		/// transmission request if every unit is transmission-only, the resistance request if every
		/// unit is resistance, and otherwise a generic blank message. All is true on an empty set,
		/// so an empty input takes the reflection black path with no names.
		/// </summary>
		protected string GetConditionRequest(ReferenceConditionType conditionType, System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits)
		{
			if (conditionType == ReferenceConditionType.ExternalBlankOrBlack)
			{
				if (measurementUnits.All(mu =>
					{
						var smu = mu as ISpectralMeasurementUnit;
						return smu != null && smu.IsReflectionOnly();
					}))
				{
					return GetReflectionReferenceRequest(measurementUnits.OfType<ISpectralMeasurementUnit>(), false);
				}

				if (measurementUnits.All(mu =>
					{
						var smu = mu as ISpectralMeasurementUnit;
						return smu != null && smu.IsTransmissionOnly();
					}))
				{
					return GetTransmissionReferenceRequest(measurementUnits.OfType<ISpectralMeasurementUnit>());
				}

				if (measurementUnits.All(mu => mu is IResistanceMeasurementUnit))
				{
					return GetResistanceZeroReferenceRequest(measurementUnits.OfType<IResistanceMeasurementUnit>());
				}

				// Mixed sets list every unit name, one per line, and the singular or multiple key
				// is chosen by the count.
				var measurementUnitsString = string.Join(System.Environment.NewLine, measurementUnits.Select(m => m.Name));

				// The method returns string, so this relies on LocalizableText converting to
				// string implicitly, as the code compiles.
				return
					new LocalizableText(measurementUnits.Count() > 1 ? "MESSAGE_REFERENCE_BLANK_MANUAL_MULTIPLE {0}" : "MESSAGE_REFERENCE_BLANK_MANUAL {0}", measurementUnitsString);
			}

			if (conditionType == ReferenceConditionType.ExternalWhite)
			{
				// Units that are not reflection units are left out of the white prompt. Internal
				// and any other type fall through to an empty string.
				return GetReflectionReferenceRequest(measurementUnits.OfType<ISpectralMeasurementUnit>().Where(mu => mu.IsReflection()), true);
			}

			return "";
		}

		/// <summary>
		/// Title keys follow the blank-or-black prompt only in part: all reflection-only units get
		/// the black title, and any other set, including transmission, resistance or mixed, gets
		/// the blank title.
		/// </summary>
		protected string GetConditionRequestTitle(ReferenceConditionType conditionType, System.Collections.Generic.IEnumerable<IMeasurementUnit> measurementUnits)
		{
			if (conditionType == ReferenceConditionType.ExternalBlankOrBlack)
			{
				if (measurementUnits.All(mu =>
					{
						var smu = mu as ISpectralMeasurementUnit;
						return smu != null && smu.IsReflectionOnly();
					}))
				{
					return "TITLE_REFERENCE_BLACK_MANUAL";
				}
				else
				{
					return "TITLE_REFERENCE_BLANK_MANUAL";
				}
			}

			if (conditionType == ReferenceConditionType.ExternalWhite)
			{
				return "TITLE_REFERENCE_WHITE_MANUAL";
			}

			if (conditionType == ReferenceConditionType.Internal)
			{
				return "TITLE_REFERENCE_INTERNAL";
			}

			return "";
		}

		#endregion IReferenceConditionProvider implementation

		/// <summary>
		/// A count of one or less, including zero, uses the singular key; names are joined by
		/// newlines.
		/// </summary>
		public static LocalizableText GetTransmissionReferenceRequest(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> measurementUnits)
		{
			var measurementUnitsString = string.Join(System.Environment.NewLine, measurementUnits.Select(m => m.Name));

			if (measurementUnits.Count() <= 1)
			{
				return new LocalizableText("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}", measurementUnitsString);
			}

			return new LocalizableText("MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION_MULTIPLE {0}", measurementUnitsString);
		}

		/// <summary>
		/// Same count rule as the transmission request: zero or one unit gives the singular key.
		/// </summary>
		public static LocalizableText GetResistanceZeroReferenceRequest(System.Collections.Generic.IEnumerable<IResistanceMeasurementUnit> measurementUnits)
		{
			var measurementUnitsString = string.Join(System.Environment.NewLine, measurementUnits.Select(m => m.Name));

			if (measurementUnits.Count() <= 1)
			{
				return new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL {0}", measurementUnitsString);
			}

			return new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL_MULTIPLE {0}", measurementUnitsString);
		}

		/// <summary>
		/// Exactly one unit goes to the single-unit overload, which passes the certificate as its
		/// own argument. Any other count, zero included, gives the multiple key with each name
		/// tagged by its certificate. The maximum certificate is used for white and the minimum for
		/// black.
		/// </summary>
		public static LocalizableText GetReflectionReferenceRequest(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> measurementUnits, bool white)
		{
			if (measurementUnits.Count() == 1)
			{
				return GetReflectionReferenceRequest(measurementUnits.First(), white);
			}

			var measurementUnitsString = string.Join(System.Environment.NewLine, measurementUnits.Select(m =>
			{
				var name = m.Name;
				var reflectionMeasurementUnit = m as IReflectionMeasurementUnit;
				if (reflectionMeasurementUnit != null)
				{
					var certificateData = white ? reflectionMeasurementUnit.MaximumCertificateData : reflectionMeasurementUnit.MinimumCertificateData;
					// Units without certificate data, or that are not reflection units, are listed
					// by name alone.
					if (NamedByteData.HasData(certificateData))
					{
						// Path.GetFileNameWithoutExtension strips folder and extension, so unit
						// "A" with certificate file "tile.cal" is listed as "A (tile)".
						name = name + " (" + Path.GetFileNameWithoutExtension(certificateData.Name) + ")";
					}
				}
				return name;
			}));

			return new LocalizableText(white ? "MESSAGE_REFERENCE_WHITE_MANUAL_MULTIPLE {0}" : "MESSAGE_REFERENCE_BLACK_MANUAL_MULTIPLE {0}", measurementUnitsString);
		}

		/// <summary>
		/// The certificate name is filled only for reflection units whose chosen certificate has
		/// data; otherwise it stays empty.
		/// </summary>
		public static LocalizableText GetReflectionReferenceRequest(ISpectralMeasurementUnit measurementUnit, bool white)
		{
			var certificateName = string.Empty;
			var reflectionMeasurementUnit = measurementUnit as IReflectionMeasurementUnit;
			if (reflectionMeasurementUnit != null)
			{
				var certificateData = white ? reflectionMeasurementUnit.MaximumCertificateData : reflectionMeasurementUnit.MinimumCertificateData;
				if (NamedByteData.HasData(certificateData))
				{
					certificateName = Path.GetFileNameWithoutExtension(certificateData.Name);
				}
			}

			// The two-placeholder key is used only when a certificate name exists. The certificate
			// argument is always passed, and the one-placeholder key does not use it.
			var format = string.IsNullOrEmpty(certificateName) ? (white ? "MESSAGE_REFERENCE_WHITE_MANUAL {0}" : "MESSAGE_REFERENCE_BLACK_MANUAL {0}") :
				(white ? "MESSAGE_REFERENCE_WHITE_MANUAL {0}{1}" : "MESSAGE_REFERENCE_BLACK_MANUAL {0}{1}");

			return new LocalizableText(format, measurementUnit.Name, certificateName);
		}

		/// <summary>
		/// Unlike the transmission request, zero units give the multiple key here, because only a
		/// count of exactly one uses the single-unit overload.
		/// </summary>
		public static LocalizableText GetEmissionReferenceRequest(System.Collections.Generic.IEnumerable<ISpectralMeasurementUnit> measurementUnits)
		{
			if (measurementUnits.Count() == 1)
			{
				return GetEmissionReferenceRequest(measurementUnits.First());
			}

			var measurementUnitsString = string.Join(System.Environment.NewLine, measurementUnits.Select(m =>
			{
				var name = m.Name;
				// Certificate tags are added only for single-beam emission units that derive from
				// SpectralMeasurementUnitBase, and they always use the maximum certificate.
				if (m.IsSingleBeamEmission())
				{
					var spectralMeasurementUnitBase = m as SpectralMeasurementUnitBase;
					if (spectralMeasurementUnitBase != null)
					{
						var certificateData = spectralMeasurementUnitBase.MaximumCertificateData;
						if (NamedByteData.HasData(certificateData))
						{
							name = name + " (" + Path.GetFileNameWithoutExtension(certificateData.Name) + ")";
						}
					}
				}
				return name;
			}));

			return new LocalizableText("MESSAGE_REFERENCE_EMISSION_MANUAL_MULTIPLE {0}", measurementUnitsString);
		}

		/// <summary>
		/// Builds the single-unit emission prompt with the same rule as the reflection one: the key
		/// gains a second placeholder only when a maximum certificate name was found.
		/// </summary>
		public static LocalizableText GetEmissionReferenceRequest(ISpectralMeasurementUnit measurementUnit)
		{
			var certificateName = string.Empty;
			if (measurementUnit.IsSingleBeamEmission())
			{
				var spectralMeasurementUnitBase = measurementUnit as SpectralMeasurementUnitBase;
				if (spectralMeasurementUnitBase != null)
				{
					var certificateData = spectralMeasurementUnitBase.MaximumCertificateData;
					if (NamedByteData.HasData(certificateData))
					{
						certificateName = Path.GetFileNameWithoutExtension(certificateData.Name);
					}
				}
			}

			var format = string.IsNullOrEmpty(certificateName) ? "MESSAGE_REFERENCE_EMISSION_MANUAL {0}" : "MESSAGE_REFERENCE_EMISSION_MANUAL {0}{1}";

			return new LocalizableText(format, measurementUnit.Name, certificateName);
		}
	}
}
