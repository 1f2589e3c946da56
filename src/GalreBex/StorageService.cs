/*
 * Reports device storage figures and manages files under the app directory. Free and total space
 * come from a platform implementation that the Xamarin.Forms DependencyService resolves once, in
 * the static constructor. Used space is the recursive sum of file lengths under
 * AppSettings.AppDirectory. A recursive delete empties a directory, and a formatter turns byte
 * counts into short strings with a unit suffix.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace GalreBex
{
    public static class StorageService
    {
        private static IStorageService PlatformService { get; set; } //initialize at the beginning to avoid null when called first


        static StorageService()
        {
            PlatformService = DependencyService.Get<IStorageService>();
        }

        public static long GetFreeSpace()
        {
            return PlatformService.GetFreeSpace();
        }
        
        public static long GetTotalSpace()
        {
            return PlatformService.GetTotalSpace();
        }

        public static long GetUsedSpace()
        {
            return GetDirectorySize(AppSettings.AppDirectory);
        }

        public static long GetDirectorySize(string directory)
        {
            return CalculateDirectorySize(directory, 0);
        }

        public static void PrintDirectory(string directory)
        {
            CalculateDirectorySizeWithDebug(directory, 0);
        }

        /// <summary>
        /// Adds the lengths of the files directly in this directory, then the total of each
        /// subdirectory by recursion. An empty directory yields 0. Level only counts depth and does
        /// not affect the sum.
        /// </summary>
        private static long CalculateDirectorySize(string directory, int level = 0)
        {
            long size = 0;
            var files = Directory.GetFiles(directory);
            foreach (var file in files)
            {
                var info = new FileInfo(file);
                size += info.Length;
            }

            var directories = Directory.GetDirectories(directory);
            foreach (var dir in directories)
            {
                size += CalculateDirectorySize(dir, level + 1);
            }
            return size;
        }


        /// <summary>
        /// Computes the same sum as CalculateDirectorySize, and also builds leadingString with one
        /// "|    " per depth level, so level 2 gets two of them.
        /// </summary>
        private static long CalculateDirectorySizeWithDebug(string directory, int level = 0)
        {
            int i;
            var leadingString = "";
            for (i = 0; i < level; i++)
            {
                leadingString += "|    ";
            }
            long size = 0;
            var files = Directory.GetFiles(directory);
            foreach (var file in files)
            {
                var info = new FileInfo(file);
                size += info.Length;
            }

            var directories = Directory.GetDirectories(directory);
            foreach (var dir in directories)
            {
                size += CalculateDirectorySizeWithDebug(dir, level + 1);
            }
            return size;
        }

       


        // Will not delete the directory itself
        //https://stackoverflow.com/questions/1288718/how-to-delete-all-files-and-folders-in-a-directory
        public static void CleanDirectory(string directoryPath)
        {
            // A missing path is skipped without error, and passing false keeps the root folder
            // itself.
            if (Directory.Exists(directoryPath)) RecursiveDelete(new DirectoryInfo(directoryPath), false);
        }


        //https://stackoverflow.com/questions/1288718/how-to-delete-all-files-and-folders-in-a-directory
        private static void RecursiveDelete(DirectoryInfo directory, bool deleteBaseDirectory = true, bool isBaseDirectory = true)
        {
            if (directory.Exists)
            {
                // Files go too, so a folder that is kept is left empty.
                foreach (FileInfo file in directory.EnumerateFiles())
                {
                    file.Delete();
                }

                foreach (DirectoryInfo dir in directory.EnumerateDirectories())
                {
                    // Children are marked as non-base, so they are always removed whatever the
                    // caller asked for the root.
                    RecursiveDelete(dir, true, false);
                }


                // The root goes only when deleteBaseDirectory is true, and Delete(true) also
                // removes anything left inside it.
                if (!isBaseDirectory || deleteBaseDirectory) directory.Delete(true);
            }
        }

        //https://www.geeksforgeeks.org/c-sharp-program-to-convert-bytes-size-to-human-readable-form/

        public static string ConvertBitesToHumanReadable(Int64 bites)
        {
            // The Int64 casts are needed because 1024 to the fourth overflows int, while 1024
            // cubed still fits. The tests are strict, so exactly 1024 prints "1024B". MB and KB
            // round to whole numbers: 3000000 / 1048576 = 2.86 gives "3MB".
            if (bites > (Int64)1024 * 1024 * 1024 * 1024) return ((double)bites / ((Int64)1024 * 1024 * 1024 * 1024)).ToString("f2") + "TB";
            if (bites > 1024 * 1024 * 1024) return ((double)bites / (1024 * 1024 * 1024)).ToString("f2") + "GB";
            if (bites > 1024 * 1024) return ((double)bites / (1024 * 1024)).ToString("f0") + "MB";
            if (bites > 1024) return ((double)bites / 1024).ToString("f0") + "KB";
            else return bites.ToString() + "B";
        }
    }
}
