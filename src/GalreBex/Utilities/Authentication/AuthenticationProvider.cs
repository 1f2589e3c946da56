namespace GalreBex.Utilities.Authentication
{
    /// <summary>
    /// The service a user signed in with; stored by number and sent by name.
    /// </summary>
    public enum AuthenticationProvider
    {
        Mimetra,
        AuthMicro,
        Facebook,
        Okta
    }
}
