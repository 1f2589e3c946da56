using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The app's view of the device. Inside namespace GalreBex it stands in for Xamarin.Forms.Device,
    /// so it passes on the members the app uses and adds the main-thread helpers, the trip out to
    /// another app and the device's metadata.
    /// </summary>
    public static class Device
    {
        public const string iOS = Xamarin.Forms.Device.iOS;
        public const string Android = Xamarin.Forms.Device.Android;
        public const string UWP = Xamarin.Forms.Device.UWP;

        public static TargetIdiom Idiom => Xamarin.Forms.Device.Idiom;

        public static string RuntimePlatform => Xamarin.Forms.Device.RuntimePlatform;

        public static DeviceMetaData MetaData { get; } = new DeviceMetaData();

        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Runs the function on the main thread and completes with its result.
        /// </summary>
        public static Task<T> GetResultFromMainThread<T>(Func<Task<T>> function)
        {
            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(function);
        }

        public static Task RunOnMainThread(Action action)
        {
            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(action);
        }

        /// <summary>
        /// Runs an action that takes the user out of the app, and completes when the app resumes or
        /// the timeout passes.
        /// </summary>
        public static async Task RunExternalTask(Action action, int timeoutMs = 60000)
        {
            var resumed = new TaskCompletionSource<bool>();
            EventHandler<AppResumeEventArgs> onResume = (sender, e) => resumed.TrySetResult(true);
            App.Resuming += onResume;
            try
            {
                action();
                await Task.WhenAny(resumed.Task, Task.Delay(timeoutMs));
            }
            finally
            {
                App.Resuming -= onResume;
            }
        }

        public static void OpenAppSettings()
        {
            DependencyService.Get<ISettingsService>()?.OpenAppSettings();
        }

        public static void OpenUri(Uri uri)
        {
            Xamarin.Forms.Device.OpenUri(uri);
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return Xamarin.Forms.Device.GetNamedSize(size, targetElement);
        }

        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
#pragma warning disable CS0618
            return Xamarin.Forms.Device.OnPlatform(iOS, Android, WinPhone);
#pragma warning restore CS0618
        }
    }
}
