using Android.OS;
using GalreBex;

namespace PriviNix
{
    public class StorageServiceImplementation : IStorageService
    {
        StatFs FileSystem { get; set; }

        public StorageServiceImplementation()
        {
            // StatFs keeps a snapshot, which each getter takes again so that it reports the current
            // figures.
            FileSystem = new StatFs(AppSettings.AppDirectory);
        }

        public long GetFreeSpace()
        {
            // Bytes available to this app, which can be less than the raw free space.
            FileSystem.Restat(AppSettings.AppDirectory);
            return FileSystem.AvailableBytes;
        }

        public long GetTotalSpace()
        {
            FileSystem.Restat(AppSettings.AppDirectory);
            return FileSystem.TotalBytes;
        }
    }
}
