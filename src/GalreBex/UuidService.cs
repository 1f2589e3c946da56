/*
 * Static facade that resolves a platform IUuidService once through DependencyService and exposes
 * its DeviceID string.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public static class UuidService
    {
        private static IUuidService ServiceImplementation { get; set; }
        public static string DeviceID { get { return ServiceImplementation.DeviceID; } }

        static UuidService()
        {
            ServiceImplementation = DependencyService.Get<IUuidService>();
        }
    }
}
