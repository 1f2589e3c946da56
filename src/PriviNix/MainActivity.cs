/*
 * Android entry point for the app. OnCreate keeps a fixed order: Essentials and Forms are
 * initialised first, then the services are registered with DependencyService. Next the database is
 * ensured and both notification services are initialised. Only then is App created and loaded.
 * App.Initialize alone runs on a thread-pool thread, and its failures are logged by a
 * continuation.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using GalreBex;
using GalreBex.Utilities.Calendar;
using GalreBex.Utilities.Communication;
using GalreBex.Utilities.Notifications.Local;
using PriviNix.ServiceImplementations.Calendar;
using PriviNix.ServiceImplementations.Notifications.Local;
using PriviNix.ServiceImplementations.SharePdfService;
using PriviNix.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PriviNix
{
    /// <summary>
    /// The launcher activity: it sets up the platform, registers the Android services with
    /// DependencyService, opens the database, and loads the app, whose start then runs off the main
    /// thread so the splash can show its progress.
    /// </summary>
    [Activity(Label = "PriviNix", MainLauncher = true)]
    public class MainActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            RegisterServices();

            // Runs before new App(), so the database is in place before the app is created.
            StaticHelpers.EnsureDatabaseExists(this);
            LocalNotificationService.Initialize();
            RemoteNotificationService.Initialize();

            var app = new App();
            LoadApplication(app);
            // The task is not awaited, so OnCreate returns while the start is still running. The
            // continuation runs only on fault and logs t.Exception, which is an
            // AggregateException.
            Task.Run(app.Initialize).ContinueWith(t => Logger.Error(t.Exception, "MainActivity: the app could not start."), TaskContinuationOptions.OnlyOnFaulted);
        }

        private static void RegisterServices()
        {
            DependencyService.Register<ILoggingService, LoggingServiceImplementation>();
            DependencyService.Register<IAppStoreService, AppStoreServiceImplementation>();
            DependencyService.Register<IBackgroundTaskService, BackgroundTaskService>();
            DependencyService.Register<IFirebaseAnalyticsService, FirebaseServiceImplementation>();
            DependencyService.Register<IRemoteNotificationService, RemoteNotificationServiceImplementation>();
            DependencyService.Register<ICalendarService, CalendarServiceImplementation>();
            // Unlike the type registrations around it, this one passes a ready instance: the
            // existing Instance when there is one, otherwise a new one.
            DependencyService.RegisterSingleton<ILocalNotificationService>(LocalNotificationServiceImplementation.Instance ?? new LocalNotificationServiceImplementation());
            DependencyService.Register<IShare, AndroidShare>();
            DependencyService.Register<ISettingsService, SettingsService>();
            DependencyService.Register<IStorageService, StorageServiceImplementation>();
            DependencyService.Register<ICookieStore, CookieStore>();
            DependencyService.Register<IUuidService, UuidServiceImplementation>();
            DependencyService.Register<IScreenService, ScreenServiceImplementation>();
            DependencyService.Register<IAudioService, ServiceImplementations.AudioService.AudioService>();
        }
    }
}
