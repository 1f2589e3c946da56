namespace GalreBex
{
    static class EventCategoryExtensions
    {
        /// <summary>
        /// Determines if an analytics category may be tracked. Some categories are always tracked; all others follow the user's tracking setting.
        /// </summary>
        public static bool AllowTrack(this EventCategory category)
        {
            // Install, launch and crash events are sent even when the user has turned tracking
            // off.
            switch (category)
            {
                case EventCategory.Install:
                case EventCategory.Launch:
                case EventCategory.Crash:
                    return true;

                default:
                    // Every other category, including any added later, follows the user's setting.
                    return GalreBex.UserSettings.AllowTracking;
            }
        }
    }
}
