/*
 * OpenID Connect settings for the Okta client: issuer URL, app redirect URIs, endpoint URLs and
 * requested scopes.
 */
namespace GalreBex.Utilities.Authentication.Services.Okta
{
	public static class OktaPaths
	{
		public static string BaseUrl = "https://your-okta-domain.example/oauth2/default";
		public static string RedirectUri = "com.oktapreview.your-app-id:/callback";
		public static string SignOutRedirectUri = "com.oktapreview.your-app-id:/signout/callback";


		/// <summary>
		/// Built from BaseUrl when the class is initialised; a later change to BaseUrl does not
		/// update these three.
		/// </summary>
		public static string DiscoveryEndpoint = BaseUrl + "/.well-known/openid-configuration";
		public static string SignOutEndpoint = BaseUrl + "/v1/logout";
		public static string TokenEndpoint = BaseUrl + "/v1/token";


		public static readonly string[] Scopes = { "openid", "profile", "email", "offline_access" };
	}
}
