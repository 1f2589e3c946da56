/*
 * Controls the current activity's window. Sleep and full-screen state are read from the window
 * flags, while flag and orientation changes are posted to the main thread.
 */
using System;
using Android.App;
using Android.Views;
using Xamarin.Essentials;
using GalreBex;
using static Xamarin.Essentials.Platform;

namespace PriviNix
{
    public class ScreenServiceImplementation : IScreenService
    {
        /// <summary>
        /// Captured once when the instance is created, so later calls act on that activity even if
        /// another one becomes current.
        /// </summary>
        Android.App.Activity Context = CurrentActivity;

        OrientationLock _OrientationLock = AppSettings.OrientationLock;

        public bool IsSleepAllowed =>!Context.Window.Attributes.Flags.HasFlag(WindowManagerFlags.KeepScreenOn);
        public bool IsFullScreen => Context.Window.Attributes.Flags.HasFlag(WindowManagerFlags.Fullscreen);
        public OrientationLock OrientationLock
        {
            get => _OrientationLock;
            set
            {
                // The stored value changes at once, but the native orientation is applied later on
                // the main thread, so the getter can run ahead of the screen.
                _OrientationLock = value;
                Device.BeginInvokeOnMainThread(() => Context.RequestedOrientation = value.ToNative());
            }
        }

        public void PreventSleep() => Device.BeginInvokeOnMainThread(() => Context.Window.AddFlags(WindowManagerFlags.KeepScreenOn));
        public void AllowSleep() => Device.BeginInvokeOnMainThread(() => Context.Window.ClearFlags(WindowManagerFlags.KeepScreenOn));
        public void EnterFullScreen() => Device.BeginInvokeOnMainThread(() => Context.Window.AddFlags(WindowManagerFlags.Fullscreen));
        public void ExitFullScreen() => Device.BeginInvokeOnMainThread(() => Context.Window.ClearFlags(WindowManagerFlags.Fullscreen));
    }
}
