/*
 * Checks and requests runtime permissions through Xamarin.Essentials. Require requests a
 * permission only when its status is not Granted. Request sets App.SuppressSleepResume for the
 * whole exchange. On denial it offers the app settings and throws MissingPermissionException if
 * the user declines or the permission is still not granted afterward. A Disabled or Restricted
 * status shows an alert and returns without throwing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalreBex
{
    public static class PermissionService
    {
        public static async Task Require<TPermission>() where TPermission : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            if (await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>() != PermissionStatus.Granted)
                await Request<TPermission>();
        }

        public static async Task<bool> HasPermission<TPermission>() where TPermission : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            return await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>() == PermissionStatus.Granted;
        }
        private static async Task Request<TPermission>() where TPermission : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            try
            {
                // The flag stays set through the prompt and any settings visit; the finally block
                // clears it on every exit, including the throws below.
                App.SuppressSleepResume = true;

                var status = await Device.GetResultFromMainThread(async () =>
                    await Xamarin.Essentials.Permissions.RequestAsync<TPermission>());


                // Granted and any status not listed here fall through the switch with no further
                // action.
                switch (status)
                {
                    case PermissionStatus.Denied:

                        string message = $"{typeof(TPermission).Name} permission was denied, without this permission {AppSettings.AppName} won't work as expected.\n\nWould you like to go to the settings to enable it?";

                        bool answer = await ApplicationAPI.Interface.DisplayPrompt("Permission Unavailable", message, "Go To Settings", "No");
                        if (!answer)
                            throw new MissingPermissionException<TPermission>();

                        await Device.RunExternalTask(() =>
                        {
                            Device.OpenAppSettings();
                            Console.WriteLine("");
                        });
                        // Re-checks after the settings step; only Granted leaves normally, and any
                        // other status throws.
                        if (await HasPermission<TPermission>())
                            break;

                        throw new MissingPermissionException<TPermission>();

                    case PermissionStatus.Disabled:
                    case PermissionStatus.Restricted:

                        string serviceMessage = $"It seems that the {typeof(TPermission).Name} service is disabled.\n\nPlease check your settings and enable it if required.";

                        ApplicationAPI.Interface.DisplayAlert("Feature Disabled", serviceMessage, "OK");
                        break;
                }
            }
            finally
            {
                App.SuppressSleepResume = false;
            }
        }
    }
}
