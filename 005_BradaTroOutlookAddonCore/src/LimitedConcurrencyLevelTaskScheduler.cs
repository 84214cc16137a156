/*
 * A TaskScheduler keeps queued tasks in one linked list behind a lock and runs them on at most
 * maxDegreeOfParallelism thread-pool workers, each taking tasks from the front. runningWorkers
 * counts active workers under the same lock, and a worker gives up its slot only when it finds the
 * list empty. A task queued in the meantime therefore either claims a free slot or is taken by a
 * worker that is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BradaTro.Outlook.Addon.Core.Utility
{
    /// <summary>
    /// Runs queued tasks on the thread pool with at most maxDegreeOfParallelism of them at once,
    /// in the order they were queued.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> tasks = new LinkedList<Task>();
        private readonly int maxDegreeOfParallelism;
        /// <summary>
        /// Guarded by the tasks lock; it stays between 0 and maxDegreeOfParallelism.
        /// </summary>
        private int runningWorkers;

        /// <summary>
        /// Marks, per thread, the threads currently inside RunWorker, so inlining can be limited to
        /// them.
        /// </summary>
        [ThreadStatic]
        private static bool isWorkerThread;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            this.maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel => maxDegreeOfParallelism;

        protected sealed override void QueueTask(Task task)
        {
            lock (tasks)
            {
                tasks.AddLast(task);
                // With a limit of 2 and two workers running, the task just waits in the list and
                // no new worker is queued.
                if (runningWorkers >= maxDegreeOfParallelism)
                    return;
                runningWorkers++;
            }
            // The slot was claimed by the increment under the lock, so the work item is queued
            // after the lock is released.
            ThreadPool.UnsafeQueueUserWorkItem(_ => RunWorker(), null);
        }

        /// <summary>
        /// A worker takes tasks until the queue is empty, then gives its slot back.
        /// </summary>
        private void RunWorker()
        {
            isWorkerThread = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (tasks)
                    {
                        if (tasks.Count == 0)
                        {
                            runningWorkers--;
                            return;
                        }
                        task = tasks.First.Value;
                        tasks.RemoveFirst();
                    }
                    TryExecuteTask(task);
                }
            }
            finally
            {
                isWorkerThread = false;
            }
        }

        /// <summary>
        /// Inline only on this scheduler's own workers, so the limit holds.
        /// </summary>
        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!isWorkerThread)
                return false;
            // A queued task must leave the list before it runs inline; if removal fails, a worker
            // has already taken it.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (tasks)
                return tasks.Remove(task);
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            // Returns a copy made under the lock, so callers can enumerate it without holding the
            // lock.
            lock (tasks)
                return tasks.ToArray();
        }
    }
}
