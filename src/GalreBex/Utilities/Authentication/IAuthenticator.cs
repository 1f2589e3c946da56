using System.Threading.Tasks;

namespace GalreBex.Utilities.Authentication
{
    /// <summary>
    /// A sign-in service; each call returns the credentials the service answers with.
    /// </summary>
    public interface IAuthenticator
    {
        Task<Credentials> SignIn(Credentials subscriber);
        Task SignOut(Credentials subscriber);
        Task<Credentials> Renew(Credentials subscriber);
        Task<Credentials> Register(Credentials credentials);
    }
}
