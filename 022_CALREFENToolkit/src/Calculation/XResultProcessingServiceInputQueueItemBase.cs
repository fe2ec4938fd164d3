/*
 * Shared base for input-queue items: it holds the owning queue, the controller name and the cycle
 * identifier, and wraps Run in a Task that it creates but does not start.
 */
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Calculation
{
    internal abstract class XResultProcessingServiceInputQueueItemBase : IXResultProcessingServiceQueueItem
    {
        /// <summary>
        /// Items that have no cycle use identifier 0.
        /// </summary>
        protected XResultProcessingServiceInputQueueItemBase(XResultProcessingServiceInputQueue queue, string processControllerName)
            : this(queue, processControllerName, 0)
        {
        }

        protected XResultProcessingServiceInputQueueItemBase(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier)
        {
            Queue = queue;
            ProcessControllerName = processControllerName;
            CycleIdentifier = cycleIdentifier;
            // Created cold around the virtual Run, so the derived override executes whenever this
            // task is started.
            Task = new Task(Run);
        }

        public XResultProcessingServiceInputQueue Queue { get; }

        public string ProcessControllerName { get; }

        public ulong CycleIdentifier { get; }
        public Task Task { get; }

        public abstract string Name { get; }
        public abstract void Run();
    }
}
