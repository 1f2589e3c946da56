using System;
using System.Threading.Tasks;

namespace GalreBex
{
    /// <summary>
    /// Gets the app ready at each start: the database, the stored sign-in and the platform services
    /// here, then the sign-in renewal, the model update and the home page on the first resume.
    /// Instructions that arrive from outside, such as an opened push notification, wait until the app
    /// can carry them out.
    /// </summary>
    public static class LaunchManager
    {
        private static bool Subscribed;
        private static EntryIntent PendingIntent;

        /// <summary>
        /// Safe to run again after App.Reset: the database is opened anew at the app's path.
        /// </summary>
        public static void Initialize()
        {
            Database.InitializeNewDatabase(AppSettings.DatabaseFilePath);
            Authentication.Load();
            ScreenService.Initialize();
            LocalNotificationService.Initialize();
            RemoteNotificationService.Initialize();

            if (!Subscribed)
            {
                App.Resuming += OnResuming;
                Subscribed = true;
            }
        }

        /// <summary>
        /// Keeps the instruction of an opened notification; it is carried out at once when the app
        /// is in front, otherwise on the next resume. NeedsSync is set when the notification's date is
        /// later than the last model update.
        /// </summary>
        public static void RegisterNotification(string action, string lastSyncDate)
        {
            string lastUpdate = Parameters.GetParameter(Parameter.DateTimeModelUpdated);
            PendingIntent = new EntryIntent
            {
                Type = EntryType.Notification,
                Request = action,
                NeedsSync = !string.IsNullOrEmpty(lastSyncDate) && string.CompareOrdinal(lastSyncDate, lastUpdate ?? "") > 0
            };

            if (!App.Initializing && !App.InBackground)
                HandleEntryIntent().ContinueWith(t => Logger.Error(t.Exception, "LaunchManager: the notification's instruction failed."), TaskContinuationOptions.OnlyOnFaulted);
        }

        private static async void OnResuming(object sender, AppResumeEventArgs e)
        {
            try
            {
                if (e.Initializing)
                    await Launch();
                else if (!e.Suppressed)
                    await HandleEntryIntent();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "LaunchManager: the app could not resume.");
            }
        }

        private static async Task Launch()
        {
            // The splash that App puts up is built on the main thread; waiting for it there makes
            // sure it listens before the model reports progress.
            await Device.RunOnMainThread(() => { });

            SplashLoader.UpdateText("Signing in");
            await Authentication.Initialize();
            try
            {
                App.model = await AppModel.UpdateModel();
            }
            catch (NoDefaultsException e)
            {
                Logger.Error(e, "LaunchManager: no content to show.");
                await NavHelper.DisplayBlockingAlert("No Connection", e.Message + " Please connect to the internet and start the app again.");
                SplashLoader.ForceComplete();
            }
            Parameters.SaveParameter(Parameter.LastKnownVersion, AppSettings.MimetraVersion);
            await NavHelper.NavigateHome();
            await HandleEntryIntent();
        }

        private static async Task HandleEntryIntent()
        {
            var intent = PendingIntent;
            PendingIntent = null;
            if (intent == null)
                return;

            if (intent.NeedsSync)
                await NavHelper.RefreshNavStack(true);
            if (intent.HasInstruction)
                await ApplicationAPI.HandleRequest(intent.Request);
        }
    }
}
