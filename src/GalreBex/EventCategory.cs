namespace GalreBex
{
    /// <summary>
    /// Kinds of analytics events; in-house events are sent by name.
    /// </summary>
    public enum EventCategory
    {
        Install,
        Launch,
        Crash,
        Opened,
        Closed,
        AppReset,
        Refresh,
        TileNavigation,
        UnknownNavigation,
        NewestNavigation,
        FavouritesNavigation,
        RecentNavigation,
        SearchNavigation,
        LoginNavigation,
        Login,
        Logout,
        Favourited,
        Unfavourited,
        Searched,
        OpenedPushNotification
    }
}
