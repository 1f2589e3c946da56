using System.Linq;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The device's used and total space, and clearing the downloaded content.
    /// </summary>
    public class StorageSettings
    {
        private readonly TableSection Section;

        public StorageSettings()
        {
            long total = StorageService.GetTotalSpace();
            long used = total - StorageService.GetFreeSpace();
            var space = new ProgressCell(total)
            {
                Name = "Device Storage",
                CurrentValue = used,
                CurrentValueString = StorageService.ConvertBitesToHumanReadable(used) + " used",
                MaxValueString = StorageService.ConvertBitesToHumanReadable(total)
            };
            var clear = new ButtonCell(ClearDownloads)
            {
                Name = "Clear downloaded content",
                Description = "Removes the downloaded files; they download again when needed."
            };
            Section = new TableSection("Storage") { space, clear };
        }

        private static async void ClearDownloads()
        {
            if (await NavHelper.DisplayBlockingAlert("Clear Downloads", "Remove all downloaded content?", "Remove", "Cancel"))
            {
                foreach (var resource in App.model.Resources.GetAllObjects().Where(r => !r.localResource))
                    resource.DeleteResource();
            }
        }

        public static implicit operator TableSection(StorageSettings settings) => settings.Section;
    }
}
