/*
 * Formats a Cookie as one header string: name=value, then domain, path and expiry in RFC 1123
 * form, then port, secure and httponly parts when set, ending with a semicolon.
 */
using System.Net;

namespace GalreBex.Utilities.Communication
{
    public static class CookieExtensions
    {
        public static string ToHeaderString(this Cookie cookie)
        {
            string headerValue = string.Format("{0}={1};domain={2};path={3};expires={4:r}", cookie.Name, cookie.Value, cookie.Domain, cookie.Path, cookie.Expires);
            if (!string.IsNullOrEmpty(cookie.Port))
                headerValue += $";port={cookie.Port}";
            if (cookie.Secure)
                headerValue += ";secure";
            if (cookie.Secure)
                headerValue += ";secure";
            if (cookie.HttpOnly)
                headerValue += ";httponly";
            return headerValue + ";";
        }
    }
}
