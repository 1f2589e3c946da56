/*
 * A static front for push notifications. The platform implementation is fetched once through
 * DependencyService. The OneSignal open handler passes the payload's action and lastSyncDate to
 * LaunchManager. Initialize must run before NotificationsEnabled, SetSubscription or SendMessage,
 * because they call PlatformService directly.
 */
using System;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin.Core;
using Xamarin.Forms;
using Exception = System.Exception;

namespace GalreBex
{
    public static class RemoteNotificationService
    {
        private static IRemoteNotificationService PlatformService { get; set; }
        public static bool NotificationsEnabled => PlatformService.NotificationsEnabled;

        public static void Initialize()
        {
            // The null guard makes repeated Initialize calls fetch the global instance only once.
            if (PlatformService == null)
                PlatformService = DependencyService.Get<IRemoteNotificationService>(DependencyFetchTarget.GlobalInstance);
        }

        public static async Task<bool> SetSubscription(bool enabled)
        {
            return await PlatformService.SetSubscription(enabled);
        }
        public static void ShouldOpenFromNotification(NotificationOpenedResult result)
        {
            try
            {
                var body = result.notification.body;
                var data = result.notification.additionalData;

                AnalyticsService.TrackEvent(EventCategory.OpenedPushNotification,result.notification);

                // Both start null, so a missing key or null additionalData passes null to
                // RegisterNotification; any value found is passed as its ToString text.
                object action = null, lastSync = null;
                data?.TryGetValue("action", out action);
                data?.TryGetValue("lastSyncDate", out lastSync);

                LaunchManager.RegisterNotification(action?.ToString(), lastSync?.ToString());
            }

            catch (Exception e)
            {
                // Any exception from tracking or registering is logged and kept inside the
                // handler, so a malformed payload does not escape it.
                Logger.Error(e, e.Message);
            }
        }

        public static Notification NotificationReceived(Notification notification)
        {
            // Returns the received notification unchanged.
            return notification;
        }

        public static void SetPlayerID(string userID, string pushToken)
        {
            // Stores userID as the device's OneSignal UID in its metadata.
            Device.MetaData.OneSignalUID = userID;
        }

        public static void SendMessage(string message)
        {
            PlatformService.SendMessage(message);
        }
    }
}
