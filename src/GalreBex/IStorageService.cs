namespace GalreBex
{
    /// <summary>
    /// Space on the device's storage, in bytes.
    /// </summary>
    public interface IStorageService
    {
        long GetFreeSpace();
        long GetTotalSpace();
    }
}
