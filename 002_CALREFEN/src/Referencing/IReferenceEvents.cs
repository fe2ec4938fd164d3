using System;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Declares an event handler for use with reference measurements.
    /// </summary>
    public delegate void ReferenceMeasurementFinishedEvent( object sender, ReferenceMeasurementFinishedEventArgs args );

    /// <summary>
    /// Facilitates a communication between different components which use reference measurements.
    /// </summary>
    public interface IReferenceEvents
    {
        /// <summary>
        /// Fires the specified topic.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        void Fire( string topic, object sender, EventArgs e );

        /// <summary>
        /// Raised by a component to request a reference measurement.
        /// </summary>
        event ReferenceMeasurementRequestEvent ReferenceMeasurementRequested;
    }
}
