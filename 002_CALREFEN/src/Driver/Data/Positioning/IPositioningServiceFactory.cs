/*
 * Factory that returns an IPositioningService through GetTraversingServiceInstance.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    public interface IPositioningServiceFactory
    {
        IPositioningService GetTraversingServiceInstance();
    }
}
