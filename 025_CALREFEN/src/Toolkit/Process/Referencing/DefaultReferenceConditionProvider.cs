/*
 * Decides, for each measurement unit, which reference conditions must be waited for from outside,
 * and hands those units to protected wait hooks. A unit is routed to a white, black or dark hook
 * only when it cannot supply that condition itself, as reported by the virtual CanProvide checks
 * that read the unit's Auto flags. Resistance units are always routed to the resistance minimum
 * hook. Each public method has a single-unit overload and a collection overload. The collection
 * overload filters with the same test and calls the matching Multiple hook once, and only when at
 * least one unit qualifies. Every hook is empty here, so waiting happens only in subclasses that
 * override them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Extensions;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Can be used as is, where no wait ever blocks, or as a base whose overrides of the CanProvide
    /// checks change which units reach the hooks, in both the single and the collection overloads.
    /// </summary>
    public class DefaultReferenceConditionProvider : IReferenceConditionProvider
    {
        #region Explicit external reference conditions
        /// <summary>
        /// Whether the reference condition provider can deliver a transmission white reference condition.
        /// </summary>
        /// <param name="measurementUnit">measurement unit</param>
        /// <returns>value</returns>
        public virtual bool CanProvideTransmissionWhiteCondition(ISpectralMeasurementUnit measurementUnit)
        {
            // Reads the same AutoWhiteReference flag as the reflection check, so by default one
            // flag decides both white conditions; overriding either check separates them.
            return measurementUnit.AutoWhiteReference;
        }

        /// <summary>
        /// Whether the reference condition provider can deliver a reflection white reference condition.
        /// </summary>
        /// <param name="measurementUnit">measurement unit</param>
        /// <returns>value</returns>
        public virtual bool CanProvideReflectionWhiteCondition(ISpectralMeasurementUnit measurementUnit)
        {
            return measurementUnit.AutoWhiteReference;
        }

        /// <summary>
        /// Whether the reference condition provider can deliver a black reference condition.
        /// </summary>
        /// <param name="measurementUnit">measurement unit</param>
        /// <returns>value</returns>
        public virtual bool CanProvideBlackCondition(ISpectralMeasurementUnit measurementUnit)
        {
            // True means the unit's black reference is automatic, so the minimum-condition
            // dispatchers skip WaitForBlack for it.
            return measurementUnit.AutoBlackReference;
        }

        /// <summary>
        /// Whether the reference condition provider can deliver a dark reference condition.
        /// </summary>
        /// <param name="measurementUnit">measurement unit</param>
        /// <returns>value</returns>
        public bool CanProvideDarkCondition(ISpectralMeasurementUnit measurementUnit)
        {
            // Not virtual, so subclasses cannot change the dark decision; it gates both the
            // lamp-off and the lamp-on dispatch pairs.
            return measurementUnit.AutoDarkReference;
        }

        /// <summary>
        /// Reports and waits for external maximum conditions (white reference and black reference) if required by the passed-in measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="contextFlags">Execution context flags.</param>
        public void WaitForExternalMaximumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // A unit that is not spectral, or a null argument, makes this null, and both white
            // checks below are skipped, so nothing is waited for.
            var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            // The transmission white wait is only for units the extension reports as
            // transmission-only; units that also reflect fall to the reflection branch.
            if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsTransmissionOnly() && !CanProvideTransmissionWhiteCondition(spectralMeasurementUnit))
            {
                WaitForTransmissionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
            }

            // Checked separately, not as an else, so a unit meeting both tests would wait twice,
            // transmission first; the collection overload waits for reflection first.
            if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsReflection() && !CanProvideReflectionWhiteCondition(spectralMeasurementUnit))
            {
                WaitForReflectionWhite(spectralMeasurementUnit, cancellationToken, contextFlags);
            }
        }

        public void WaitForExternalMaximumCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // ToArray takes a snapshot, so each CanProvide check runs once per unit, and the Any
            // test and the hook both see the same set; a null sequence throws in OfType.
            var musNonAutoMaxReflection = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsReflection() && !CanProvideReflectionWhiteCondition(smu)).ToArray();
            var musNonAutoMaxTransmission = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => smu.IsTransmissionOnly() && !CanProvideTransmissionWhiteCondition(smu)).ToArray();
            // With an empty filter result the hook is not called at all, so overrides never
            // receive an empty set.
            if (musNonAutoMaxReflection.Any())
            {
                WaitForReflectionWhiteMultiple(musNonAutoMaxReflection, cancellationToken, contextFlags);
            }
            if (musNonAutoMaxTransmission.Any())
            {
                WaitForTransmissionWhiteMultiple(musNonAutoMaxTransmission, cancellationToken, contextFlags);
            }
        }

        /// <summary>
        /// Reports and waits for external minimum conditions (black reference) if required by the passed-in measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="contextFlags">Execution context flags.</param>
        public void WaitForExternalMinimumCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Spectral and resistance are tested independently, so a unit implementing both
            // interfaces can trigger both the black and the resistance waits.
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
        /// Always false and not virtual, so every resistance unit reaching the minimum-condition
        /// methods is routed to a resistance hook.
        /// </summary>
        public bool CanProvideResistanceMinimumCondition(IResistanceMeasurementUnit rmu)
        {
            return false;
        }

        public void WaitForExternalMinimumCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Takes every spectral unit whose black reference is not automatic, whether reflection
            // or transmission, unlike the maximum filters, which split by measuring mode.
            var musNonAutoMinOrMinTr = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideBlackCondition(smu)).ToArray();
            // The lambda parameter is a resistance unit despite its name; the result is every
            // resistance unit in the input.
            var musNonAutoMinR = measurementUnits.OfType<IResistanceMeasurementUnit>().Where(smu => !CanProvideResistanceMinimumCondition(smu)).ToArray();
            if (musNonAutoMinOrMinTr.Any())
            {
                WaitForBlackMultiple(musNonAutoMinOrMinTr, cancellationToken, contextFlags);
            }
            if (musNonAutoMinR.Any())
            {
                WaitForResistanceMinimumMultiple(musNonAutoMinR, cancellationToken, contextFlags);
            }
        }
        #endregion

        #region Internal condition check
        /// <summary>
        /// Reports and waits for internal conditions (black reference, single flash reflection) if required by the passed-in measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="contextFlags">Execution context flags.</param>
        public void WaitForInternalCondition(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // black reference: if the measurement unit is single flash reflection without measuring beam chopper
            var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            // Not gated by CanProvideBlackCondition: a single-beam reflection unit with a
            // non-switchable measuring beam waits for black even when its AutoBlackReference is
            // set.
            if (spectralMeasurementUnit != null && spectralMeasurementUnit.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam())
            {
                WaitForBlack(spectralMeasurementUnit, cancellationToken, contextFlags);
            }
        }

        public void WaitForInternalCondition(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Same single-beam test as the single overload; all matching units go to one
            // WaitForBlackMultiple call.
            var musInternalBlackOrMinTr = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu =>
                 smu.IsSingleBeamReflectionWithNonSwitchableMeasuringBeam()).ToArray();

            if (musInternalBlackOrMinTr.Any())
            {
                WaitForBlackMultiple(musInternalBlackOrMinTr, cancellationToken, contextFlags);
            }
        }
        #endregion

        #region Explicit external lamp-off-or-shuttered, lamp-on-or-unshuttered conditions
        /// <summary>
        /// Reports and waits for external lamp off or shuttered conditions if required by the passed-in measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="contextFlags">Execution context flags.</param>
        public void WaitForLampOffOrShuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            if (spectralMeasurementUnit != null && !CanProvideDarkCondition(spectralMeasurementUnit))
            {
                // true marks the lamp-off-or-shuttered state; the lamp-on counterpart passes false
                // to the same hook.
                WaitForDark(spectralMeasurementUnit, cancellationToken, true, contextFlags);
            }
        }

        public void WaitForLampOffOrShuttered(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            // Lamp off and lamp on share this filter, so a unit with automatic dark referencing is
            // never asked for either state.
            var musNonAutoDark = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideDarkCondition(smu)).ToArray();
            if (musNonAutoDark.Any())
            {
                WaitForDarkMultiple(musNonAutoDark, cancellationToken, true, contextFlags);
            }
        }

        /// <summary>
        /// Reports and waits for external lamp on or unshuttered conditions if required by the passed-in measurement unit.
        /// </summary>
        /// <param name="measurementUnit">The measurement unit.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="contextFlags">Execution context flags.</param>
        public void WaitForLampOnOrUnshuttered(IMeasurementUnit measurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var spectralMeasurementUnit = measurementUnit as ISpectralMeasurementUnit;
            if (spectralMeasurementUnit != null && !CanProvideDarkCondition(spectralMeasurementUnit))
            {
                // false selects lamp on or unshuttered, so overrides of WaitForDark must branch on
                // the flag.
                WaitForDark(spectralMeasurementUnit, cancellationToken, false, contextFlags);
            }
        }

        public void WaitForLampOnOrUnshuttered(IEnumerable<IMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
            var musNonAutoDark = measurementUnits.OfType<ISpectralMeasurementUnit>().Where(smu => !CanProvideDarkCondition(smu)).ToArray();
            if (musNonAutoDark.Any())
            {
                WaitForDarkMultiple(musNonAutoDark, cancellationToken, false, contextFlags);
            }
        }
        #endregion

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Called only for units that fail CanProvideReflectionWhiteCondition; the cancellation
        /// token and context flags are passed through untouched for overrides to honour.
        /// </summary>
        protected virtual void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        protected virtual void WaitForReflectionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> musNonAutoMaxReflection, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        protected virtual void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        protected virtual void WaitForTransmissionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> musNonAutoMaxTransmission, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        /// <summary>
        /// Reached from both the external minimum path and the internal single-beam path, so an
        /// override cannot tell from its arguments which one called it.
        /// </summary>
        protected virtual void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        protected virtual void WaitForBlackMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        protected virtual void WaitForResistanceMinimum(IResistanceMeasurementUnit resistanceMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        protected virtual void WaitForResistanceMinimumMultiple(IEnumerable<IResistanceMeasurementUnit> resistanceMeasurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        /// <summary>
        /// The dark argument is true for lamp off or shuttered and false for lamp on or
        /// unshuttered.
        /// </summary>
        protected virtual void WaitForDark(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }

        /// <summary>
        /// Receives the filtered array of units without automatic dark referencing, never empty,
        /// with the same dark flag meaning as WaitForDark.
        /// </summary>
        protected virtual void WaitForDarkMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, bool dark, ReferencingServiceExecutionContextFlags contextFlags)
        {
        }
    }
}
