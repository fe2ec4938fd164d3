/*
 * Holds an action's names, description and visibility, plus flags limiting it to service mode or
 * the initialized state.
 */
namespace CALREFEN.Composables.Action
{
    public interface IComposableActionDescription
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        bool IsServiceModeOnly { get; }
        bool InInitializedStateOnly { get; }
        bool IsVisible { get; set; }
    }
}
