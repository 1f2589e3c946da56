using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Hands store requests to the registered IAppStoreService.
    /// </summary>
    public static class AppStoreService
    {
        /// <summary>
        /// Asks the store for the user's purchases. When quiet, a store that cannot be reached is
        /// only logged. Nothing happens when no store service is registered.
        /// </summary>
        public static async Task Restore(bool quiet)
        {
            var service = DependencyService.Get<IAppStoreService>();
            if (service == null)
                return;
            try
            {
                await service.RestorePurchases();
            }
            catch (JSException e) when (quiet)
            {
                Logger.Information(e, "AppStoreService.Restore(): " + e.Message);
            }
        }
    }
}
