/*
 * Base authenticator for the Mimetra server: each call posts the Credentials as XML to an endpoint
 * under AUTH_BASE_URL and, apart from sign-out, reads a new Credentials from the XML reply. The
 * subclasses run their external login first and then reuse these calls.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GalreBex.Utilities.Authentication
{
    public class MimetraAuthenticator : IAuthenticator, IDisposable
    {
        public virtual async Task<Credentials> SignIn(Credentials subscriber)
        {
            // The XML includes the password and the current device metadata, since both carry
            // XmlElement, while Authenticated is skipped.
            string postString = XMLUtil.SerializeObject(subscriber);
            var response = await new HttpRequest { UriString = Path.Combine(AppSettings.AUTH_BASE_URL, AppSettings.AUTHENTICATION_ENDPOINT), PostData = postString, SendingSensitiveData = true }.SendAsync();
            return XMLUtil.DeserializeObject<Credentials>(response);
        }
        public virtual async Task SignOut(Credentials subscriber)
        {
            if (subscriber.Authenticated)
            {
                string postString = XMLUtil.SerializeObject(subscriber);
                // Without a token nothing is sent, and the reply to this post is not read.
                await new HttpRequest { UriString = Path.Combine(AppSettings.AUTH_BASE_URL, AppSettings.SIGN_OUT_ENDPOINT), PostData = postString }.SendAsync();
            }
        }
        public virtual async Task<Credentials> Renew(Credentials subscriber)
        {
            if (subscriber.Authenticated)
            {
                string postString = XMLUtil.SerializeObject(subscriber);
                // Renewal posts to the same authentication endpoint as SignIn, but without
                // SendingSensitiveData.
                var response = await new HttpRequest { UriString = Path.Combine(AppSettings.AUTH_BASE_URL, AppSettings.AUTHENTICATION_ENDPOINT), PostData = postString }.SendAsync();
                return XMLUtil.DeserializeObject<Credentials>(response);
            }
            throw new Exception("MimetraAuthenticator.Renew() => Subscriber did not have an authToken!");

        }

        public virtual async Task<Credentials> Register(Credentials credentials)
        {
            string postString = XMLUtil.SerializeObject(credentials);
            var response = await new HttpRequest { UriString = Path.Combine(AppSettings.AUTH_BASE_URL, AppSettings.REGISTER_ENDPOINT), PostData = postString, SendingSensitiveData = true }.SendAsync();
            return XMLUtil.DeserializeObject<Credentials>(response);
        }

        /// <summary>
        /// Holds nothing to release; being virtual, subclasses can override it.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
