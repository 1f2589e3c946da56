/*
 * Sends one HTTP request through a shared HttpClient and returns the answer as text, as a stream
 * or written to a file. Send builds a new HttpRequestMessage on each attempt, after the request
 * interceptors run, so any change they make also applies to the retry. On a first failed status
 * every response interceptor is asked, and if any returns true the request is built and sent once
 * more. A failure that is not retried, or a second failure, throws CommunicationErrorException
 * with the status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalreBex.Utilities.Communication;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// One request to a server. Request interceptors may change it before it is sent; when the
    /// answer is not a success, response interceptors may ask for it to be sent once more. Any answer
    /// that is still not a success throws CommunicationErrorException.
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// One client serves all requests; the handler's own cookies are off because UseCookies
        /// copies cookies to and from the app's store itself.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });

        /// <summary>
        /// Sets of interceptors: adding one that is already there changes nothing.
        /// </summary>
        public static readonly HashSet<Action<HttpRequest>> RequestInterceptors = new HashSet<Action<HttpRequest>>();
        /// <summary>
        /// Snapshot copies each set while holding a lock on that set, and the interceptors then run
        /// from the copy.
        /// </summary>
        public static readonly HashSet<Func<HttpRequest, Task<bool>>> ResponseInterceptors = new HashSet<Func<HttpRequest, Task<bool>>>();

        public string UriString { get; set; }

        /// <summary>
        /// Parsed on every use, so an invalid UriString throws UriFormatException when the request
        /// is built.
        /// </summary>
        public Uri Uri => new Uri(UriString);

        public string PostData { get; set; }

        public HttpRequestType RequestType { get; set; } = HttpRequestType.POST;

        public string ContentType { get; set; } = "application/xml";

        /// <summary>
        /// The body is then left out of the log.
        /// </summary>
        public bool SendingSensitiveData { get; set; }

        /// <summary>
        /// Sends the cookies the app's cookie store holds for the address and keeps those the
        /// answer sets.
        /// </summary>
        public bool UseCookies { get; set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public HttpResponseMessage Response { get; private set; }

        public async Task<string> SendAsync()
        {
            // ResponseContentRead waits for the whole body; the response is disposed once the body
            // is read.
            using (var response = await Send(HttpCompletionOption.ResponseContentRead, CancellationToken.None))
            {
                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<Stream> GetStreamAsync()
        {
            // Only the headers are awaited; the body streams as the caller reads it, and the
            // response is not disposed here.
            var response = await Send(HttpCompletionOption.ResponseHeadersRead, CancellationToken.None);
            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// Streams the answer into zipPath, adding each block to the resource's downloaded bytes. A
        /// 403 marks the resource Forbidden.
        /// </summary>
        public async Task DownloadResource(Resource target, string zipPath, CancellationToken token)
        {
            try
            {
                using (var response = await Send(HttpCompletionOption.ResponseHeadersRead, token))
                using (var input = await response.Content.ReadAsStreamAsync(token))
                using (var output = File.Create(zipPath))
                {
                    // Reads 81920 bytes at a time; TotalBitesDownloaded is set to the running
                    // total after each block, such as 81920 and then 163840, not added to.
                    var buffer = new byte[81920];
                    long total = 0;
                    int read;
                    // A cancelled token stops the next read or write; the partly written file
                    // stays on disk.
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read, token);
                        total += read;
                        target.TotalBitesDownloaded = total;
                    }
                }
            }
            catch (CommunicationErrorException e) when (e.ErrorCode == HttpStatusCode.Forbidden)
            {
                target.FileDownloadStatus = FileDownloadStatus.Forbidden;
                throw;
            }
        }

        private async Task<HttpResponseMessage> Send(HttpCompletionOption completion, CancellationToken token)
        {
            // The loop runs at most twice: attempt 0 may continue once, and attempt 1 always
            // returns or throws.
            for (int attempt = 0; ; attempt++)
            {
                foreach (var intercept in Snapshot(RequestInterceptors))
                    intercept(this);

                var message = new HttpRequestMessage(RequestType.ToHttpMethod(), Uri);
                foreach (var header in Headers)
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                // A GET never carries a body, and a null PostData sends none.
                if (RequestType != HttpRequestType.GET && PostData != null)
                    message.Content = new StringContent(PostData, Encoding.UTF8, ContentType);
                if (UseCookies)
                    await AddCookies(message);

                Logger.Debug($"HttpRequest: {RequestType} {UriString}" + (SendingSensitiveData ? "" : "\n" + PostData));
                Response = await Client.SendAsync(message, completion, token);
                if (UseCookies)
                    await KeepCookies();

                if (!Response.IsSuccessStatusCode && attempt == 0)
                {
                    bool retry = false;
                    // Every interceptor runs even after one has asked for a retry, since |= does
                    // not end the loop.
                    foreach (var intercept in Snapshot(ResponseInterceptors))
                        retry |= await intercept(this);
                    if (retry)
                    {
                        // The failed response is disposed before the next attempt replaces it.
                        Response.Dispose();
                        continue;
                    }
                }

                if (!Response.IsSuccessStatusCode)
                {
                    // The status is read before disposal so the exception can carry it.
                    var status = Response.StatusCode;
                    Response.Dispose();
                    throw new CommunicationErrorException(status);
                }
                return Response;
            }
        }

        private static T[] Snapshot<T>(HashSet<T> interceptors)
        {
            lock (interceptors)
            {
                return interceptors.ToArray();
            }
        }

        /// <summary>
        /// With no registered cookie store, nothing is added and the request goes without cookies.
        /// </summary>
        private async Task AddCookies(HttpRequestMessage message)
        {
            var store = DependencyService.Get<ICookieStore>();
            if (store != null)
            {
                await store.LoadCookiesForUri(Uri);
                string cookies = store.GetCookieContainer().GetCookieHeader(Uri);
                if (!string.IsNullOrEmpty(cookies))
                    message.Headers.TryAddWithoutValidation("Cookie", cookies);
            }
        }

        private async Task KeepCookies()
        {
            var store = DependencyService.Get<ICookieStore>();
            if (store != null && Response.Headers.TryGetValues("Set-Cookie", out var setCookies))
            {
                // Each Set-Cookie value is stored for this request's address, then the store
                // persists them.
                foreach (var setCookie in setCookies)
                    store.GetCookieContainer().SetCookies(Uri, setCookie);
                await store.PersistCookies(Uri);
            }
        }
    }
}
