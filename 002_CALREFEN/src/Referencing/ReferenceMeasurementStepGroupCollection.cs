using System.Collections.Generic;
using CALREFEN.Driver;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Defines a collection of <see cref="ReferenceMeasurementStepGroup" />.
    /// </summary>
    public class ReferenceMeasurementStepGroupCollection : List<ReferenceMeasurementStepGroup>
    {
        /// <summary>
        /// Gets the combined <see cref="ReferenceMeasurementType" /> out of all <see cref="ReferenceMeasurementStepGroup" /> in the
        /// current instance that belong to the specified <see cref="IMeasurementUnit" />.
        /// </summary>
        /// <param name="measurementUnit">The <see cref="IMeasurementUnit" /> to get the combined <see cref="ReferenceMeasurementType" /> for.</param>
        /// <returns>The combined <see cref="ReferenceMeasurementType"/>.</returns>
        public ReferenceMeasurementType GetCombinedReferenceMeasurementType(IMeasurementUnit measurementUnit)
        {
            // Starts from None so that a unit with no matching steps, or an empty collection,
            // yields None rather than a stale value.
            var combinedReferenceMeasurementType = ReferenceMeasurementType.None;

            foreach(var group in this)
            {
                foreach(var step in group.ReferenceMeasurementSteps)
                {
                    // Compares by reference, so a different object for the same unit (even with
                    // the same name) does not match.
                    if(step.ReferenceMeasurement.MeasurementUnit == measurementUnit)
                    {
                        // Types are OR-ed as flags; for example a step marked External and another
                        // marked Internal give External | Internal for that unit.
                        combinedReferenceMeasurementType |= step.ReferenceMeasurementType;
                    }
                }
            }

            return combinedReferenceMeasurementType;
        }
    }
}
