using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// Shows the downloaded file of a LINKTOCONTENT tile with the user's notes put into the page.
    /// ScrolledToBottom is raised once the end of the page has been seen, at once when the page
    /// fits on the screen.
    /// </summary>
    public class ContentView : HybridWebView, ITileView, IHybridWebViewContainer
    {
        private const string AtBottomScript = "(window.innerHeight + window.scrollY >= document.body.scrollHeight - 1) ? 'true' : 'false'";

        public event EventHandler<ScrolledEventArgs> ScrolledToBottom;

        public HybridWebView WebView => this;

        public string TileAction => "LINKTOCONTENT";

        public string DisplayTitle => DisplayedTile.DisplayTitle;

        public bool ShowFavouriteTool => DisplayedTile.enableFavouriteTool;

        public bool ShowNavBar => DisplayedTile.enableNavBar;

        public bool RefreshEnabled => DisplayedTile.enablePullToRefresh;

        public ContentView(Tile tile)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            DisplayedTile = tile;
            PageLoaded += OnPageLoaded;
            Refresh(tile);
        }

        public Task Refresh(Tile newTile)
        {
            DisplayedTile = newTile;
            Uri = newTile.LinkedContent.FilePath;
            return LoadTask;
        }

        private async void OnPageLoaded(object sender, PageLoadedEventArgs e)
        {
            try
            {
                await EvaluateJavaScriptAsync(Authentication.CurrentAccount.Annotations.GetAnnotationInjection(DisplayedTile));
                await WatchForBottom(Uri);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ContentView: the page could not be prepared.");
            }
        }

        /// <summary>
        /// Asks the page where it is scrolled until the end shows, while someone listens and the
        /// same page is loaded.
        /// </summary>
        private async Task WatchForBottom(string uri)
        {
            while (ScrolledToBottom != null && Uri == uri && Parent != null)
            {
                string atBottom = await Device.GetResultFromMainThread(() => EvaluateJavaScriptAsync(AtBottomScript));
                if (atBottom == "true")
                {
                    ScrolledToBottom?.Invoke(this, new ScrolledEventArgs(0, 0));
                    return;
                }
                await Task.Delay(500);
            }
        }
    }
}
