using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using GalreBex.WebJSAPI;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// A web view whose pages can call the app. Uri takes an address, a local file path starting
    /// with "/", or a whole HTML page; each load gets a fresh LoadTask that completes when the page
    /// has loaded. Every page gets the bridge script, which turns Mimetra.* calls into navigations to
    /// "mimetra-rch-cgp:level.member?args"; those are cancelled here, handed to ApplicationAPI, and
    /// the result or error goes back to the page through Mimetra.complete.
    /// </summary>
    public class HybridWebView : WebView
    {
        public const string Scheme = "mimetra-rch-cgp";

        private static string _BridgeScript;
        private TaskCompletionSource<bool> Loading;
        private string _Uri;

        public event EventHandler<PageLoadedEventArgs> PageLoaded;

        public Tile DisplayedTile { get; set; }

        public bool Bounces { get; set; } = true;

        /// <summary>
        /// The bridge object that page calls from this view carry.
        /// </summary>
        public MimetraAPI API { get; }

        public Task LoadTask => Loading.Task;

        /// <summary>
        /// The script that defines Mimetra.* for pages; it ships as mimetra.js beside this class.
        /// </summary>
        public static string BridgeScript
        {
            get
            {
                if (_BridgeScript == null)
                {
                    using (var stream = typeof(HybridWebView).GetTypeInfo().Assembly.GetManifestResourceStream("mimetra.js"))
                    using (var reader = new StreamReader(stream))
                        _BridgeScript = reader.ReadToEnd();
                }
                return _BridgeScript;
            }
        }

        public string Uri
        {
            get => _Uri;
            set
            {
                _Uri = value;
                var loading = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Loading = loading;
                WebViewSource source;
                if (value.TrimStart().StartsWith("<"))
                    source = new HtmlWebViewSource { Html = value, BaseUrl = "file://" + AppSettings.ResourceLibraryPath + "/" };
                else if (value.StartsWith("/"))
                    source = new UrlWebViewSource { Url = "file://" + value };
                else
                    source = new UrlWebViewSource { Url = value };
                Device.BeginInvokeOnMainThread(() => Source = source);
            }
        }

        public HybridWebView()
        {
            API = new MimetraAPI(this);
            Loading = new TaskCompletionSource<bool>();
            Loading.SetResult(true);
            Navigating += OnNavigating;
            Navigated += OnNavigated;
        }

        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                await EvaluateJavaScriptAsync(BridgeScript);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "HybridWebView: the page scripts could not be injected.");
            }
            PageLoaded?.Invoke(this, new PageLoadedEventArgs(e.Url));
            Loading.TrySetResult(e.Result == WebNavigationResult.Success);
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url != null && e.Url.StartsWith(Scheme + ":"))
            {
                e.Cancel = true;
                HandleRequest(e.Url);
            }
        }

        /// <summary>
        /// Runs one page call; the "callback" argument names the page's pending call.
        /// </summary>
        public async Task HandleRequest(string url)
        {
            string callback = null, method = null;
            try
            {
                var args = ApplicationAPI.ParseUrlInstruction(url);
                callback = args["callback"];
                method = args["method"];
                JSResult result = await ApplicationAPI.HandleRequest(new Queue<string>(method.Split('.')), args, API);
                await Complete(callback, result?.Json ?? "null", "null");
            }
            catch (JSDeprecatedException deprecated)
            {
                // The old call has done its work; the page learns what replaces it.
                await Complete(callback, deprecated.Result?.Json ?? "null", new { code = (string)null, message = $"{method} is deprecated: use {deprecated.Suggestion} instead." }.ToJSResult().Json);
            }
            catch (Exception ex)
            {
                // A call that no page awaits would otherwise fail unseen.
                if (string.IsNullOrEmpty(callback))
                    Logger.Error(ex, $"HybridWebView: the page call {method ?? url} failed.");
                else
                    Logger.Debug(ex, "HybridWebView: a page call failed.");
                var error = ex is JSException js
                    ? new { code = js.Code, message = js.Message }
                    : new { code = (string)null, message = ex.Message };
                await Complete(callback, "null", error.ToJSResult().Json);
            }
        }

        private Task Complete(string callback, string resultJson, string errorJson)
        {
            if (string.IsNullOrEmpty(callback))
                return Task.CompletedTask;
            string script = $"Mimetra.complete({Newtonsoft.Json.JsonConvert.SerializeObject(callback)}, {resultJson}, {errorJson});";
            return Device.GetResultFromMainThread(() => EvaluateJavaScriptAsync(script));
        }
    }
}
