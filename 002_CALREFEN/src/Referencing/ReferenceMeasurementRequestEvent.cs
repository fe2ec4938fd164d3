/*
 * Declares the handler signature for reference measurement requests, taking the sender and the
 * request arguments.
 */
namespace CALREFEN.Referencing
{
    public delegate void ReferenceMeasurementRequestEvent(object sender,
        ReferenceMeasurementRequestEventArgs args);
}
