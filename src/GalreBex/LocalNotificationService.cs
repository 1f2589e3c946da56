/*
 * Forwards notification calls to a platform ILocalNotificationService that the Xamarin.Forms
 * DependencyService resolves. Initialize must run before any Send or Cancel, because those methods
 * use PlatformService without checking it.
 */
using GalreBex.Utilities.Notifications.Local;

using Xamarin.Forms;

namespace GalreBex
{
	public static class LocalNotificationService
	{
		static ILocalNotificationService PlatformService { get; set; }

		public static void Initialize()
		{
			// The service is resolved only once, but the platform Initialize still runs on every
			// call.
			if (PlatformService == null)
				PlatformService = DependencyService.Get<ILocalNotificationService>();

            PlatformService.Initialize();
		}

		public static void Send(string title, string body)
		{
			PlatformService.SendNotification(title, body);
		}

		public static void Send(AlarmNotification alarm)
		{
			PlatformService.SendNotification(alarm);
		}

        public static void Cancel(int id)
        {
            PlatformService.Cancel(id);
        }
    }
}
