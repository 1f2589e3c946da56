namespace GalreBex
{
    /// <summary>
    /// The Firebase dispatcher; AnalyticsService uses it when AppSettings.EnableFirebase is on.
    /// </summary>
    public interface IFirebaseAnalyticsService : IAnalyticsEngine
    {
    }
}
