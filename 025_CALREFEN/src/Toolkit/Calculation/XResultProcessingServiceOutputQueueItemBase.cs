/*
 * Holds the shared state of output queue items: the owning queue, the controller name and the run
 * id used for run matching. It also wraps Run in an unstarted Task, so subclass work happens only
 * when that task is started.
 */
using System;
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Calculation
{
	internal abstract class XResultProcessingServiceOutputQueueItemBase : IXResultProcessingServiceQueueItem
	{
		public abstract string Name { get; }

		protected XResultProcessingServiceOutputQueueItemBase(XResultProcessingServiceOutputQueue queue, string processControllerName, Guid runId)
		{
			Queue = queue;
			ProcessControllerName = processControllerName;
			RunId = runId;
			// Construction does not start the Task.
			Task = new Task(Run);
		}

		public XResultProcessingServiceOutputQueue Queue { get; }

		public string ProcessControllerName { get; }

		public Guid RunId { get; }

		public Task Task { get; }

		public abstract void Run();
	}
}
