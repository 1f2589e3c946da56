/*
 * Android implementation of the push service. The constructor gets NotificationManagerCompat from
 * the current activity and starts OneSignal so that notifications still appear while the app is in
 * focus. Opened notifications are routed to OneSignalService.ShouldOpenFromNotification, and the
 * player id is handed to SetPlayerID on a background task. SetSubscription does not change the
 * OneSignal subscription itself: it opens the system notification settings and completes when the
 * app next resumes.
 */
using System;
using Android.Util;
using Android.Content;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json;
using GalreBex;

namespace PriviNix
{
    public class OneSignalServiceImplementation : IOneSignalService
    {
        public string OneSignalAppID = AppSettings.OneSignalAppID;
        private readonly global::Android.Support.V4.App.NotificationManagerCompat NotificationManager;

        public bool NotificationsEnabled { get { return NotificationManager.AreNotificationsEnabled(); } }

        public OneSignalServiceImplementation()
        {

            // Any failure during setup is logged and swallowed, so constructing the service does
            // not throw.
            try
            {
                NotificationManager = global::Android.Support.V4.App.NotificationManagerCompat.From(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

                OneSignal.Current.StartInit(OneSignalAppID)
                         .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                         .HandleNotificationOpened(OneSignalService.ShouldOpenFromNotification)
                         .EndInit();

                System.Threading.Tasks.Task.Run(()=> { OneSignal.Current.IdsAvailable(OneSignalService.SetPlayerID); });
            
            } 
            catch( Exception ex )
            {
                GalreBex.Logger.Error(ex, ex.Message);
            }
        }
        public System.Threading.Tasks.Task<bool> SetSubscription(bool enabled)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            EventHandler<AppResumeEventArgs> handler = null;
            // The handler unsubscribes itself, so only the first resume after opening settings
            // completes the task, with the current system setting as its result.
            handler = (sender, args) => {
                tcs.SetResult(NotificationsEnabled);
                GalreBex.App.Resuming -= handler;
            };
            // The handler is attached before the settings activity starts, so a resume that
            // happens right away is not missed.
            GalreBex.App.Resuming += handler;
            Intent intent = new Intent();
            intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
            //for Android 5-7
            intent.PutExtra("app_package", Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageName);
            intent.PutExtra("app_uid", Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationInfo.Uid);

            // for Android 8 and above
            intent.PutExtra("android.provider.extra.APP_PACKAGE", Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageName);

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
            return tcs.Task;

        }

        public void SendMessage(string message)
        {
        }
    }
}
