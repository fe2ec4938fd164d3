/*
 * Handler type of the ProductViewChanged events on IEventManager and
 * IMeasurementSystemControlProvider.
 */
namespace CALREFEN.Toolkit
{
	public delegate void ProductViewChangeEventHandler( object sender, ProductViewChangedArgs args);
}
