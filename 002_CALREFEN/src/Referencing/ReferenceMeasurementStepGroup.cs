using System.Collections.Generic;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Defines a group of <see cref="ReferenceMeasurementStep" />.
    /// </summary>
    public class ReferenceMeasurementStepGroup
    {
        /// <summary>
        /// Gets an <see cref="IEnumerable{T}" /> of <see cref="ReferenceMeasurementStep" /> that belong to the current instance.
        /// </summary>
        /// <value>
        /// The <see cref="ReferenceMeasurementStep" />s.
        /// </value>
        public IEnumerable<ReferenceMeasurementStep> ReferenceMeasurementSteps { get; }

        /// <summary>
        /// Gets or sets the <see cref="ReferenceConditionType" /> that limits the measurements that shall be measured.
        /// </summary>
        /// <value>
        /// The <see cref="ReferenceConditionType" />.
        /// </value>
        public ReferenceConditionType? ConditionType { get; set; }

        /// <summary>
        /// Gets the <see cref="ReferenceMeasurementType" /> of all <see cref="ReferenceMeasurementSteps" />
        /// in the current instance.
        /// </summary>
        /// <value>
        /// The combined <see cref="ReferenceMeasurementType" />.
        /// </value>
        public ReferenceMeasurementType ReferenceMeasurementType { get; }

        /// <summary>
        /// Gets or sets the index of the group (e.g. for referencing with different stepper positions).
        /// </summary>
        /// <value>
        /// Index of the group.
        /// </value>
        public int GroupIndex { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceMeasurementStepGroup"/> class.
        /// </summary>
        /// <param name="referenceMeasurementSteps">A collection of <see cref="ReferenceMeasurementStep" />
        /// to initialize the <see cref="ReferenceMeasurementSteps" />.</param>
        /// <param name="referenceCondition">The <see cref="ReferenceConditionType"/>
        /// that limits the measurements that shall be measured.</param>
        /// <param name="groupIndex">Index of the group (e.g. for referencing with different stepper positions).</param>
        public ReferenceMeasurementStepGroup(IEnumerable<ReferenceMeasurementStep> referenceMeasurementSteps,
            ReferenceConditionType referenceCondition, int groupIndex)
        {
            // The sequence is stored as given, not copied, and is enumerated again below; a lazy
            // or one-shot sequence is enumerated once per use.
            this.ReferenceMeasurementSteps = referenceMeasurementSteps;

            // The condition is always set here, so ConditionType is null only if a caller later
            // assigns null.
            this.ConditionType = referenceCondition;

            this.GroupIndex = groupIndex;

            // The combined type is computed once at construction; steps added to the source
            // sequence afterwards are not reflected in ReferenceMeasurementType.
            foreach(var referenceMeasurementStep in this.ReferenceMeasurementSteps)
            {
                // OR-ing flags means duplicates have no effect and an empty step list leaves the
                // value at None.
                this.ReferenceMeasurementType |= referenceMeasurementStep.ReferenceMeasurementType;
            }
        }
    }
}
