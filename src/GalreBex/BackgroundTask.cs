/*
 * Runs delegates through a platform background-task service resolved once from the Xamarin.Forms
 * DependencyService; if none is registered, both Run overloads invoke the delegate directly on the
 * caller's thread.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace GalreBex
{
    public static class BackgroundTask
    {
        static IBackgroundTaskService Service;

        static BackgroundTask()
        {
            Service = DependencyService.Get<IBackgroundTaskService>();
        }

        public static void Run(Action action)
        {
            if (Service != null)
            {
                Service.Run(action);
            }
            else
            {
                action();
            }
        }

        public static void Run(Func<Task> action)
        {
            if (Service != null)
            {
                Service.Run(action);
            }
            else
            {
                // The returned Task is not awaited, so Run returns at the delegate's first
                // incomplete await.
                action();
            }
        }
    }
}
