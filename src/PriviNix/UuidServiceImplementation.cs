/*
 * Reports the device's Android ID read from the secure settings provider.
 */
using Android.App;
using Android.Provider;
using GalreBex;

namespace PriviNix
{
    public class UuidServiceImplementation : IUuidService
    {
        public string DeviceID => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
    }
}
