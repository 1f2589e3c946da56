/*
 * Static facade that forwards push-notification calls to a platform implementation found through
 * the Xamarin.Forms DependencyService, and handles the callback for an opened notification.
 * Initialize has to run first, because NotificationsEnabled, SetSubscription and SendMessage use
 * PlatformService directly. An opened notification's payload goes to analytics, and its "action"
 * and "lastSyncDate" extras go to LaunchManager.
 */
using System;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GalreBex
{
    public static class OneSignalService
    {
        static IOneSignalService PlatformService { get; set; }
        public static bool NotificationsEnabled { get { return PlatformService.NotificationsEnabled; } }
        
        public static void Initialize()
        {
            // The null check makes repeated calls harmless, because the service is resolved only
            // once.
            if (PlatformService == null)
            {
                PlatformService = DependencyService.Get<IOneSignalService>();
            }
        }
        public static async System.Threading.Tasks.Task<bool> SetSubscription(bool enabled)
        {
            return await PlatformService.SetSubscription(enabled);

        }
        public static void ShouldOpenFromNotification(OSNotificationOpenedResult result)
        {
         
            try
            {
                var payload = result.notification.payload;
                var additionalData = payload.additionalData;
                AnalyticsService.TrackEvent(EventCategory.OpenedPushNotification, payload);
                // If the payload has no additional data, both action and opts become null and are
                // passed on as null.
                var action = additionalData?["action"]?.ToString();
                var opts = additionalData?["lastSyncDate"]?.ToString();
                LaunchManager.RegisterNotification(action, opts);

            } catch( Exception ex )
            {
                Logger.Error(ex, ex.Message);
            }
        }

        public static void SetPlayerID(string userID, string pushToken)
        {
            Device.MetaData.OneSignalUID = userID;

        }
        public static void SendMessage(string message)
        {
            PlatformService.SendMessage(message);
        }
    }

}
