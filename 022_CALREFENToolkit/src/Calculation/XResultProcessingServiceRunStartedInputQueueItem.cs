/*
 * Announces that a run started on a process controller; Run forwards the run id and product to the
 * parent's StartRun on the queue's worker thread.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using CALREFEN.Toolkit.Product;

    internal class XResultProcessingServiceRunStartedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        /// <summary>
        /// Passes no cycle identifier to the base constructor.
        /// </summary>
        public XResultProcessingServiceRunStartedInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, Guid runId, IProductDefinition product) : base(queue, processControllerName)
        {
            RunId = runId;
            Product = product;
        }

        public Guid RunId { get; }

        public IProductDefinition Product { get; }

        public override string Name => $"RunStarted: On '{ProcessControllerName}', runId = '{RunId}', product = '{Product?.Description?.Name}'";

        public override void Run()
        {
            Queue.Parent.StartRun(ProcessControllerName, Product, RunId);
        }
    }
}
