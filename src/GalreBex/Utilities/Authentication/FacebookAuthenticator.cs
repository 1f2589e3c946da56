/*
 * Signs in through the Facebook login service, then passes its token to the base server sign-in;
 * registering is handled the same as signing in.
 */
using System.Threading.Tasks;
using System.Net;
using Xamarin.Forms;
namespace GalreBex.Utilities.Authentication
{
    public class FacebookAuthenticator : MimetraAuthenticator
    {
        IFacebookAuthenticationService Service = DependencyService.Get<IFacebookAuthenticationService>();
        public override async Task<Credentials> SignIn(Credentials subscriber)
        {
            try
            {
                // Set only for the length of the external login and cleared in finally, whatever
                // the outcome.
                App.SuppressSleepResume = true;
                subscriber.ServiceAuthToken = await Service.Login();
                return await base.SignIn(subscriber);
            }
            catch(CommunicationErrorException e)
            {
                if(e.ErrorCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 from this sign-in is changed to 400 on the same exception before it is
                    // rethrown, so callers never see Unauthorized from it.
                    e.ErrorCode = HttpStatusCode.BadRequest;
                }
                throw;
            }
            finally
            {
                App.SuppressSleepResume = false;
            }

        }
        public override async Task SignOut(Credentials subscriber)
        {
            this.Service.Logout();
            // The Facebook session is ended before the server sign-out is sent.
            await base.SignOut(subscriber);
        }

        public override Task<Credentials> Register(Credentials credentials)
        {
            return this.SignIn(credentials);
        }
    }
}
