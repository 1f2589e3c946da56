using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    public class SettingsPage : ContentPage
    {
        private TableView SettingsMenu;

        private List<TableSection> Sections;

        /// <summary>
        /// Static sections are built once and shared by every SettingsPage instance, so their cells
        /// keep state between visits.
        /// </summary>
        private static NotificationSettings NotificationSection = new NotificationSettings();
        private static DownloadSettings DownloadsSection = new DownloadSettings();
        private static StorageSettings StorageSection = new StorageSettings();
        private static PrivacySettings PrivacySection = new PrivacySettings();
        private static OtherSettings OtherSection = new OtherSettings();

        public SettingsPage()
        {
            Title = "Settings";
            BackgroundColor = App.model.Colors.ListPageBackground;

            // The order here is the order the sections appear in the table.
            Sections = new List<TableSection>
            {
                NotificationSection,
                DownloadsSection,
                StorageSection,
                PrivacySection,
                OtherSection
            };

            // Uneven rows are needed because progress rows are taller than plain setting rows.
            SettingsMenu = new TableView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                Root = new TableRoot
                {
                    Sections
                }
            };

            Content = SettingsMenu;
        }
    }
}
