using System;
using System.Threading.Tasks;

namespace GalreBex
{
    public class App : Xamarin.Forms.Application
    {
        public static AppModel model, backupModel;
        public static RootPage backupRootPage { get; set; }
        public static string backupAppID;

        public static RootPage RootPage { get; set; }
        public static Xamarin.Forms.INavigation Navigation { get; set; }

        /// <summary>
        /// Indicates whether or not the application is still initializing
        /// </summary>
        public static bool Initializing { get; set; } = true;

        /// <summary>
        /// Invoked when the app is loaded or brought back into focus
        /// </summary>
        public static event EventHandler<AppResumeEventArgs> Resuming;
        /// <summary>
        /// Invoked when the app is put into the background
        /// </summary>
        public static event EventHandler<EventArgs> Sleeping;

        /// <summary>
        /// Counts sleeps not yet matched by a resume; Android can report several sleeps in a row.
        /// </summary>
        private static int StackedSleeps { get; set; } = 0;

        private static bool _SuppressSleepResume;
        public static bool SuppressSleepResume
        {
            get
            {
                // Stays true while any sleep is unmatched, even if the flag itself is false.
                return _SuppressSleepResume || StackedSleeps > 0;
            }
            set
            {
                _SuppressSleepResume = value;
            }
        }

        /// <summary>
        /// Indicates whether the user has left the app and the time/service is still counting
        /// </summary>
        public static bool InBackground => StackedSleeps > 0;
        /// <summary>
        /// Indicates whether or not the app is currently in a pre-flight session
        /// </summary>
        public static bool InPreflight => backupModel != null;

        public App()
        {
            Initializing = true;
            NavHelper.DisplayLoadPage();
        }

        public void Initialize()
        {
            LaunchManager.Initialize();

            //Delete recycled files if the version is higher than the saved version
            if (VersionUtil.NeedsDataReset)
            {
                SplashLoader.UpdateText("Recalibrating Quantum Matrix");
                Parameters.SaveParameter(Parameter.DateTimeModelUpdated, null);
                Database.EmptyNonFixedTables();
            }

            AnalyticsService.TrackEvent(EventCategory.Opened);
            // The first resume event is sent with the initializing flag true, before Initializing
            // is cleared.
            Resuming?.Invoke(this, new AppResumeEventArgs(true, false));

            Initializing = false;
        }

        public void TestAPI(string script = null)
        {
            Task.Run(async() =>
            {
                try
                {
                    await Task.Delay(5000);
                }
                catch (JSException jse)
                {
                    System.Diagnostics.Debug.WriteLine(jse.Message);
                }
            });
        }

        protected override void OnSleep()
        {
            // Sync and the closing analytics run in the background on every unsuppressed sleep,
            // including stacked ones.
            if (!SuppressSleepResume)
            {
                BackgroundTask.Run(async () =>
                {
                    await Authentication.Sync();
                    await AnalyticsService.TrackEvent(EventCategory.Closed);
                });
            }

            // Sleeping is raised only on the first sleep of a stack.
            if (StackedSleeps == 0)
            {
                Sleeping?.Invoke(this, new EventArgs());
                System.Diagnostics.Debug.WriteLine("[AZLog] OnSleep Invoked.");
            }

            StackedSleeps++;
            System.Diagnostics.Debug.WriteLine("[AZLog] OnSleep StackCounter Increased, total: " + StackedSleeps);
        }

        protected override void OnResume()
        {
            System.Diagnostics.Debug.WriteLine("[AZLog] OnResume Invoked.");

            // Guards against a resume arriving without a sleep, so the count never goes below
            // zero.
            if (StackedSleeps > 0)
            {
                StackedSleeps--;
                System.Diagnostics.Debug.WriteLine("[AZLog] OnResume StackCounter Decreased, total: " + StackedSleeps);
            }
            // Resuming and the open event fire only once every stacked sleep is matched.
            if (StackedSleeps == 0)
            {
                Resuming?.Invoke(this, new AppResumeEventArgs(Initializing, SuppressSleepResume));
                AnalyticsService.TrackEvent(EventCategory.Opened);
            }
        }

        /// <summary>
        /// Wipes the app directory and sign-in, then runs Initialize again as a fresh start.
        /// </summary>
        public static async Task Reset()
        {
            NavHelper.DisplayLoadPage();
            // The old root page goes with the old data and stops following sign-in changes.
            Authentication.AuthStateChanged -= RootPage.Refresh;
            model.Resources.CancelAllDownloads();
            // The sign-in is dropped while its database is still there to record it.
            await Authentication.Reset();
            StorageService.CleanDirectory(AppSettings.AppDirectory);
            await AnalyticsService.TrackEvent(AnalyticsProvider.Mimetra, EventCategory.AppReset);
            RootPage = null;
            model = null;
            Initializing = true;
            ((App)Xamarin.Forms.Application.Current).Initialize();
        }

        /// <summary>
        /// The current model and root page are saved first; InPreflight depends on backupModel
        /// being set.
        /// </summary>
        public static async Task LoadNewApp(string serverName)
        {
            NavHelper.DisplayLoadPage();
            // The loader is put up through the main thread's queue; waiting there makes sure it is
            // up before NavigateHome looks for it to close, even when no request below has to wait.
            await Device.RunOnMainThread(() => { });
            // Only the previous AppID is saved; the two base URLs are set back to fixed values on
            // restore.
            backupAppID = AppSettings.AppID;

            AppSettings.AppID = $"com.example.apphub.{serverName}";
            Database.InitializeNewDatabase(AppSettings.DatabaseFilePath);
            Parameters.ClearPreFlight();
            AppSettings.ENTITLEMENT_BASE_URL = "https://" + serverName + ".apphub.example";
            AppSettings.CONTENT_API_BASE_URL = "https://" + serverName + "-cc.apphub.example";

            backupModel = App.model;
            backupRootPage = App.RootPage;

            model = null;
            RootPage = null;
            // Sign-in is reset before initializing against the new servers, so no session carries
            // over.
            await Authentication.Reset();
            await Authentication.Initialize();
            App.model = await AppModel.UpdateModel();
            await NavHelper.NavigateHome();
        }
        public static async Task RestoreBaseApp()
        {
            // InPreflight is true only after LoadNewApp has saved a backup model.
            if (App.InPreflight)
            {
                NavHelper.DisplayLoadPage();

                await Authentication.Reset();

                AppSettings.AppID = backupAppID;
                Database.InitializeNewDatabase(AppSettings.DatabaseFilePath);
                AppSettings.ENTITLEMENT_BASE_URL = "https://dev.apphub.example";
                AppSettings.CONTENT_API_BASE_URL = "https://dev-cc.apphub.example";

                // The saved model and root page come back as they were, without a reload.
                model = backupModel;

                RootPage = backupRootPage;
                Navigation = App.RootPage.Detail.Navigation;

                // Clearing the backups ends the preflight session, so InPreflight becomes false.
                backupModel = null;
                backupRootPage = null;

                // Awaited, so that what the caller shows next appears over the saved app.
                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    Current.MainPage = RootPage;
                    // The loading page shown above is not needed for the saved app.
                    Navigation.PopModalAsync(false);
                });

                // Sign-in starts again in the background after the saved page is shown.
                BackgroundTask.Run(Authentication.Initialize);
            }
            else
            {
                NavHelper.DisplayAlert(
                    "No App To Restore",
                    "There was an error while trying to restore the base application. Please close and re-open the Mimetra.",
                    "Dismiss"
                );
            }
        }
    }
}
