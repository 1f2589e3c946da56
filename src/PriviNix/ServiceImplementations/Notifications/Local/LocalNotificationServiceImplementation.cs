/*
 * Shows local notifications on a single channel and schedules alarm notifications through
 * AlarmManager as broadcasts to LocalNotificationReceiver. Each scheduled broadcast uses the alarm
 * Id as its PendingIntent request code. Each method that shows or schedules checks
 * channelInitialized first, because manager stays null until CreateNotificationChannel runs. When
 * an alarm fires, Show(AlarmNotification) displays it and then either cancels it or schedules its
 * next occurrence. The first constructed instance becomes the static Instance; later instances
 * still work but create their channel lazily.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using System;
using Xamarin.Forms;
using GalreBex;
using GalreBex.Utilities.Notifications.Local;
using static Android.App.PendingIntent;
using Application = Android.App.Application;
using Environment = System.Environment;

namespace PriviNix.ServiceImplementations.Notifications.Local
{
    public class LocalNotificationServiceImplementation : ILocalNotificationService
    {
        public event EventHandler NotificationReceived;

        public const string channelId = "local";
        public const string channelName = "Local";
        public const string channelDescription = "The default channel for local notifications.";
        public const string IdKey = "id";
        const int NotificationIconResourceId = 2131623936;
        bool channelInitialized = false;
        NotificationManager manager;

        /// <summary>
        /// Gets the Singleton instance for the LocalNotificationService.
        /// </summary>
        public static LocalNotificationServiceImplementation Instance { get; private set; }

        public AlarmManager AlarmManager => Application.Context.GetSystemService(Service.AlarmService) as AlarmManager;

        public LocalNotificationServiceImplementation() => Initialize();

        public void Initialize()
        {
            if (Instance == null)
            {
                CreateNotificationChannel();
                Instance = this;
            }
        }

        public void SendNotification(string title, string message)
        {
            if (!channelInitialized)
                CreateNotificationChannel();

            Show(0, title, message);
        }

        public void SendNotification(AlarmNotification alarm)
        {
            if (!channelInitialized)
                CreateNotificationChannel();

            // An occurrence already in the past is dropped without scheduling or cancelling
            // anything.
            if (alarm.NextOccurrence.UtcDateTime < DateTime.UtcNow) return;
            var intent = CreateIntent(alarm, PendingIntentFlags.CancelCurrent);
            var time = GetNotifyTime(alarm.NextOccurrence.UtcDateTime);

            // Clearing any alarm for this request code first means rescheduling an Id replaces its
            // earlier time instead of adding another.
            AlarmManager.Cancel(intent);
            // API 23 and up may fire while the device is idle, API 21 and 22 use an exact time,
            // and older versions fall back to Set.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                AlarmManager.SetAndAllowWhileIdle(AlarmType.RtcWakeup, time, intent);
            }
            else
            {
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    AlarmManager.SetExact(AlarmType.RtcWakeup, time, intent);
                }
                else
                {
                    AlarmManager.Set(AlarmType.RtcWakeup, time, intent);
                }
            }
        }

        public void Cancel(int id)
        {
            if (!channelInitialized)
                CreateNotificationChannel();

            // Matches the PendingIntent built by CreateIntent for the same id, since the receiver
            // class and request code agree and extras are not part of the match.
            var intent = new Intent(Application.Context, typeof(LocalNotificationReceiver));
            var alarmIntent = GetBroadcast(Application.Context, id, intent, PendingIntentFlags.CancelCurrent);

            AlarmManager.Cancel(alarmIntent);
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new LocalNotificationEventArgs()
            {
                Title = title,
                Message = message,
            };

            // Raised with a null sender; handlers read the title and message from
            // LocalNotificationEventArgs.
            NotificationReceived?.Invoke(null, args);
        }

        public void Show(AlarmNotification alarm)
        {
            if (alarm == null) return;
            Show(alarm.Id, alarm.Title, alarm.Body);
            // A completed alarm has its scheduled broadcast removed, and a recurring one is
            // scheduled again for its NextOccurrence, which SendNotification skips if that time
            // has passed.
            if (alarm.IsCompleted)
            {
                Cancel(alarm.Id);
            }
            else if (alarm.IsRecurring)
            {
                SendNotification(alarm);
            }
        }

        public void Show(int id, string title, string message)
        {
            if (!channelInitialized)
                CreateNotificationChannel();

            var intent = new Intent(Application.Context, typeof(MainActivity));
            // The notification id doubles as the request code; tapping the notification opens the
            // activity.
            var pendingIntent = GetActivity(Application.Context, id, intent, PendingIntentFlags.UpdateCurrent);

            var notification = new AndroidX.Core.App.NotificationCompat.Builder(Application.Context, channelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, NotificationIconResourceId))
                .SetSmallIcon(NotificationIconResourceId)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
                .Build();
            // Reusing an id replaces the notification already shown under it.
            manager.Notify(id, notification);
        }

        PendingIntent CreateIntent(AlarmNotification alarm, PendingIntentFlags flags)
        {
            var intent = new Intent(Application.Context, typeof(LocalNotificationReceiver));
            intent.PutExtra(IdKey, alarm.Id);
            return GetBroadcast(Application.Context, alarm.Id, intent, flags);
        }

        void CreateNotificationChannel()
        {
            // Fetched on every API level because Show needs manager; only API 26 and up also get a
            // channel.
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var javaName = new Java.Lang.String(channelName);
                var channel = new NotificationChannel(channelId, javaName, NotificationImportance.Max)
                {
                    Description = channelDescription,
                };

                manager.CreateNotificationChannel(channel);
            }

            channelInitialized = true;
        }

        /// <summary>
        /// Converts to milliseconds since the Unix epoch for AlarmManager by shifting back the
        /// seconds between DateTime.MinValue and 1970, then dividing ticks by TicksPerMillisecond.
        /// For example, 1970-01-01 00:00:01 UTC gives 1000. A Utc-kind input passes
        /// ConvertTimeToUtc unchanged.
        /// </summary>
        long GetNotifyTime(DateTime notifyTime)
        {
            var utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            var epochDiff = (DateTime.UnixEpoch - DateTime.MinValue).TotalSeconds;
            return utcTime.AddSeconds(-epochDiff).Ticks / TimeSpan.TicksPerMillisecond;
        }
    }

    public static class StaticHelpers
    {
        /// <summary>
        /// Creates a database at the generated path only while GalreBex.Database is not ready, so
        /// later calls do nothing.
        /// </summary>
        public static void EnsureDatabaseExists(Context context)
        {
            if (!GalreBex.Database.Ready)
            {
                var path = GenerateDatabasePath(context);
                GalreBex.Database.InitializeNewDatabase(path);
            }
        }

        public static string GenerateDatabasePath(Context context)
        {
            // The file is named after the package name followed by AppSettings.SQLITE_EXTENSION
            // and placed in the Personal folder.
            var appName = context.PackageManager.GetPackageInfo(context.PackageName, 0).PackageName;
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), appName + AppSettings.SQLITE_EXTENSION);
        }
    }
}
