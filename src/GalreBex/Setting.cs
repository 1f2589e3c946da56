/*
 * Holds fixed setting key strings as static read-only properties on a struct, so no instance is
 * needed to read them.
 */
namespace GalreBex {
    public struct Setting {
        public static string AutoDownloadContent {
            get {
                return "AUTODOWNLOADCONTENT";
            }
        }
        /// <summary>
        /// This key text is not derived from the property name.
        /// </summary>
        public static string AllowDownloadOnCellular {
            get {
                return "ONLYDOWNLOADONWIFI";
            }
        }

        public static string AllowTracking {
            get {
                return "ALLOWTRACKING";
            }
        }

        public static string AllowHistory {
            get {
                return "ALLOWHISTORY";
            }
        }


    }
}
