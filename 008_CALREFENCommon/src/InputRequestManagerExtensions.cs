using System.Threading;

namespace CALREFEN.Common
{
    /// <summary>
    /// Extension methods for <see cref="IInputRequestManager"/>.
    /// </summary>
    public static class InputRequestManagerExtensions
    {
        /// <summary>
        /// Blocks until the request is answered, with no timeout and no cancellation.
        /// </summary>
        public static IInputResponse RequestAndWaitForResponse(this IInputRequestManager manager, IInputRequest inputRequest)
        {
            return manager.RequestAndWaitForResponse(inputRequest, Timeout.InfiniteTimeSpan, CancellationToken.None);
        }
    }
}
