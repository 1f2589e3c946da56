/*
 * Moves cookies between the Android WebView CookieManager and a .NET CookieContainer, so web views
 * and HTTP requests share a session. LoadCookiesForUri parses the CookieManager header for an
 * address into the container. PersistCookies writes container cookies back to CookieManager. The
 * container is static, so every CookieStore instance shares it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.Webkit;
using GalreBex.Utilities.Communication;

namespace PriviNix.Utilities
{
    public class CookieStore: ICookieStore
    {

		static CookieContainer Container;

		public CookieStore ()
        {
			// Only the first instance creates the container; later ones reuse it.
			if (Container == null)
				Container = new CookieContainer();
        }

		public CookieContainer GetCookieContainer ()
        {
			return Container;
        }

		public Task LoadCookiesForUri (Uri uri)
        {
			Console.WriteLine ($"LoadCookiesForUri: {uri}: ***: " + CookieManager.Instance.GetCookie(uri.ToString()));

            
			var cookieHeader = CookieManager.Instance.GetCookie (uri.ToString ());
			if (cookieHeader != null) {
				// The header holds name=value pairs joined by ';'. For example, "a=1; b=x=y" gives
				// cookie a with value 1 and cookie b with value x=y.
				var cookiePairs = cookieHeader.Split (';');


				foreach (var pair in cookiePairs) {
					try {
						// Only the first '=' separates the name, as values may hold '=' too.
						var parts = pair.Split ('=', 2);

						var key = parts[0].Trim();
						var val = "";

						if (parts.Length > 1)
							val = parts[1].Trim ();

						// Each cookie is bound to the URI's host with an empty path argument; a
						// pair the Cookie constructor rejects is logged and skipped.
						Container.Add (new Cookie (key, val, "", uri.Host));
					} catch (Exception ex) {
						Console.WriteLine (ex.Message);
					}
				}

				Console.WriteLine($"LoadCookiesForUri After Set: {uri}: ***: "+Container.GetCookieHeader(uri));
			}

			return Task.CompletedTask;
        }

		Uri GetUriDomain(Uri uri)
		{
			var uriBuilder = new UriBuilder(uri.Scheme, uri.Host);
			return uriBuilder.Uri;
		}

        public Task PersistCookies (Uri uri=null)
        {
            var cookieManager = CookieManager.Instance;
			// Without an address every cookie is kept, each for its own domain.
			var cookies = uri == null ? Container.GetAllCookies () : Container.GetCookies (uri);
			foreach (Cookie c in cookies) {
				var header = c.ToHeaderString ();
				cookieManager.SetCookie ((uri ?? new Uri ("https://" + c.Domain.TrimStart ('.') + c.Path)).ToString(), header);
			}

            return Task.CompletedTask;
        }
	}
}
