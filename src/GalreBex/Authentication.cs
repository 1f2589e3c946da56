using System;
using System.IO;
using System.Threading.Tasks;
using GalreBex.Utilities.Authentication;
using GalreBex.Utilities.Authentication.AuthenticationProviders;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// The signed-in user: the stored credentials, the account built over them, and sign-in,
    /// register, renewal, sign-out and account sync through the authenticator the settings pick.
    /// </summary>
    public static class Authentication
    {
        private static readonly object LoadLock = new object();
        private static Credentials _Subscriber;
        private static IAccount _CurrentAccount;
        private static IAuthenticator _Authenticator;

        /// <summary>
        /// Raised after a sign-in, a sign-out and a reset.
        /// </summary>
        public static event EventHandler AuthStateChanged;

        public static Credentials Subscriber
        {
            get
            {
                if (_Subscriber == null)
                    Load();
                return _Subscriber;
            }
        }

        public static IAccount CurrentAccount
        {
            get
            {
                if (_CurrentAccount == null)
                    Load();
                return _CurrentAccount;
            }
        }

        public static bool Authenticated => Subscriber.Authenticated;

        private static IAuthenticator Authenticator => _Authenticator ??= CreateAuthenticator(Subscriber.AuthenticationType);

        /// <summary>
        /// Reads the stored credentials from the database and builds the account over them.
        /// </summary>
        internal static void Load()
        {
            lock (LoadLock)
            {
                var subscriber = new Credentials();
                subscriber.LoadFromDB();
                _Subscriber = subscriber;
                _CurrentAccount = new MimetraAccountData { Credentials = subscriber };
            }
        }

        /// <summary>
        /// Restores the stored sign-in, renews it when a token is stored, and syncs the account.
        /// </summary>
        public static async Task Initialize()
        {
            Load();
            if (Authenticated)
            {
                try
                {
                    await DoRenew();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Authentication.Initialize(): the stored sign-in could not be renewed.");
                }
            }
            await Sync();
        }

        public static async Task SignIn(string username, string password)
        {
            var signedIn = await Authenticator.SignIn(new Credentials { Username = username, Password = password, AuthenticationType = Subscriber.AuthenticationType });
            Store(signedIn);
            await AnalyticsService.TrackEvent(EventCategory.Login);
            await Sync();
        }

        public static async Task Register(string username, string password, string firstname, string lastname)
        {
            var registered = await Authenticator.Register(new Credentials { Username = username, Email = username, Password = password, Firstname = firstname, Lastname = lastname, AuthenticationType = Subscriber.AuthenticationType });
            Store(registered);
            await Sync();
        }

        /// <summary>
        /// Signs out with the sign-in service, then drops the session here even if that fails.
        /// </summary>
        public static async Task SignOut()
        {
            try
            {
                await Authenticator.SignOut(Subscriber);
            }
            finally
            {
                await AnalyticsService.TrackEvent(EventCategory.Logout);
                await Reset();
            }
        }

        /// <summary>
        /// Renews the session's token with the sign-in service and stores it. When the service
        /// refuses the renewal, the sign-in is dropped, so the owner can sign in again.
        /// </summary>
        public static async Task DoRenew()
        {
            Credentials renewed;
            try
            {
                renewed = await Authenticator.Renew(Subscriber);
            }
            catch (CommunicationErrorException e)
            {
                Logger.Error(e, "Authentication.DoRenew(): the renewal was refused, so the user is signed out.");
                await Reset();
                return;
            }
            Subscriber.AuthToken = renewed.AuthToken;
            Subscriber.ServiceAuthToken = renewed.ServiceAuthToken;
            Subscriber.Save();
        }

        /// <summary>
        /// Drops the session on this device: the credentials are cleared, the authenticator let go
        /// and the account built again.
        /// </summary>
        public static Task Reset()
        {
            (_Authenticator as IDisposable)?.Dispose();
            _Authenticator = null;
            Subscriber.Clear();
            _CurrentAccount = new MimetraAccountData { Credentials = Subscriber };
            AuthStateChanged?.Invoke(null, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the account's unsynced records and deletions and merges the server's answer. Does
        /// nothing when signed out; a server that cannot be reached is only logged.
        /// </summary>
        public static async Task Sync()
        {
            if (!Authenticated)
                return;
            try
            {
                var account = (MimetraAccountData)CurrentAccount;
                string reply = await new HttpRequest
                {
                    UriString = Path.Combine(AppSettings.ENTITLEMENT_BASE_URL, AppSettings.SYNC_ACCOUNT_ENDPOINT),
                    PostData = XMLUtil.SerializeObject(account),
                    SendingSensitiveData = true
                }.SendAsync();
                account.MergeUpdate(XMLUtil.DeserializeObject<MimetraAccountData>(reply));
                Parameters.SaveParameter(Parameter.DateTimeAccountSynced, DateUtil.ServerNowString);
            }
            catch (Exception e)
            {
                Logger.Information(e, "Authentication.Sync(): the account could not be synced.");
            }
        }

        private static void Store(Credentials signedIn)
        {
            var subscriber = Subscriber;
            subscriber.Username = signedIn.Username;
            subscriber.Uuid = signedIn.Uuid;
            subscriber.AuthToken = signedIn.AuthToken;
            subscriber.ServiceAuthToken = signedIn.ServiceAuthToken;
            subscriber.Firstname = signedIn.Firstname;
            subscriber.Lastname = signedIn.Lastname;
            subscriber.Email = signedIn.Email;
            subscriber.AuthenticationType = signedIn.AuthenticationType;
            subscriber.Save();
            _CurrentAccount = new MimetraAccountData { Credentials = subscriber };
            AuthStateChanged?.Invoke(null, EventArgs.Empty);
        }

        private static IAuthenticator CreateAuthenticator(AuthenticationProvider provider)
        {
            if (AppSettings.USE_AUTH_MICRO)
                return new AuthMicroAuthenticator();
            switch (provider)
            {
                case AuthenticationProvider.Facebook when DependencyService.Get<IFacebookAuthenticationService>() == null:
                case AuthenticationProvider.Okta when DependencyService.Get<IOktaAuthenticationService>() == null:
                    throw new NotSupportedException($"Signing in with {provider} is unavailable on this device.");
                case AuthenticationProvider.Facebook:
                    return new FacebookAuthenticator();
                case AuthenticationProvider.Okta:
                    return new OktaAuthenticator();
                default:
                    return new MimetraAuthenticator();
            }
        }
    }
}
