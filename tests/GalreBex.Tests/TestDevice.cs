using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalreBex.Tests
{
    /// <summary>
    /// The phone the tests run on: a home folder of its own, and the platform and services as
    /// MainActivity sets them up. Each test that asks gets an empty app directory and database.
    /// </summary>
    public static class TestDevice
    {
        public static string Home { get; }

        static TestDevice()
        {
            Home = Path.Combine(Path.GetTempPath(), "galrebex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Xamarin.Essentials.Platform.Init(new PriviNix.MainActivity(), null);
            Xamarin.Forms.Platform.Android.Forms.Init(Android.App.Application.Context, null);
            typeof(PriviNix.MainActivity).GetMethod("RegisterServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            LocalNotificationService.Initialize();
            RemoteNotificationService.Initialize();
        }

        /// <summary>
        /// Empties the app directory, opens a new database there and forgets the model and the
        /// signed-in user of the last test.
        /// </summary>
        public static void NewDatabase()
        {
            foreach (var entry in new DirectoryInfo(AppSettings.AppDirectory).EnumerateFileSystemInfos())
            {
                if (entry is DirectoryInfo folder)
                    folder.Delete(true);
                else
                    entry.Delete();
            }
            Database.InitializeNewDatabase(Path.Combine(AppSettings.AppDirectory, Guid.NewGuid().ToString("N") + ".sqlite"));
            App.model = null;
            Authentication.Initialize().Wait();
        }
    }
}
