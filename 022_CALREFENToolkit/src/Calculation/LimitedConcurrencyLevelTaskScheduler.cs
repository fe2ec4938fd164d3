/*
 * Runs queued tasks on thread-pool work items while never letting more workers run than the limit
 * given at construction. QueueTask appends a task to a shared linked list and starts a new worker
 * only while fewer workers than the limit are running. Each worker takes tasks from the front of
 * the list in queue order until it finds the list empty, then lowers the worker count and ends.
 * The list and the worker count are shared by all threads, and both are changed only while the
 * list is locked.
 */
namespace CALREFEN.Toolkit.Calculation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Task scheduler that runs queued tasks on the thread pool with at most the given number of
    /// tasks running at the same time.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Tasks waiting for a worker, oldest first; this list is also the lock object that guards
        /// the worker count.
        /// </summary>
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maximumConcurrencyLevel;
        /// <summary>
        /// Workers started and not yet finished; it is read and changed only inside lock (_tasks).
        /// </summary>
        private int _runningWorkers;

        public LimitedConcurrencyLevelTaskScheduler(int maximumConcurrencyLevel)
        {
            // Zero or a negative limit is rejected; a limit of 1 runs the tasks one after another
            // in queue order.
            if (maximumConcurrencyLevel < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumConcurrencyLevel));
            }
            _maximumConcurrencyLevel = maximumConcurrencyLevel;
        }

        public override int MaximumConcurrencyLevel => _maximumConcurrencyLevel;

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                // Example with a limit of 2: while two workers run, a third task only waits in the
                // list, and one of those workers takes it after finishing its current task.
                if (_runningWorkers >= _maximumConcurrencyLevel)
                {
                    return;
                }
                _runningWorkers++;
            }
            // The count was raised under the lock, so a concurrent QueueTask already counts this
            // worker before it starts.
            ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
        }

        private void RunQueuedTasks()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        // The count is lowered under the same lock as the empty check, so a task
                        // queued right after this sees a free slot and starts a new worker instead
                        // of waiting forever.
                        _runningWorkers--;
                        return;
                    }
                    task = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                // The task runs outside the lock so other threads can queue or dequeue while it
                // runs.
                TryExecuteTask(task);
            }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // A task that was queued may run inline only if it can still be removed from the list,
            // so that no worker takes it as well.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
            {
                return false;
            }
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks)
            {
                return _tasks.Remove(task);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                // A copy is returned so the caller can enumerate it without holding the lock.
                return _tasks.ToArray();
            }
        }
    }
}
