/*
 * An action result that carries a caption and message text.
 */
namespace CALREFEN.Composables.Action
{
    public interface IComposableActionMessageResult : IComposableActionResult
    {
        string Caption { get; }
        string Message { get; }
    }
}
