using System.Linq;

namespace LocalNotifications.Droid
{
    using Android.App;
    using Android.Content;
    using Android.OS;

    using System;

    //BOOT RECEIVER to take care of device reboot
    [BroadcastReceiver(Enabled = true, Label = "Reboot complete receiver", Process = ":remote")]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    [Service(Exported = true)]
    public class BootReceiver : BroadcastReceiver
    {
        // Reschedules every saved reminder after a restart, because alarms set through the system
        // are gone once the device reboots.
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != "android.intent.action.BOOT_COMPLETED")
            {
                return;
            }

            // The store must exist before it is read, or the lookup below would fail on a fresh
            // install.
            PriviNix.ServiceImplementations.Notifications.Local.StaticHelpers.EnsureDatabaseExists(context);

            var notificationManager = new GalreBex.AlarmNotificationManager();
            var notifications = notificationManager.GetAllObjects();
            var notificationService = PriviNix.ServiceImplementations.Notifications.Local.LocalNotificationServiceImplementation.Instance ?? new PriviNix.ServiceImplementations.Notifications.Local.LocalNotificationServiceImplementation();

            // Walks the list from the end. ElementAt is called on each pass, so the order follows
            // whatever GetAllObjects returned.
            for (var i = notifications.Count() - 1; i >= 0; i--)
            {
                var notification = notifications.ElementAt(i);
                if (notification.IsCompleted)
                {
                    // Finished reminders only get their alarm cancelled and their row removed, and
                    // are not shown again. The app may not have started in this process, so the
                    // platform service is used directly.
                    notificationService.Cancel(notification.Id);
                    notificationManager.DeleteFromTable(notification.Id);
                }
                else
                {
                    notificationService.SendNotification(notification);
                }
            }
        }
    }
}
