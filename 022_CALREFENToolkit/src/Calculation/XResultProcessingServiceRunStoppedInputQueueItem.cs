/*
 * Announces that a run stopped on a process controller; Run hands the run id to the parent's
 * StopRun.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;

    internal class XResultProcessingServiceRunStoppedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        /// <summary>
        /// Like the run-started item, it carries no cycle identifier.
        /// </summary>
        public XResultProcessingServiceRunStoppedInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, Guid runId) : base(queue, processControllerName)
        {
            RunId = runId;
        }

        public Guid RunId { get; }

        public override string Name => $"RunStopped: On '{ProcessControllerName}', runId = '{RunId}'";

        public override void Run()
        {
            Queue.Parent.StopRun(ProcessControllerName, RunId);
        }
    }
}
