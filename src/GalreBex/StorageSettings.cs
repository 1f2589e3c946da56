/*
 * Builds a one-row "Storage" table section that shows used space against total space. Both values
 * are read once, when the object is constructed.
 */
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The device's used and total space.
    /// </summary>
    public class StorageSettings
    {
        private readonly TableSection Section;

        public StorageSettings()
        {
            long total = StorageService.GetTotalSpace();
            // Used space is total minus free; for example, 64 GB total with 20 GB free shows 44 GB
            // used.
            long used = total - StorageService.GetFreeSpace();
            // The total is the bar's maximum and the used space is its current value.
            var space = new ProgressCell(total)
            {
                Name = "Device Storage",
                CurrentValue = used,
                CurrentValueString = StorageService.ConvertBitesToHumanReadable(used) + " used",
                MaxValueString = StorageService.ConvertBitesToHumanReadable(total)
            };
            Section = new TableSection("Storage") { space };
        }

        public static implicit operator TableSection(StorageSettings settings) => settings.Section;
    }
}
