/*
 * Shared base for output-queue items, carrying the owning queue, the controller name and the run
 * identifier that items such as the evaluated-results item compare against the controller's
 * current run.
 */
using System;
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Calculation
{
    internal abstract class XResultProcessingServiceOutputQueueItemBase : IXResultProcessingServiceQueueItem
    {
        protected XResultProcessingServiceOutputQueueItemBase(XResultProcessingServiceOutputQueue queue, string processControllerName, Guid runId)
        {
            Queue = queue;
            ProcessControllerName = processControllerName;
            RunId = runId;
            // Created cold around the virtual Run, so the derived override executes when this task
            // is started.
            Task = new Task(Run);
        }

        public XResultProcessingServiceOutputQueue Queue { get; }
        public string ProcessControllerName { get; }
        public Guid RunId { get; }
        public Task Task { get; }

        public abstract string Name { get; }
        public abstract void Run();
    }
}
