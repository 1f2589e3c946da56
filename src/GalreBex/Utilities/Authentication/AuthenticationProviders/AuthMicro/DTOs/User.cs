namespace GalreBex.Utilities.Authentication.AuthenticationProviders.AuthMicro.DTOs
{
    /// <summary>
    /// The user in the auth service's JSON answers.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
    }
}
