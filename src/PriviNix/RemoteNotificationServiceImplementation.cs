/*
 * Connects the app to OneSignal push notifications on Android and reports whether the user allows
 * notifications. The constructor initializes OneSignal, passes the player ID and push token to
 * RemoteNotificationService, and hooks its opened and will-show handlers. Any failure there is
 * logged rather than thrown. SetSubscription cannot toggle permission itself, so it opens the
 * system notification settings and returns a task that completes with the enabled state when the
 * app next resumes.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Core.App;
using GalreBex;
using OneSignalSDK.Xamarin;
using Application = Android.App.Application;
using static GalreBex.App;
using Xamarin.Essentials;

namespace PriviNix
{
    public class RemoteNotificationServiceImplementation : IRemoteNotificationService
    {
        /// <summary>
        /// Set first in the constructor; if that step throws, it stays null and
        /// NotificationsEnabled cannot be read.
        /// </summary>
        private readonly NotificationManagerCompat NotificationManager;

        public RemoteNotificationServiceImplementation()
        {
            try
            {
                NotificationManager = NotificationManagerCompat.From(Platform.CurrentActivity);
                OneSignal.Default.Initialize(OneSignalAppID);
                var playerID = OneSignal.Default.PushSubscriptionState.userId;
                var deviceToken = OneSignal.Default.PushSubscriptionState.pushToken;
                RemoteNotificationService.SetPlayerID(playerID, deviceToken);
                OneSignal.Default.NotificationOpened += RemoteNotificationService.ShouldOpenFromNotification;
                OneSignal.Default.NotificationWillShow += RemoteNotificationService.NotificationReceived;

            }
            catch (System.Exception e)
            {
                Logger.Error(e, e.Message);
            }
        }

        public bool NotificationsEnabled => NotificationManager.AreNotificationsEnabled();
        /// <summary>
        /// Field initializers run before the constructor body, so this value is already set when
        /// Initialize reads it.
        /// </summary>
        public string OneSignalAppID = AppSettings.OneSignalAppID;

        public Task<bool> SetSubscription(bool enabled)
        {
            //we can't re-subscribe from the device since the device for some reason had previously unsubscribed somewhere else.
            //present the system settings dialog
            // A second call before the app resumes shares the pending task and its one handler.
            task = task?.Task.IsCompleted == false ? task : new TaskCompletionSource<bool>();
            Resuming -= ReturnTaskFromIntent;
            Resuming += ReturnTaskFromIntent;
            // The settings intent carries the package both under the platform's ExtraAppPackage
            // key and as app_package, together with app_uid.
            var intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionAppNotificationSettings);
            intent.PutExtra("app_package", Platform.CurrentActivity.PackageName);
            intent.PutExtra("app_uid", Platform.CurrentActivity.ApplicationInfo.Uid);
            intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, Platform.CurrentActivity.PackageName);
            Platform.CurrentActivity.StartActivity(intent);
            // The returned task stays pending until the app resumes; nothing here completes it on
            // error or timeout.
            return task.Task;
        }
        private TaskCompletionSource<bool> task;

        /// <summary>
        /// Runs on the next Resuming event and reads the permission state at that moment. It then
        /// detaches itself, so later resumes do not call SetResult again on a finished task.
        /// </summary>
        void ReturnTaskFromIntent(object sender, EventArgs args)
        {
            task.SetResult(NotificationsEnabled);
            Resuming -= ReturnTaskFromIntent;
        }

        /// <summary>
        /// Does nothing on this platform.
        /// </summary>
        public void SendMessage(string message)
        {
        }
    }
}
