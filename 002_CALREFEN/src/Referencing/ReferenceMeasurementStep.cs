namespace CALREFEN.Referencing
{
    /// <summary>
    /// Defines a single reference measurement step.
    /// </summary>
    public class ReferenceMeasurementStep
    {
        /// <summary>
        /// Gets the <see cref="IReferenceMeasurement" /> to measure.
        /// </summary>
        /// <value>
        /// The <see cref="IReferenceMeasurement" />.
        /// </value>
        public IReferenceMeasurement ReferenceMeasurement { get; }

        /// <summary>
        /// Gets the <see cref="ReferenceMeasurementType" />
        /// to specify how the <see cref="ReferenceMeasurement" /> is measured.
        /// </summary>
        /// <value>
        /// The <see cref="ReferenceMeasurementType" />.
        /// </value>
        public ReferenceMeasurementType ReferenceMeasurementType { get; }

        /// <summary>
        /// Gets the reference measurement step group.
        /// </summary>
        /// <value>
        /// The reference measurement step group.
        /// </value>
        public int ReferenceMeasurementStepGroup { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceMeasurementStep"/> class.
        /// </summary>
        /// <param name="referenceMeasurementStepGroup">The reference measurement group.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="referenceMeasurement">The reference measurement.</param>
        public ReferenceMeasurementStep(int referenceMeasurementStepGroup, ReferenceMeasurementType referenceMeasurementType,
            IReferenceMeasurement referenceMeasurement)
        {
            // The group number is kept as an int and not tied to a ReferenceMeasurementStepGroup
            // instance, so it must be kept in step with that group's GroupIndex by the caller.
            this.ReferenceMeasurementStepGroup = referenceMeasurementStepGroup;
            this.ReferenceMeasurementType = referenceMeasurementType;
            this.ReferenceMeasurement = referenceMeasurement;
        }
    }
}
