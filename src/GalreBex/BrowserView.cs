/*
 * Shows a tile's linked URL in a hybrid web view that is its own web view container, so WebView
 * returns the view itself. The title, favourite-tool, nav-bar and pull-to-refresh flags come
 * straight from the displayed tile.
 */
using Xamarin.Forms;
using System.Threading.Tasks;

namespace GalreBex
{
    public class BrowserView : HybridWebView, ITileView, IHybridWebViewContainer
    {
        public string TileAction
        {
            get
            {
                return "APPBROWSER";
            }
        }

        public HybridWebView WebView
        {
            get 
            { 
                return this; 
            }
        }

        public string DisplayTitle
        {
            get
            {
                return DisplayedTile.DisplayTitle;
            }
        }

        public bool ShowFavouriteTool
        {
            get
            {
                return DisplayedTile.enableFavouriteTool;
            }
        }

        public bool ShowNavBar
        {
            get
            {
                return DisplayedTile.enableNavBar;
            }
        }

        public bool RefreshEnabled
        {
            get
            {
                return DisplayedTile.enablePullToRefresh;
            }
        }

        public BrowserView(Tile tile)
        {
            DisplayedTile = tile;
            BackgroundColor = Color.Transparent;
            
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Margin = new Thickness(0, 0, 0, 0);

            Refresh(tile);
        }

        /// <summary>
        /// Loads newTile's linkedUrl, or an empty string when the tile or its URL is null. It
        /// returns LoadTask so callers can await the page load, and it leaves DisplayedTile as it
        /// was.
        /// </summary>
        public Task Refresh(Tile newTile)
        {
            // this WebView === WebView
            this.WebView.Uri = newTile?.linkedUrl ?? "";
            return this.LoadTask;
        }
    }
}
