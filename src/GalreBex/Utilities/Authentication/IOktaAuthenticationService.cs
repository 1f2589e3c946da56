using System.Threading.Tasks;

namespace GalreBex.Utilities.Authentication
{
    /// <summary>
    /// The platform's Okta sign-in screen.
    /// </summary>
    public interface IOktaAuthenticationService
    {
        Task<(string AccessToken, string IdToken, bool IsAuthorized)> Login();
        Task Logout(string idToken);
    }
}
