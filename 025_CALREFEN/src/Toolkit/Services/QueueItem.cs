/*
 * Wraps one queued object with a settable error count and last exception; ToString appends the
 * object's text to the type name.
 */
using System;

namespace CALREFEN.Toolkit.Services
{
    public class QueueItem
    {
        public QueueItem(object queueObject)
        {
            QueueObject = queueObject;
        }

        public object QueueObject { get; set; }

        public int ErrorCount { get; set; }

        public Exception LastException { get; set; }

        public override string ToString()
        {
            return base.ToString() + QueueObject;
        }
    }
}
