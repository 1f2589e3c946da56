namespace GalreBex
{
    /// <summary>
    /// How the app was entered with an instruction to carry out.
    /// </summary>
    public enum EntryType
    {
        Launch,
        Notification,
        DeepLink
    }
}
