/*
 * Platform contract for screen sleep, full screen and orientation lock, with the current state of
 * each.
 */
namespace GalreBex
{
    public interface IScreenService
    {
        bool IsSleepAllowed { get; }
        bool IsFullScreen { get; }
        OrientationLock OrientationLock { get; set; }
        void PreventSleep();
        void AllowSleep();
        void EnterFullScreen();
        void ExitFullScreen();
    }
}
