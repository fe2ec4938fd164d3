/*
 * An action result that also carries a file as named byte data.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Composables.Action
{
    public interface IComposableActionFileResult : IComposableActionResult
    {
        NamedByteData File { get; }
    }
}
