/*
 * Holds the shared state of input queue items: the owning queue, the controller name and the cycle
 * id. It also wraps Run in a Task that is created but not started, so subclass work happens only
 * when something starts that task.
 */
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Calculation
{
	internal abstract class XResultProcessingServiceInputQueueItemBase : IXResultProcessingServiceQueueItem
	{
		public abstract string Name { get; }

		protected XResultProcessingServiceInputQueueItemBase(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier)
		{
			Queue = queue;
			ProcessControllerName = processControllerName;
			CycleIdentifier = cycleIdentifier;
			// The delegate binds the overridden Run, which executes only after construction has
			// completed, so subclass fields are already set.
			Task = new Task(Run);
		}

		public XResultProcessingServiceInputQueue Queue { get; }

		public string ProcessControllerName { get; }

		public ulong CycleIdentifier { get; }

		public Task Task { get; }

		public abstract void Run();
	}
}
