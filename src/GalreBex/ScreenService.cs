/*
 * Static facade over a platform IScreenService resolved through DependencyService, covering sleep,
 * full-screen and orientation control. Initialize does the resolution; the static constructor
 * calls it, and it can be called again later. It does nothing once an implementation is set and
 * retries while DependencyService returned null. On first successful resolution the stored
 * AppSettings.OrientationLock is pushed to the platform.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public static class ScreenService
    {
        private static IScreenService ServiceImplementation { get; set; }
        public static bool IsSleepAllowed
        {
            get
            {
                return ServiceImplementation.IsSleepAllowed;
            }
        }
        public static bool IsFullScreen
        {
          get
          {
            return ServiceImplementation.IsFullScreen;
          }
        }
        public static OrientationLock OrientationLock
        {
          get
          {
            return ServiceImplementation.OrientationLock;
          }
          set
          {
            ServiceImplementation.OrientationLock = value;
          }
        }

        static ScreenService()
        {
            Initialize();
        }

        public static void Initialize()
        {
            if (ServiceImplementation == null)
            {
                ServiceImplementation = DependencyService.Get<IScreenService>();
                if (ServiceImplementation != null)
                    OrientationLock = AppSettings.OrientationLock;
            }
        }

        public static void PreventSleep()
        {
            // Members other than Initialize use the implementation directly, so they throw
            // NullReferenceException while none is registered.
            ServiceImplementation.PreventSleep();
        }

        public static void AllowSleep()
        {
            ServiceImplementation.AllowSleep();
        }
        
        public static void EnterFullScreen()
        {
            ServiceImplementation.EnterFullScreen();
        }

        public static void ExitFullScreen()
        {
            ServiceImplementation.ExitFullScreen();
        }
    }
}
