/*
 * Handler type of IEventManager's MeasurementUnitInitializedStateChanged event, receiving the
 * sender and its args.
 */
namespace CALREFEN.Toolkit
{
	public delegate void MeasurementUnitInitialiedStateChangedEventHandler( object sender, MeasurementUnitInitializedStateChangedEventArgs args);
}
