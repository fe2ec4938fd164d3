/*
 * Describes an action that runs with or without a parameter, returns a result, and exposes its
 * expected parameter and return types.
 */
namespace CALREFEN.Composables.Action
{
    public interface IComposableAction : IComposableActionDescription
    {
        System.Type ParameterType { get; }
        System.Type ReturnType { get; }

        IComposableActionResult Execute();
        IComposableActionResult Execute(IComposableActionParameter parameter);
    }
}
