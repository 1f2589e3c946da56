using System;
using System.Collections.Generic;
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

        /// <summary>
        /// The database of each phone put aside, so that taking it up opens that phone's own file
        /// and not one its app's last writes left beside it.
        /// </summary>
        private static readonly Dictionary<string, string> PhoneDatabases = new Dictionary<string, string>();

        private static string CurrentDatabase;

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
            Open(Path.Combine(AppSettings.AppDirectory, Guid.NewGuid().ToString("N") + ".sqlite"));
        }

        /// <summary>
        /// Puts this phone's app directory aside under one name and starts the app on the phone
        /// kept under the other, or on a new one: two phones of the same owner.
        /// </summary>
        public static void SwitchPhone(string putAside, string takeUp)
        {
            string documents = AppSettings.AppDirectory;
            PhoneDatabases[putAside] = CurrentDatabase;
            Directory.Move(documents, documents + "-" + putAside);
            if (Directory.Exists(documents + "-" + takeUp))
                Directory.Move(documents + "-" + takeUp, documents);
            Directory.CreateDirectory(documents);
            Open(PhoneDatabases.GetValueOrDefault(takeUp) ?? Path.Combine(documents, takeUp + ".sqlite"));
        }

        private static void Open(string path)
        {
            CurrentDatabase = path;
            Database.InitializeNewDatabase(path);
            App.model = null;
            Authentication.Initialize().Wait();
        }
    }
}
