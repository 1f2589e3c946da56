namespace GalreBex
{
    /// <summary>
    /// The analytics dispatchers that AppSettings switches.
    /// </summary>
    public enum AnalyticsProvider
    {
        Mimetra,
        Firebase,
        AppsFlyer
    }
}
