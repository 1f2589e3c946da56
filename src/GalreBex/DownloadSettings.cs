/*
 * Builds the Downloads section of a settings table: two switches whose changes are written
 * straight to UserSettings. The implicit conversion lets an instance be used wherever a
 * TableSection is expected.
 */
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Whether content downloads on its own, and whether downloads may use cellular data.
    /// </summary>
    public class DownloadSettings
    {
        private readonly TableSection Section;

        public DownloadSettings()
        {
            var autoDownload = new SwitchCell { Text = "Download content automatically", On = UserSettings.AllowAutoContentDownloads };
            autoDownload.OnChanged += (sender, e) => UserSettings.AllowAutoContentDownloads = e.Value;
            var cellular = new SwitchCell { Text = "Download over cellular data", On = UserSettings.AllowDownloadOnCellular };
            cellular.OnChanged += (sender, e) => UserSettings.AllowDownloadOnCellular = e.Value;
            Section = new TableSection("Downloads") { autoDownload, cellular };
        }

        public static implicit operator TableSection(DownloadSettings settings) => settings.Section;
    }
}
