namespace GalreBex
{
    /// <summary>
    /// Where an entitlement came from; stored by number and sent by name.
    /// </summary>
    public enum EntitlementSource
    {
        ServerGranted = 0,
        AppleInAppPurchase = 1,
        GoogleInAppPurchase = 2
    }
}
