/*
 * Maps the shared OrientationLock value to Android's ScreenOrientation. Any value other than
 * Portrait or Landscape falls back to FullSensor.
 */
using Android.Content.PM;
using GalreBex;

namespace PriviNix
{
    public static class OrientationLockExtensions
    {
        public static ScreenOrientation ToNative(this OrientationLock orientationLock)
        {
            switch (orientationLock)
            {
                case OrientationLock.Portrait:
                    return ScreenOrientation.Portrait;
                case OrientationLock.Landscape:
                    return ScreenOrientation.Landscape;
                default:
                    return ScreenOrientation.FullSensor;
            }
        }
    }
}
