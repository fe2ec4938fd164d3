/*
 * Returns an already completed task holding the given result, set through a TaskCompletionSource
 * before it is returned.
 */
using System.Threading.Tasks;

namespace CALREFEN.Common.Utility
{
    public static class TaskUtils
    {
        public static Task<T> FromResult<T>(T result)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetResult(result);
            return tcs.Task;
        }
    }
}
