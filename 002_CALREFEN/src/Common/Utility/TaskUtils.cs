/*
 * Returns an already completed task holding the given value, by setting a TaskCompletionSource's
 * result before handing out its task.
 */
using System.Threading.Tasks;

namespace CALREFEN.Common.Utility
{
    public static class TaskUtils
    {
        public static Task<T> FromResult<T>(T result)
        {
            var source = new TaskCompletionSource<T>();
            source.SetResult(result);
            return source.Task;
        }
    }
}
