/*
 * Keeps at most MaxEventCount events, 100 by default: Add enqueues and then dequeues until the
 * count fits, and ToArray returns the contents ordered by TimeStamp.
 */
using System.Linq;
using CALREFEN.Toolkit.Buffer;

namespace CALREFEN.Toolkit
{
    public class SystemEventQueue : FlexQueue<SystemEvent>
    {
        public int MaxEventCount { get; set; }

        public SystemEventQueue()
        {
            MaxEventCount = 100;
        }


        public SystemEvent[] ToArray()
        {
            return this.Cast<SystemEvent>().OrderBy(ev => ev.TimeStamp).ToArray();
        }
        public void Add(SystemEvent newEvent)
        {
            Enqueue(newEvent);

            while (Count > MaxEventCount)
            {
                Dequeue();
            }
        }
    }
}
