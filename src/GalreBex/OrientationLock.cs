namespace GalreBex
{
    /// <summary>
    /// The orientations the screen may take.
    /// </summary>
    public enum OrientationLock
    {
        All,
        Portrait,
        Landscape
    }
}
