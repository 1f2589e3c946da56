namespace GalreBex.Utilities.Authentication
{
    /// <summary>
    /// A user's account: the credentials and the lists that sync with the server.
    /// </summary>
    public interface IAccount
    {
        Credentials Credentials { get; set; }
        string CustomData { get; set; }
        FavouritesManager Favourites { get; set; }
        EntitlementManager Entitlements { get; set; }
        AnnotationManager Annotations { get; set; }
        AlarmNotificationManager Alarms { get; set; }
        PolicyAcceptanceManager AcceptedPolicies { get; set; }
        void Refresh();
        void MergeUpdate(IAccount newAccount);
    }
}
