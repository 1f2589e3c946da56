using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalreBex
{
    public class TaskQueue
    {

        public HashSet<Task> PauseTasks;
        private static Task CurrentTask;
        private const int KeepAliveTime = 500; // keep worker up to 500ms, then schedule a new one when needed (avoid keeping thread awake even when idle)
        private SemaphoreSlim Semaphore;
        public ConcurrentQueue<Task> JobQueue;
        private CancellationTokenSource _WorkerCanceller;
        private TaskCompletionSource<bool> _NewTasks;
        private object PauseTasksAccessLock = new object();

        // Flag indicating that the Job Queue is paused by one or more sub-queues
        public bool Paused
        {
            get
            {
                bool hasPauses = false;
                lock (PauseTasksAccessLock)
                {
                    hasPauses = PauseTasks.Any();
                }
                return hasPauses;
            }
        }


        public bool Running => QueueWorker != null && QueueWorker.IsCompleted == false;
        // Max number of concurrent jobs to execute
        public int MaxConcurrency = 1;
        public string Name { get; private set; }
        public int JobCount { get => JobQueue.Count; }

        /// <summary>
        /// Queue Worker Thread
        /// </summary>
        public Task QueueWorker { get; set; }
        private CancellationTokenSource WorkerCanceller
        {
            get
            {
                try
                {
                    if (_WorkerCanceller == null)
                    {
                        _WorkerCanceller = new CancellationTokenSource();
                    }
                }
                catch (Exception)
                {

                    _WorkerCanceller = new CancellationTokenSource();
                }

                return _WorkerCanceller;
            }
            set
            {
                _WorkerCanceller = value;
            }
        }

        private Task NewTasks
        {
            get
            {
                if (_NewTasks == null || _NewTasks.Task.IsCompleted)
                {
                    _NewTasks = new TaskCompletionSource<bool>();
                }
                return _NewTasks.Task;
            }
        }

        /// <summary>
        /// Create a new TaskQueue object.
        /// </summary>
        /// <param name="maxParallelTasks"></param>
        public TaskQueue(int maxParallelTasks, string name = "")
        {
            Name = name;
            MaxConcurrency = maxParallelTasks;
            Semaphore = new SemaphoreSlim(MaxConcurrency);
            JobQueue = new ConcurrentQueue<Task>();
            _NewTasks = new TaskCompletionSource<bool>();
            PauseTasks = new HashSet<Task>();
        }

        /// <summary>
        /// Async Worker Task that continously pops and executes Tasks from 
        /// the Queue.
        /// </summary>
        /// <returns></returns>
        async Task CreateQueueWorker()
        {
            try
            {
                // going to cancel worker after it completes the next task, or when the queue is empty
                var worker = WorkerCanceller;
                while (JobQueue.Any())
                {
                    // Acquire a task slot
                    // throws OperationCanceled if task is canceled while waiting on semaphore
                    await Semaphore.WaitAsync(worker.Token);

                    // dequeue a job and create a task from it
                    Task job;
                    // A job is started only if it is still in the Created state and is not the job
                    // started just before. Jobs that are already running or finished are dropped,
                    // and their slot is handed back.
                    if (JobQueue.TryDequeue(out job) && job != CurrentTask && job.Status == TaskStatus.Created)
                    {
                        CurrentTask = job;
                        // Start schedules the job on the default scheduler. The semaphore, not
                        // this loop, limits how many jobs run at once to MaxConcurrency.
                        job.Start();
                        // The slot is released whether the job succeeds, faults or is cancelled.
                        job.ContinueWith(t =>
                        {
                            // free the task slot when this job is finished
                            Semaphore.Release();
                        });
                    }
                    else
                    {
                        // Release semaphore for no task -> should never happen
                        Semaphore.Release();
                    }
                    // if the queue is now empty, wait briefly for tasks to get added
                    if (!JobQueue.Any())
                    {
                        using (var cts = new CancellationTokenSource())
                        {
                            // NewTasks must be read before the delay starts. Enqueue completes
                            // this source, so an enqueue that arrives during the wait wakes the
                            // worker early.
                            Task listener = NewTasks;
                            // briefly wait for new tasks to get added
                            Task delay = Task.Delay(KeepAliveTime, cts.Token);

                            // If the delay wins and the queue is still empty, the while check ends
                            // the worker, and the next Enqueue starts a new one through TryStart.
                            if (await Task.WhenAny(delay, listener) == delay)
                            {
                                //delay completed
                                Logger.Information(Name + " TaskQueue Worker has Completed!");
                            }
                            cts.Cancel(); // cancel the other task

                        }

                    }


                }
            }
            catch (OperationCanceledException)
            {
                Logger.Information(Name + " TaskQueue Worker has been stopped! -> ID: " + this.GetHashCode().ToString());
            }
            catch (Exception e)
            {
                //for any unhandled exceptions record the error
                Logger.Error(e, Name + " TaskQueue.StartQueueWorker() -> Worker thread has errored!!!");

            }
            return;
        }

        /// <summary>
        /// Add the Job task to the local queue. 
        /// </summary>
        /// <param name="task"></param>
        public void Enqueue(Task task)
        {
            JobQueue.Enqueue(task);
            // This wakes a worker that is idling in its keep-alive wait. TrySetResult is used
            // because the source may already be completed.
            _NewTasks.TrySetResult(true);
            TryStart();
        }

        /// <summary>
        /// Pause the Queue until the specified task is addded.
        /// </summary>
        /// <param name="continueAfter"></param>
        public void Pause(Task continueAfter = null)
        {
            if (Running)
            {
                // Cancelling stops the worker when it next waits for a slot, also one idling with
                // an empty queue. Jobs already started keep running, and jobs still queued stay in
                // JobQueue for the next start.
                WorkerCanceller.Cancel();
                // Clearing these lets Running report false, so the next TryStart builds a new
                // worker with a new token.
                WorkerCanceller = null;
                QueueWorker = null;
            }

            if (continueAfter != null)
            {
                lock (PauseTasksAccessLock)
                {
                    PauseTasks.Add(continueAfter);
                }
                // The pause lasts until continueAfter finishes, whether it succeeds or fails. When
                // the last pause task finishes, FinishPauseTask restarts the queue.
                continueAfter.ContinueWith(FinishPauseTask);
            }
        }

        void FinishPauseTask(Task task)
        {
            lock (PauseTasksAccessLock)
            {
                PauseTasks.Remove(task);
            }
            if (!Paused)
            {
                TryStart();
            }
        }

        /// <summary>
        /// Resume the Queue if it is not already running.
        /// </summary>
        public bool TryStart()
        {
            // Paused and Running are checked without a lock, so two callers at the same moment
            // could each create a worker.
            if (!Paused && !Running)
            {
                QueueWorker = CreateQueueWorker();
                // A job enqueued while the worker was ending found it still running, so it is
                // started once the worker has ended, unless a pause stopped that worker.
                var canceller = WorkerCanceller;
                QueueWorker.ContinueWith(t => { if (!canceller.IsCancellationRequested && JobQueue.Any()) TryStart(); });
                return true;
            }
            return false;
        }

        public void CancelAll()
        {
            // Pause with no argument cancels the worker but adds no pause task, so a later Enqueue
            // starts the queue again.
            Pause();
            JobQueue.Clear();
        }
    }
}
