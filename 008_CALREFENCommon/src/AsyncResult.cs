using System;

namespace CALREFEN.Common
{
    /// <summary>
    ///     Template based version of the AsyncResult class.
    /// </summary>
    /// <typeparam name="TData">Type of the result data.</typeparam>
    public class AsyncResult<TData> : AsyncResult
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="callback">Async callback</param>
        /// <param name="state">State of the call</param>
        public AsyncResult(AsyncCallback callback, object state) : base(callback, state)
        {
        }

        /// <summary>
        ///     Result of the async operation.
        /// </summary>
        /// <value>Get returns TData, Set sets TData</value>
        public TData Result { get; private set; }

        /// <summary>
        ///     Complete the async operation.
        /// </summary>
        /// <param name="result">Data object of the operation</param>
        /// <param name="completedSynchronously">Flag indicating a synchronous completion of the operation</param>
        public void Complete(TData result, bool completedSynchronously)
        {
            // Result is stored before completion is signalled, so it is in place for anything that
            // reads it once the operation counts as complete.
            Result = result;
            Complete(completedSynchronously);
        }

        /// <summary>
        ///     Stores the Data and throws an exception if necessary.
        /// </summary>
        /// <param name="result">An AsyncResult object that stores the state of an asynchronous operation.</param>
        /// <returns>Template class containing the result of the async operation.</returns>
        public new static TData End(IAsyncResult result)
        {
            // Hides the base End. If the operation was completed only through Complete(bool),
            // Result is still default(TData).
            return End<AsyncResult<TData>>(result).Result;
        }
    }
}
