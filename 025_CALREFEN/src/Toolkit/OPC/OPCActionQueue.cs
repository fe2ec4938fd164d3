/*
 * Runs OPC register, unregister and write actions against an OPCQueueLink on the QueueServiceBase
 * worker instead of the caller's thread. The number of waiting items is bounded by the link's
 * QueueLength.
 */
using CALREFEN.Toolkit.Services;

namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Thread-safe queue implementation to write/read values to/from an OPC-server without blocking to long. 
    /// </summary>
    public class OPCActionQueue : QueueServiceBase
    {
        private readonly OPCQueueLink _link;

        /// <inheritdoc />
        public OPCActionQueue(OPCQueueLink queueLink)
        {
            _link = queueLink;
            Name = "OPCActionQueue";
        }

        /// <inheritdoc />
        protected override void ProcessQueueItem(QueueItem queueItem)
        {
            // Items that are not OPCAction, and OPCAction types other than the three handled
            // below, are ignored.
            if (!(queueItem.QueueObject is OPCAction action))
                return;

            if (action is OPCWriteAction writeAction)
            {
                _link.Write(writeAction.TagName, writeAction.TagValue);
                return;
            }

            if (action is OPCRegisterAction readAction)
            {
                _link.Register(readAction.TagName, readAction.TagType, readAction.IsWritable);
                return;
            }

            if (action is OPCUnregisterAction unregisterAction)
            {
                _link.Unregister(unregisterAction.TagName);
                return;
            }
        }

        /// <inheritdoc />
        public new void Enqueue(QueueItem queueItem)
        {
            // With QueueLength 1000, a queue holding 1000 items loses none before the add and
            // reaches 1001; at 1001, one item is discarded first, so the count stays at most
            // QueueLength + 1. This method hides the base Enqueue rather than overriding it, so
            // calls through a QueueServiceBase reference skip this limit.
            while (Items.Count > _link.QueueLength)
                Items.TryTake(out _);

            Items.Add(queueItem);
        }
    }
}
