/*
 * Signs users in, registers and renews them against the AuthMicro service with JSON posts, turning
 * each reply into Credentials. A successful reply registers two static HttpRequest interceptors:
 * one adds the current account's token as the Authorization header for the three known service
 * hosts, the other answers a 401 from those hosts by renewing. Renew takes them off while its own
 * refresh request is sent and restores them afterwards; SignOut and Dispose take them off.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using GalreBex.Utilities.Authentication.AuthenticationProviders.AuthMicro.DTOs;

namespace GalreBex.Utilities.Authentication.AuthenticationProviders
{
	public class AuthMicroAuthenticator : IAuthenticator, IDisposable
	{

		/// <summary>
		/// Acts only while signed in and only for hosts in AuthenticatedDomains, so requests to
		/// other hosts never get the token.
		/// </summary>
		private void InterceptRequest(HttpRequest request)
		{
			if (GalreBex.Authentication.Authenticated && AuthenticatedDomains.Contains(request.Uri.Host))
			{
				request.Headers["Authorization"] = GalreBex.Authentication.CurrentAccount.Credentials.AuthToken;
			}
		}
		/// <summary>
		/// Returns true only after a renewal was awaited for a 401 from a known host; any other
		/// response, or a 401 while signed out, gives false.
		/// </summary>
		private async Task<bool> InterceptResponse(HttpRequest request)
		{
			if (GalreBex.Authentication.Authenticated && request.Response.StatusCode == HttpStatusCode.Unauthorized &&
			AuthenticatedDomains.Contains(request.Uri.Host))
			{
				await GalreBex.Authentication.DoRenew();
				return true;
			}
			return false;
		}

		public virtual async Task<Credentials> SignIn(Credentials subscriber)
		{
			var loginDetails = new
			{
				userName = subscriber.Username,
				password = subscriber.Password
			};
			string postString = JsonConvert.SerializeObject(loginDetails);
			var response = await new HttpRequest { UriString = SignInUrl, PostData = postString, SendingSensitiveData = true, ContentType = "application/json" }.SendAsync();
			return ConvertAuthMicroResponse(response);
		}
		public virtual async Task SignOut(Credentials subscriber)
		{
			try
			{
				if (subscriber.Authenticated)
				{
					// Nothing is sent when the account has no token, and the finally block removes
					// the interceptors even if this request throws.
					await new HttpRequest { RequestType = HttpRequestType.GET, UriString = SignOutUrl, ContentType = "application/json"}.SendAsync();
				}
			}
			finally
			{
				this.RemoveInterceptors();
			}

		}
		public virtual async Task<Credentials> Renew(Credentials subscriber)
		{
			// Renewal needs an existing AuthToken; the body carries ServiceAuthToken, which
			// ConvertAuthMicroResponse sets to that same token.
			if (!subscriber.Authenticated)
			{
				throw new Exception("AuthMicroAuthenticator.Renew() => Subscriber did not have an authToken!");
			}

			var postObject = new
			{
				token = subscriber.ServiceAuthToken
			};
			string postString = JsonConvert.SerializeObject(postObject);

			HttpRequest refreshRequest = new HttpRequest { UriString = RefreshUrl, PostData = postString, ContentType = "application/json", UseCookies = true };
			try
			{
				// With the interceptors off, the old token is not added to the refresh request and
				// a 401 from the refresh host cannot start a renewal inside this one.
				this.RemoveInterceptors();
				var response = await refreshRequest.SendAsync();
				return this.ConvertAuthMicroResponse(response);
			}
			finally
			{
				// Runs whether or not the refresh succeeded, so the interceptors are back after a
				// failed renewal too.
				this.AddInterceptors();
			}


		}

		public virtual async Task<Credentials> Register(Credentials credentials)
		{
			// The same Username value is sent as both email and userName.
			var registrationDetails = new
			{
				email = credentials.Username,
				firstName = credentials.Firstname,
				lastName = credentials.Lastname,
				userName = credentials.Username,
				password = credentials.Password
			};
			string postString = JsonConvert.SerializeObject(registrationDetails);
			var response = await new HttpRequest { UriString = RegistrationUrl, PostData = postString, SendingSensitiveData = true, ContentType = "application/json" }.SendAsync();
			return this.ConvertAuthMicroResponse(response);
		}

		/// <summary>
		/// Only the host part of each base URL is kept, so paths and ports play no part when
		/// request hosts are matched.
		/// </summary>
		private readonly static HashSet<String> AuthenticatedDomains =
			new HashSet<string> {
				new Uri(AppSettings.AUTH_BASE_URL).Host,
				new Uri(AppSettings.ENTITLEMENT_BASE_URL).Host,
				new Uri(AppSettings.CONTENT_API_BASE_URL).Host
			};

		private readonly static string RegistrationUrl = Path.Combine(AppSettings.AUTH_BASE_URL, "register");
		private readonly static string SignInUrl = Path.Combine(AppSettings.AUTH_BASE_URL, "authenticate");
		private readonly static string SignOutUrl = Path.Combine(AppSettings.AUTH_BASE_URL, "signout");
		private readonly static string RefreshUrl = Path.Combine(AppSettings.AUTH_BASE_URL, "refresh");

		/// <summary>
		/// The same token fills both AuthToken and ServiceAuthToken, and the user id becomes the
		/// Uuid. Each successful call adds the interceptors, which are kept once however often they
		/// are added.
		/// </summary>
		private Credentials ConvertAuthMicroResponse(string response)
		{
			var authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(response);
			var credentials = new Credentials();
			credentials.AuthToken = authenticationResponse.Token;
			credentials.ServiceAuthToken = authenticationResponse.Token;
			credentials.Username = authenticationResponse.User.UserName;
			credentials.Firstname = authenticationResponse.User.FirstName;
			credentials.Uuid = authenticationResponse.User.Id.ToString();
			credentials.Email = authenticationResponse.User.Email;
			credentials.AuthenticationType = AuthenticationProvider.AuthMicro;
			this.AddInterceptors();
			return credentials;
		}

		private void AddInterceptors()
		{
			HttpRequest.RequestInterceptors.Add(InterceptRequest);
			HttpRequest.ResponseInterceptors.Add(InterceptResponse);
		}
		private void RemoveInterceptors()
		{
			HttpRequest.RequestInterceptors.Remove(InterceptRequest);
			HttpRequest.ResponseInterceptors.Remove(InterceptResponse);
		}

		/// <summary>
		/// Only detaches the two interceptors; the account and its tokens are left as they are.
		/// </summary>
		public void Dispose()
		{
			this.RemoveInterceptors();
		}
	}
}
