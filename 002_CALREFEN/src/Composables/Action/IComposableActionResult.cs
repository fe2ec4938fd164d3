/*
 * Reports whether an action succeeded and whether it changed the configuration.
 */
namespace CALREFEN.Composables.Action
{
    public interface IComposableActionResult
    {
        bool IsSuccessful { get; }
        bool IsConfigurationModified { get; }
    }
}
