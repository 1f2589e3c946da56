/*
 * Holds two task queues, normal and priority, both limited by AppSettings.ParallelDownloadMax and
 * created once by the static constructor; Enqueue routes each task to one of them and CancelAll
 * cancels both.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace GalreBex
{
    public static class PriorityTaskQueue
    {
        public static TaskQueue DefaultQueue { get; set; }
        public static TaskQueue PriorityQueue { get; set; }

        static PriorityTaskQueue()
        {
            DefaultQueue = new TaskQueue(AppSettings.ParallelDownloadMax, "Default");
            PriorityQueue = new TaskQueue(AppSettings.ParallelDownloadMax, "Priority");
        }

        public static void Enqueue(Task task, bool priority)
        {
            // A task that has already completed, faulted or been cancelled is dropped.
            if (task.IsCompleted)
                return;

            if (priority)
            {
                // A priority task is first passed to the default queue's Pause, then queued on the
                // priority queue.
                DefaultQueue.Pause(task);
                PriorityQueue.Enqueue(task);
            }
            else
                DefaultQueue.Enqueue(task);
        }

        public static void CancelAll()
        {
            DefaultQueue.CancelAll();
            PriorityQueue.CancelAll();
        }
    }

}
