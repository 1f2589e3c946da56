// Stand-in for the Android WebView and Xamarin.Forms' renderer of WebView: it loads the view's page
// (an address, a local file or an HTML string) into a DOM with the page's scripts running, raises the
// view's Navigating and Navigated events as the renderer does, evaluates the app's scripts in the page
// and answers with their result as JSON. The phone reads the page and taps and types into it through
// this class; a navigation the page makes, such as a link or a script setting location.href, reaches
// the view as a Navigating event, and unless the view cancels it, the new page loads.
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Io;
using AngleSharp.Js;
using AngleSharp.Scripting;
using Jint.Native;
using Jint.Native.Json;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : INavigationHandler
    {
        /// <summary>
        /// The screen the page is shown on, in CSS pixels, and the height given to each line of
        /// text when working out how tall a page is.
        /// </summary>
        public const int ScreenHeight = 640;
        private const int LineHeight = 20;
        private const int CharactersPerLine = 40;

        private static readonly ConditionalWeakTable<WebView, WebViewRenderer> Renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();
        private static readonly HttpClient Http = new HttpClient();

        private IBrowsingContext Context;

        public WebView Element { get; }

        public IDocument Document { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Raised on the main thread when a page has loaded.
        /// </summary>
        public static event Action<WebViewRenderer> PageLoaded;

        public static WebViewRenderer For(WebView view) => Renderers.TryGetValue(view, out var renderer) ? renderer : null;

        internal static void Attach(WebView view) => Renderers.Add(view, new WebViewRenderer(view));

        private WebViewRenderer(WebView view)
        {
            Element = view;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Load(view.Source);
            };
            view.EvaluateJavaScriptRequested += script =>
            {
                var result = new TaskCompletionSource<string>();
                Looper.MainLooper.Post(() =>
                {
                    try { result.SetResult(Evaluate(script)); }
                    catch (Exception e) { result.SetException(e); }
                });
                return result.Task;
            };
            if (view.Source != null)
                Load(view.Source);
        }

        private void Load(WebViewSource source)
        {
            switch (source)
            {
                case HtmlWebViewSource html:
                    Looper.MainLooper.Post(() => Show(html.BaseUrl, html.Html, source));
                    break;
                case UrlWebViewSource url:
                    Looper.MainLooper.Post(() => Navigate(url.Url, source));
                    break;
            }
        }

        /// <summary>
        /// Asks the view first; unless it cancels, fetches the page and shows it.
        /// </summary>
        private void Navigate(string url, WebViewSource source)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            Element.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                // The page's address stays as it was, as on Android, though its script set it.
                if (Document is Document page && !string.IsNullOrEmpty(Url))
                    page.DocumentUrl.Href = Url;
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    string html = uri.IsFile ? System.IO.File.ReadAllText(uri.LocalPath) : await Http.GetStringAsync(uri);
                    Looper.MainLooper.Post(() => Show(url, html, source));
                }
                catch (Exception e)
                {
                    Looper.MainLooper.Post(() =>
                    {
                        Url = url;
                        Document = null;
                        Element.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Failure));
                        Console.Error.WriteLine($"[web view] {url}: {e.Message}");
                    });
                }
            });
        }

        private void Show(string url, string html, WebViewSource source)
        {
            Url = url;
            Context = BrowsingContext.New(Configuration.Default.WithJs().WithEventLoop().With(this));
            Document = Context.OpenAsync(request =>
            {
                request.Content(html ?? "");
                if (!string.IsNullOrEmpty(url))
                    request.Address(url);
            }).GetAwaiter().GetResult();
            SetScreen(0);
            Element.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            PageLoaded?.Invoke(this);
        }

        /// <summary>
        /// Runs a script in the page, on the main thread as all of the page's scripts, and answers
        /// its value as JSON, as Android does.
        /// </summary>
        public string Evaluate(string script)
        {
            string result = null;
            Looper.MainLooper.Run(() =>
            {
                if (Document == null)
                    return;
                var engine = Context.GetService<JsScriptingService>().GetOrCreateJint(Document);
                JsValue value = engine.Evaluate(script);
                var json = new JsonSerializer(engine).Serialize(value, JsValue.Undefined, JsValue.Undefined);
                result = json.Type == Jint.Runtime.Types.Undefined ? "null" : json.ToString();
            });
            return result;
        }

        /// <summary>
        /// What a tap does: the element's click runs on the main thread.
        /// </summary>
        public void Click(IElement element)
        {
            Looper.MainLooper.Run(() => ((IHtmlElement)element).DoClick());
        }

        public void Type(IElement element, string text)
        {
            Looper.MainLooper.Run(() =>
            {
                if (element is IHtmlInputElement input)
                    input.Value = text;
                else if (element is IHtmlTextAreaElement area)
                    area.Value = text;
            });
        }

        /// <summary>
        /// Scrolls to the end of the page, as a finger would, and lets the page know.
        /// </summary>
        public void ScrollToEnd()
        {
            Looper.MainLooper.Run(() =>
            {
                if (Document == null)
                    return;
                SetScreen(Math.Max(0, PageHeight - ScreenHeight));
                Document.DefaultView.Dispatch(new AngleSharp.Dom.Events.Event("scroll"));
            });
        }

        /// <summary>
        /// How tall the page's text makes it, in CSS pixels.
        /// </summary>
        public int PageHeight
        {
            get
            {
                var text = Document?.Body?.TextContent ?? "";
                int lines = text.Split('\n').Sum(line => line.Trim().Length == 0 ? 0 : 1 + line.Trim().Length / CharactersPerLine);
                return lines * LineHeight;
            }
        }

        private void SetScreen(int scrollY)
        {
            Evaluate($"Object.defineProperty(window, 'innerHeight', {{ value: {ScreenHeight}, configurable: true }});"
                + $"Object.defineProperty(window, 'scrollY', {{ value: {scrollY}, configurable: true }});"
                + $"if (document.body) Object.defineProperty(document.body, 'scrollHeight', {{ value: {PageHeight}, configurable: true }});");
        }

        bool INavigationHandler.SupportsProtocol(string protocol) => protocol != "javascript";

        /// <summary>
        /// A navigation the page makes goes to the view, as Android's renderer hands it on; the
        /// current page stays while the view decides.
        /// </summary>
        Task<IDocument> INavigationHandler.NavigateAsync(DocumentRequest request, CancellationToken cancel)
        {
            string url = request.Target.Href;
            Looper.MainLooper.Post(() => Navigate(url, new UrlWebViewSource { Url = url }));
            return Task.FromResult(Document);
        }
    }
}
