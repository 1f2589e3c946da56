/*
 * Signs in with Okta first and sends the returned ID token as ServiceAuthToken to the base server
 * sign-in; sign-out ends the Okta session when a token is held, then signs out of the server.
 */
using System.Threading.Tasks;
using System.Net;
using Xamarin.Forms;

namespace GalreBex.Utilities.Authentication
{
    public class OktaAuthenticator : MimetraAuthenticator
    {
        IOktaAuthenticationService Service = DependencyService.Get<IOktaAuthenticationService>();
        public override async Task<Credentials> SignIn(Credentials subscriber)
        {
            try
            {
                App.SuppressSleepResume = true;
                var tokens = await this.Service.Login();
                // Both a non-empty access token and IsAuthorized are required; otherwise the
                // sign-in fails as Unauthorized without contacting the server.
                if (!string.IsNullOrEmpty(tokens.AccessToken) && tokens.IsAuthorized)
                {
                    subscriber.ServiceAuthToken = tokens.IdToken;

                    return await base.SignIn(subscriber);
                }
                throw new CommunicationErrorException(HttpStatusCode.Unauthorized);
            }
            finally
            {
                App.SuppressSleepResume = false;
            }

        }

        public override async Task SignOut(Credentials subscriber)
        {
            try
            {
                App.SuppressSleepResume = true;
                if (!string.IsNullOrEmpty(subscriber.ServiceAuthToken))
                {
                    await this.Service.Logout(subscriber.ServiceAuthToken);
                }
            }
            finally
            {
                App.SuppressSleepResume = false;
                // Runs in finally, after the flag is cleared, so the server sign-out still happens
                // if the Okta logout throws.
                await base.SignOut(subscriber);
            }
        }
    }
}
