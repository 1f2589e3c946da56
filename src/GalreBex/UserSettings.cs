/*
 * Reads and writes four boolean preferences as text through Parameters. Each property falls back
 * to its own AppSettings default until a value has been saved.
 */
namespace GalreBex
{
    /// <summary>
    /// The user's choices, stored under the Setting keys; a choice never made reads as the app's
    /// default from AppSettings.
    /// </summary>
    public static class UserSettings
    {
        public static bool AllowTracking
        {
            get => Get(Setting.AllowTracking, AppSettings.AllowTracking);
            set => Set(Setting.AllowTracking, value);
        }

        public static bool AllowHistory
        {
            get => Get(Setting.AllowHistory, AppSettings.AllowHistory);
            set => Set(Setting.AllowHistory, value);
        }

        /// <summary>
        /// The stored key is Setting.AutoDownloadContent, not a key named after this property.
        /// </summary>
        public static bool AllowAutoContentDownloads
        {
            get => Get(Setting.AutoDownloadContent, AppSettings.AutoDownloadContent);
            set => Set(Setting.AutoDownloadContent, value);
        }

        public static bool AllowDownloadOnCellular
        {
            get => Get(Setting.AllowDownloadOnCellular, AppSettings.AllowDownloadOnCellular);
            set => Set(Setting.AllowDownloadOnCellular, value);
        }

        /// <summary>
        /// A missing or unparsable value, such as null or "yes", yields the default. bool.TryParse
        /// ignores case and surrounding whitespace, so " true " reads as true.
        /// </summary>
        private static bool Get(string key, bool defaultValue)
        {
            return bool.TryParse(Parameters.GetParameter(key), out bool value) ? value : defaultValue;
        }

        private static void Set(string key, bool value)
        {
            // bool.ToString writes "True" or "False", both of which Get reads back.
            Parameters.SaveParameter(key, value.ToString());
        }
    }
}
