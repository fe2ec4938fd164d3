/*
 * Adds a bounded action queue to OPCLink, so callers can enqueue register, unregister and write
 * requests and return at once. An OPCActionQueue worker then applies them through the inherited
 * locked methods. The queue is created and started before the base starts the OPC service, and
 * stopped before the base stops it.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Services;

namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// OPCLink using a queue for asynchronous write/read operations. Write/Read is not blocked.
    /// </summary>
    public class OPCQueueLink : OPCLink, IOPCAsyncNodeService, IOPCNodeService
    {
        private static class PropertyNames
        {
            public const string QueueLength = "QueueLength";
        }

        /// <summary>
        /// Maximum number of items in the read/write queue.
        /// </summary>
        [Property(PropertyNames.QueueLength, "Maximum number of queue items", "General", "Defines the maximum number of items in the read/write queue.", 1000)]
        public int QueueLength { get; set; }

        /// <summary>
        /// Created in PostSubcomponentsInit, so the Enqueue methods need that call first.
        /// </summary>
        private OPCActionQueue _queue;

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            // The queue receives this link, so it reads QueueLength from it and calls this link's
            // Register, Unregister and Write.
            _queue = new OPCActionQueue(this);
            ((InitializableComposableBase)_queue).Init();
            _queue.Start();

            return base.PostSubcomponentsInit();
        }

        /// <inheritdoc />
        public override void PreSubcomponentsDeInit()
        {
            // Stopping the queue first ends action processing before the base disposes the
            // service.
            _queue.Stop();
            ((InitializableComposableBase)_queue).DeInit();

            base.PreSubcomponentsDeInit();
        }

        /// <inheritdoc />
        protected override void OnStarted() { }
        
        /// <inheritdoc />
        protected override void OnStopping() { }

        /// <inheritdoc />
        public void EnqueueRegister(string tagName, Type type, bool writable = false)
        {
            // Returns as soon as the item is queued; when the queue is full, an already queued
            // item is discarded instead of the caller being blocked.
            _queue.Enqueue(new QueueItem(new OPCRegisterAction(tagName, type, writable)));
        }

        /// <inheritdoc />
        public void EnqueueRegister<TType>(string tagName, bool writable = false)
        {
            EnqueueRegister(tagName, typeof(TType), writable);
        }

        /// <inheritdoc />
        public void EnqueueUnregister(string tagName)
        {
            _queue.Enqueue(new QueueItem(new OPCUnregisterAction(tagName)));
        }

        /// <inheritdoc />
        public void EnqueueWrite(string tagName, object value)
        {
            _queue.Enqueue(new QueueItem(new OPCWriteAction(tagName, value)));
        }
    }
}
