using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalreBex.Tests
{
    /// <summary>
    /// The phone the tests run on: a home folder of its own, the platform as MainActivity sets it
    /// up, and a fresh database for each test that asks for one.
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
        }

        /// <summary>
        /// Opens an empty database and forgets the signed-in user of the last one.
        /// </summary>
        public static void NewDatabase()
        {
            Database.InitializeNewDatabase(Path.Combine(AppSettings.AppDirectory, Guid.NewGuid().ToString("N") + ".sqlite"));
            Authentication.Initialize().Wait();
        }
    }
}
