using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// Provide a simple background file remover that can be used for e.g. big files (images) that should be 
    /// deleted and blocking would lead to a worse performance because waiting for each delete to finish.
    /// Files to be deleted are put into a thread-safe queue and independently removed.
    /// </summary>
    public class BackgroundFileRemover
    {
        /// <summary>
        /// Token for aborting  the background file remover
        /// </summary>
        private readonly CancellationTokenSource _cts;

        /// <summary>
        /// Gets or sets a collection of files that should be deleted.
        /// </summary>
        public BlockingCollection<string> FilesToRemove { get; set; }

        /// <summary>
        /// Creates a new <see cref="BackgroundFileRemover"/> instance.
        /// </summary>
        public BackgroundFileRemover()
        {
            FilesToRemove = new BlockingCollection<string>();
            this._cts = new CancellationTokenSource();
            // The worker runs on its own task for the whole lifetime of the instance;
            // OnFinishedWork runs however the worker ended, including by cancellation.
            Task.Factory.StartNew(() => BackgroundDeletionWorkerProc(_cts.Token), _cts.Token).ContinueWith(OnFinishedWork);
        }

        /// <summary>
        /// Ends the background file remover independently from the state.
        /// </summary>
        public void Kill()
        {
            // Files still queued are not deleted after cancellation.
            _cts.Cancel();
        }

        /// <summary>
        /// Called when the work was finished, for test purposes.
        /// </summary>
        protected virtual void OnFinishedWork(Task task)
        {

        }

        /// <summary>
        /// Process the files to be deleted.
        /// </summary>
        private void BackgroundDeletionWorkerProc(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Take blocks until a file is queued, and throws OperationCanceledException on
                // cancellation; that ends the worker through its continuation.
                var file = FilesToRemove.Take(token);

                try
                {
                    // Files that are already gone are skipped quietly.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (ThreadAbortException)
                {
                    // Logging unclear - simply close the worker thread
                }
                catch (Exception ex)
                {
                    // A failed delete is logged and not retried, and the worker carries on with
                    // the next file.
                    Logger.Warning("BackgroundDeletion", $"Error while deleting \"{file}\": {ex.GetWellFormatedExceptionTree()}");
                }
            }
        }
    }
}
