using Android.OS;
using GalreBex;

namespace PriviNix
{
    public class StorageServiceImplementation : IStorageService
    {
        StatFs FileSystem { get; set; }

        public StorageServiceImplementation()
        {
            // The StatFs snapshot is taken once, so both getters report figures from construction
            // time.
            FileSystem = new StatFs(AppSettings.AppDirectory);
        }

        public long GetFreeSpace()
        {
            // Bytes available to this app, which can be less than the raw free space.
            return FileSystem.AvailableBytes;
        }

        public long GetTotalSpace()
        {
            return FileSystem.TotalBytes;
        }
    }
}
