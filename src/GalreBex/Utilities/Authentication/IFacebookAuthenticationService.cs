using System.Threading.Tasks;

namespace GalreBex.Utilities.Authentication
{
    /// <summary>
    /// The platform's Facebook sign-in screen; Login answers the Facebook token.
    /// </summary>
    public interface IFacebookAuthenticationService
    {
        Task<string> Login();
        void Logout();
    }
}
