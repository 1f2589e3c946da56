/*
 * Shares one in-app billing connection among callers by counting them: each successful Start adds
 * one user and returns the same session, and each DisposeAsync removes one, disconnecting when the
 * count reaches zero.
 */
using Plugin.InAppBilling;
using System;
using System.Threading.Tasks;

namespace GalreBex.Utilities.AppStoreService
{
    public class AppStoreSession : IAsyncDisposable
    {
        private static AppStoreSession Current { get; set; }
        private object Lock = new object();
        private static int EntriesOnSession = 0;
        public static int CurrentSessionThreads { get { return EntriesOnSession; } }

        /// <summary>
        /// A failed connect clears Current and throws before the count is raised, so the next Start
        /// tries again; two Starts then two disposals keep the connection open until the second
        /// disposal.
        /// </summary>
        public static async Task<AppStoreSession> Start()
        {
            if (Current == null)
            {
                Current = new AppStoreSession();
                var connected = await CrossInAppBilling.Current.ConnectAsync(true);
                if (!connected)
                {
                    Current = null;
                    throw new JSException(ErrorType.PurchasingUnavailable);
                }
            }
            EntriesOnSession++;
            return Current;
        }

        public async ValueTask DisposeAsync()
        {
            EntriesOnSession--;
            if (EntriesOnSession == 0)
            {
                Current = null;
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
    }
}
