using System;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Push notifications on or off; switching goes through the system's notification settings and
    /// the switch then shows what the user chose there.
    /// </summary>
    public class NotificationSettings
    {
        private readonly TableSection Section;

        public NotificationSettings()
        {
            var notifications = new SwitchCell { Text = "Notifications", On = RemoteNotificationService.NotificationsEnabled };
            notifications.OnChanged += async (sender, e) =>
            {
                if (e.Value == RemoteNotificationService.NotificationsEnabled)
                    return;
                try
                {
                    notifications.On = await RemoteNotificationService.SetSubscription(e.Value);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "NotificationSettings: the subscription could not be changed.");
                    notifications.On = RemoteNotificationService.NotificationsEnabled;
                }
            };
            Section = new TableSection("Notifications") { notifications };
        }

        public static implicit operator TableSection(NotificationSettings settings) => settings.Section;
    }
}
