/*
 * Settings screen that shows five setting sections in one table, in the order notifications,
 * downloads, storage, privacy and other, on the app's list-page background.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    public class SettingsPage : ContentPage
    {
        private TableView SettingsMenu;

        private List<TableSection> Sections;

        /// <summary>
        /// Sections are built with each SettingsPage, so their cells show the settings as they are
        /// now, also after a reset.
        /// </summary>
        private NotificationSettings NotificationSection = new NotificationSettings();
        private DownloadSettings DownloadsSection = new DownloadSettings();
        private StorageSettings StorageSection = new StorageSettings();
        private PrivacySettings PrivacySection = new PrivacySettings();
        private OtherSettings OtherSection = new OtherSettings();

        public SettingsPage()
        {
            Title = "Settings";
            BackgroundColor = App.model.Colors.ListPageBackground;

            Sections = new List<TableSection>
            {
                NotificationSection,
                DownloadsSection,
                StorageSection,
                PrivacySection,
                OtherSection
            };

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
