/*
 * Declares a cookie store exposing a CookieContainer plus asynchronous per-URI loading and
 * persisting, where the persist URI may be omitted.
 */
using System;
using System.Net;

using System.Threading.Tasks;

namespace GalreBex.Utilities.Communication
{
    public interface ICookieStore
    {
        CookieContainer GetCookieContainer();

        Task LoadCookiesForUri(Uri uri);

        Task PersistCookies(Uri uri = null);
    }
}
