using System;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Lang;
using PriviNix.ServiceImplementations.Notifications.Local;
using GalreBex;
using String = System.String;

/// <summary>
/// Runs in its own ":remote" process, so app statics may be unset here; that is why each dependency
/// below falls back to a freshly created instance.
/// </summary>
[BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver", Process = ":remote")]
public class LocalNotificationReceiver : BroadcastReceiver
{
    public override void OnReceive(Context context, Intent intent)
    {
        if (intent?.Extras != null)
        {
            // A missing "id" extra reads as 0 and is looked up like any other id.
            int id = intent.GetIntExtra("id", 0);

            // populate database (ONESIGNAL RETURNS BEFORE MIMETRA IS FULLY INITIALIZED)
            StaticHelpers.EnsureDatabaseExists(context);

            // create the object from the database using the intent id
            AlarmNotification alarm = (Authentication.CurrentAccount?.Alarms ?? new AlarmNotificationManager()).GetObjectByID(id, true);

             // Show the notification using the static local notification service
             (LocalNotificationServiceImplementation.Instance ?? new LocalNotificationServiceImplementation()).Show(alarm);

        }
    }
}
