/*
 * Runs queued delegates inside an Android started service. Run adds a delegate to a static queue
 * and, when no start is recorded, starts the service through the current activity. OnStartCommand
 * then drains the queue, logs any exception a delegate throws, clears the record and stops itself.
 */
using Android.App;
using Android.Content;
using System;
using Android.OS;
using System.Collections.Generic;
using GalreBex;
using System.Threading.Tasks;
using static Xamarin.Essentials.Platform;

namespace PriviNix
{
    [Service]
    public class BackgroundTaskService : Service, IBackgroundTaskService
    {
        private static readonly Queue<Action> ActionQueue = new Queue<Action>();
        
        private static ComponentName Current { get; set; }

        public void Run(Action action)
        {
            ActionQueue.Enqueue(action);

            if (Current is null)
            {
                Intent intent = new Intent(CurrentActivity, typeof(BackgroundTaskService));
                Current = CurrentActivity.StartService(intent);
            }
        }

        public void Run(Func<Task> action)
        {
            // Only the async delegate's synchronous part runs inside the drain loop's try block,
            // because the returned task isn't awaited.
            Run(new Action(() => action()));
        }

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            while (ActionQueue.TryDequeue(out var action))
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error in Android Background Service!!!");
                }
            }

            // Clearing the record lets the next Run start the service again.
            Current = null;
            StopSelf();

            return StartCommandResult.Sticky;
        }
    }
}
