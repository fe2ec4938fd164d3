using System;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common
{
    /// <summary>
    /// This class allows executing actions and functions with multiple retries
    /// </summary>
    public static class Retry
    {
        /// <summary>
        /// Executes an action. It will retry if an exception occurres until either the maximum number
        /// of retries is exceeded or the action succeeds.
        /// </summary>
        /// <param name="actionToRetry">The action to retry</param>
        /// <param name="retries">The maximum number of retries</param>
        /// <param name="customLogAction">A custom log action to allow own logging of exceptions and execution result.
        ///                               If not specified, the default logging will be used</param>
        public static void Action(Action actionToRetry, uint retries, Action<Exception, uint> customLogAction = null)
        {
            Exception exception = null;
            // retries counts extra attempts, so the action runs at most retries + 1 times, e.g.
            // retries 2 gives attempts 0, 1 and 2, with no delay between them.
            for (var i = 0u; i <= retries; i++)
            {
                try
                {
                    actionToRetry();
                    return;
                }
                catch (Exception e)
                {
                    // Every exception type leads to another attempt.
                    exception = e;
                    if (customLogAction != null)
                    {
                        // The attempt index i is zero-based; the default message shows it against
                        // retries + 1 trials, so the last attempt for retries 2 reads "trial 2 of
                        // 3".
                        customLogAction(e, i);
                    }
                    else
                    {
                        Logger.Error($"Error while executing {actionToRetry.Method.Name} on trial {i} of {retries+1} trials: {e.Message}");
                    }
                }
            }

            // Reaching this point means every attempt failed; only the last exception is rethrown,
            // earlier ones reach only the log.
            if (exception != null)
                throw exception;
        }

        /// <summary>
        /// Executes a function. It will retry if an exception occurres until either the maximum number
        /// of retries is exceeded or the function succeeds.
        /// </summary>
        /// <param name="functionToRetry">The function to retry</param>
        /// <param name="retries">The maximum number of retries</param>
        /// <param name="customLogAction">A custom log action to allow own logging of exceptions and execution result.
        ///                               If not specified, the default logging will be used</param>
        public static T Function<T>(Func<T> functionToRetry, uint retries, Action<Exception, uint> customLogAction = null)
        {
            Exception exception = null;
            uint i;

            // Same counting as Action: at most retries + 1 calls, and the first successful result
            // is returned at once.
            for (i = 0u; i <= retries; i++)
            {
                try
                {
                    return functionToRetry();
                }
                catch (Exception e)
                {
                    exception = e;
                    if (customLogAction != null)
                    {
                        customLogAction(e, i);
                    }
                    else
                    {
                        Logger.Error($"Error while executing {functionToRetry.Method.Name} on trial {i} of {retries+1} trials: {e.Message}");
                    }
                }
            }

            // Reached only after every call failed; the last exception is rethrown.
            throw exception;               
        }
    }
}
