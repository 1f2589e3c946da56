namespace GalreBex
{
    /// <summary>
    /// A resource's download state. Unknown, the default, means the state is still to be read from
    /// disk.
    /// </summary>
    public enum FileDownloadStatus
    {
        Unknown,
        Available,
        Queued,
        Downloading,
        Paused,
        Unzipping,
        Completed,
        Cancelled,
        Failed,
        Forbidden,
        Removed
    }
}
