/*
 * Hosts one tile as a navigation page and picks its inner view from the tile's action string.
 * Create checks access and handles the actions that need no page, such as device URIs, app
 * instructions and alerts. For the rest it builds a page and starts Initialize without awaiting
 * it. Initialize may first show a ContentLoadPage while downloads finish. It then places a policy,
 * content, stage, browser or offline view inside a pull-to-refresh layout inside a loader overlay,
 * or refreshes the existing view when the action is unchanged. After each change the title,
 * favourite and share buttons, nav bar and pull-to-refresh are copied from the inner view, with UI
 * updates posted to the main thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Refractored.XamForms.PullToRefresh;
using System.Text.RegularExpressions;

namespace GalreBex
{
    public class TilePage : ContentPage, INotifyPropertyChanged, IBackButtonOverridden
    {
        /// <summary>
        /// Holds the tile until an inner view exists; after that the getter reads the view's own
        /// tile instead.
        /// </summary>
        private Tile _DisplayedTile = null;
        private bool _ShowFavouriteIcon = false;
        private bool _RefreshEnabled = true;
        private bool _ShowNavBar = true;

        private ToolbarItem FavouriteTool;
        private ToolbarItem ShareTool;

        public event PropertyChangedEventHandler PropertyChanged;


        public Action BackAction { get; set; }

        public long IntendedTileID { get; private set; }

        private LoaderOverlay Loader { get; set; }
        private PullToRefreshLayout RefreshLayout { get; set; }

        /// <summary>
        /// Set only while SetInternalContent builds a layout, so InternalContent can return the new
        /// view before it sits inside RefreshLayout.
        /// </summary>
        private ITileView PreInternalContent { get; set; }
        private ITileView InternalContent 
        { 
            get
            {
                // BuildRefreshLayout only ever places an ITileView or null in the layout's
                // content, which is why this cast holds.
                return PreInternalContent ?? (ITileView)RefreshLayout?.Content;
            } 
        }

        public bool IsFullScreen { get; set; } = false;

        //- Tile
        public Tile DisplayedTile
        {
            get
            {
                return this.InternalContent?.DisplayedTile ?? _DisplayedTile;
            }
            set
            {
                // Stored in both places so the tile is kept before any view exists and the view
                // shows the same tile afterwards.
                this._DisplayedTile = value;
                if (this.InternalContent != null)
                {
                    this.InternalContent.DisplayedTile = value;
                }
            }
        }

        //- Loader
        public bool IsLoading
        {
            get
            {
                // Reads true when there is no loader.
                return Loader?.IsLoading ?? true;
            }
            set
            {
                Loader.IsLoading = value;
            }
        }

        public bool ShowFavouriteIcon
        {
            get
            {
                // Hidden on the root page of the navigation stack, or when there is no stack yet.
                if (App.Navigation?.NavigationStack == null 
                    || this == App.Navigation.NavigationStack[0]) // do not show on homepage
                    return false;
                return this._ShowFavouriteIcon;
            }
            set
            {
                // Rebuilds the toolbar on every set, even when the value is unchanged.
                this._ShowFavouriteIcon = value;
                this.SetNavBarIcons();
            }
        }
        
        public bool RefreshEnabled
        {
            get
            {
                return this._RefreshEnabled;
            }
            set
            {
                // Only a real change touches the refresh layout.
                if (value != this._RefreshEnabled)
                {
                    this._RefreshEnabled = value;
                    SetRefreshControl();
                }
            }
        }
        
        public bool ShowNavBar
        {
            get
            {
                return this._ShowNavBar;
            }
            set
            {
                if (value != this._ShowNavBar)
                {
                    this._ShowNavBar = value;
                    SetNavBar();
                }
            }
        }

        public HybridWebView WebView
        {
            get 
            { 
                // Null when the inner view is not a web view container, or when there is no inner
                // view.
                if (InternalContent is IHybridWebViewContainer webViewContainer)
                    return webViewContainer.WebView;
                return null;
            }
        }

        public static TilePage Create()
        {
            return TilePage.Create(App.model.GetHomeTile());
        }
        public static TilePage Create(Tile tile)
        {
            TilePage newTilePage = null;
            // A refused tile yields null; CheckTileAccessPermission has already shown the alert.
            if (!CheckTileAccessPermission(tile))
                return null;
            try
            {
                switch (tile.tileAction)
                {
                    case "LINKTOPOLICY":
                    case "LINKTOSTAGE":
                        newTilePage = new TilePage(tile);
                        break;
                    case "LINKTOCONTENT":
                        // Content without a blob resource shows an alert instead of a page.
                        if (tile?.LinkedContent?.BlobResource != null)
                            newTilePage = new TilePage(tile);
                        else
                            NavHelper.DisplayAlert("Unavailable", "The content you're looking for is not yet available.\nPlease try again later.", "OK");
                        break;
                    case "APPBROWSER":
                        var url = tile.linkedUrl;
                        // Mail, phone, SMS and map schemes go to the device's handler and get no
                        // page. A URL starting with '/' opens without an internet check, and
                        // anything else needs a connection.
                        if (url.StartsWith("mailto", false) || url.StartsWith("tel", false) || url.StartsWith("sms", false) || url.StartsWith("geo", false) || url.StartsWith("maps", false))
                        {
                            Device.OpenUri(new Uri(tile.linkedUrl));
                        }
                        else if (url.StartsWith("/", true))
                        {
                            newTilePage = new TilePage(tile);
                        }
                        else
                        {
                            if (ApplicationAPI.Communication.IsInternetConnected)
                                newTilePage = new TilePage(tile);
                            else
                                NavHelper.DisplayAlert("Internet Required", "This content requires an active internet connection, please check your connection.", "OK");
                        }
                        break;
                    case "APPINSTRUCTION":
                        // Runs the instruction on the thread pool and returns no page; a fault is
                        // only logged through the continuation.
                        Task.Run(() =>
                        {
                            return ApplicationAPI.ExecuteAppInstruction(tile);
                        }).ContinueWith(t => Logger.Error(t.Exception, $"TilePage: the instruction of tile {tile.ID} ({tile.linkedUrl}) failed."), TaskContinuationOptions.OnlyOnFaulted);
                        break;
                    case "SYSTEMBROWSERLINK":
                        Device.OpenUri(new Uri(tile.linkedUrl));
                        break;
                    case "NOTHING":
                        break;
                    default:
                        NavHelper.DisplayAlert("Update Required", "It looks like you might need an update before you can access this content. Please update and try again.", "OK");
                        break;
                }
            }
            catch (UriFormatException)
            {
                // The Uri constructor throws this for a malformed linkedUrl in either OpenUri
                // branch, so the user gets an alert and Create returns null.
                NavHelper.DisplayAlert("Invalid URL", "Unfortunately, we can't navigate to the requested link. Please try again later.", "OK");
            }

            if (newTilePage != null)
            {
                // Initialize is started but not awaited, so the page is returned at once and its
                // content arrives behind the loader.
                newTilePage.Initialize();
            }

            return newTilePage;
        }
        /// <summary>
        /// Tiles with an ID below 1 always pass; any other tile passes only if it is both visible
        /// and accessible. A visible tile with access type VISIBLE_LOCKED_UNTIL_SIGNIN gets a login
        /// alert, and every other refusal gets the no-permission alert, so each false result shows
        /// exactly one alert.
        /// </summary>
        public static bool CheckTileAccessPermission(Tile tile)
        {
            if (tile.ID < 1)
            {
                return true;
            }

            if (tile.IsEntitledForVisibility)
            {
                if (tile.IsEntitledForAccess)
                {
                    return true;
                }
                else
                {
                    if (tile.accessType == TileAccessType.VISIBLE_LOCKED_UNTIL_SIGNIN)
                    {
                        NavHelper.DisplayAlert("Login Required", "Please login to access this content.", "OK");
                        return false;
                    }
                }
            }

            NavHelper.DisplayAlert("No Permission", "Please login to an account with permission to access this content.", "OK");
            return false;
        }

        private TilePage(Tile tile)
        {
            DisplayedTile = tile;
            NavigationPage.SetBackButtonTitle(this, "");
            this.BackgroundColor = App.model.Colors.DefaultBackground;
            // Created here so IsLoading can be set before any content exists; the page's Content
            // stays empty until SetInternalContent runs.
            Loader = new LoaderOverlay();
        }

        private async Task SetInternalContent(ITileView newContent)
        {
            // The order matters here. With PreInternalContent set, SetControlStates reads the new
            // view's flags and sets RefreshEnabled before BuildRefreshLayout copies it into the
            // layout. Once the layout holds the view, InternalContent finds it there, so
            // PreInternalContent is cleared.
            await Device.RunOnMainThread(() =>
            {
                PreInternalContent = newContent;
                SetControlStates();
                RefreshLayout = BuildRefreshLayout(newContent);
                Loader.Content = this.RefreshLayout;

                this.Content = this.Loader;
                PreInternalContent = null;
            });
        }

        private async Task CheckShowLoadPage(Tile tile)
        {
            // Browser tiles skip this. During app start-up the downloads are awaited with nothing
            // shown; otherwise a ContentLoadPage is shown and awaited, but only while the tile's
            // downloadables are incomplete.
            if (tile.tileAction != "APPBROWSER")
            {
                var loadNotifier = new ProgressNotifier(true, tile, new[] { tile.GetContentDownloadables() });
                if (App.Initializing)
                    await loadNotifier;
                else if (!loadNotifier.IsCompleted)
                {
                    var loadPage = new ContentLoadPage(loadNotifier, tile);
                    await SetInternalContent(loadPage);
                    await loadPage;
                }
            }
        }

        protected async Task Initialize()
        {
            try
            {
                // Remembered so Refresh can fetch the tile again by ID later.
                IntendedTileID = DisplayedTile.ID;

                // ID 0 shows the offline view, refreshing one already on screen rather than
                // building another.
                if (IntendedTileID == 0)
                {
                    if (InternalContent is OfflineView offlineView)
                        await InternalContent.Refresh(DisplayedTile);
                    else
                        await SetInternalContent(new OfflineView());

                    return;
                }

                await CheckShowLoadPage(DisplayedTile);

                // A new view is built only when the tile's action differs from the current view's.
                // The same action refreshes the existing view in place and re-reads its flags.
                if (DisplayedTile.tileAction != InternalContent?.TileAction)
                {
                    IsLoading = true;
                    switch (DisplayedTile.tileAction)
                    {
                        case "LINKTOPOLICY":
                            await SetInternalContent(new PolicyView(DisplayedTile));
                            break;
                        case "LINKTOCONTENT":
                            // Missing or undownloaded content leaves the page: it goes back when
                            // possible, otherwise it shows the offline view.
                            if (DisplayedTile.LinkedContent == null || !DisplayedTile.LinkedContent.BlobResource.IsDownloaded)
                            {
                                if (NavHelper.CanGoBack)
                                    NavHelper.GoBack();
                                else
                                    await SetInternalContent(new OfflineView());
                                return;
                            }
                            await SetInternalContent(new ContentView(DisplayedTile));
                            break;
                        case "LINKTOSTAGE":
                            await SetInternalContent(new StageView(DisplayedTile));
                            // The stage's load is awaited before the access date and navigation
                            // are recorded.
                            await InternalContent.LoadTask;
                            break;
                        case "APPBROWSER":
                            await SetInternalContent(new BrowserView(DisplayedTile));
                            break;
                        default:
                            var e = new Exception($"TilePage -> Initialize(): Unhandled TileAction " +
                                $"(tileID = {DisplayedTile.ID}, action = {DisplayedTile.tileAction})... This code should never be reached.");
                            Logger.Error(e, "ERROR");
                            throw e;
                    }

                    // Recorded only when a new view was built, not on in-place refreshes.
                    DisplayedTile.SetAccessedDate();
                    NavHelper.TrackNavigation(this);
                }
                else
                {
                    await this.InternalContent.Refresh(this.DisplayedTile);
                    SetControlStates();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, including the unhandled-action exception
                // above; the finally block still clears the loader.
                Logger.Error(e, $"Error while navigating to tile: {DisplayedTile.ID}");
            }
            finally
            {
                // No view is attached when the page went back before building one.
                if (this.InternalContent?.LoadTask != null)
                    await this.InternalContent.LoadTask;
                IsLoading = false;
            }
        }

        public virtual async Task Refresh()
        {
            // Skipped while the app is still initializing.
            if (App.Initializing)
                return;
            // Negative IDs re-run Initialize with the same tile. Otherwise the tile is fetched
            // again: the home tile on the root page, and the tile with IntendedTileID elsewhere. A
            // missing tile gets the Removed alert and a tile no longer accessible gets the Expired
            // alert, and in both cases the current content stays.
            if (DisplayedTile.ID < 0)
                await Initialize();
            else
            {
                Tile newTile = null;
                if (this == App.Navigation.NavigationStack[0])
                    newTile = App.model.GetHomeTile();
                else
                    newTile = App.model.GetTileByID(IntendedTileID);
                
                if (newTile == null)
                    Device.BeginInvokeOnMainThread(() => {
                        this.DisplayAlert("Removed", "This article has been removed and will no longer be available after leaving the page.\nWe apologize for any inconvenience.", "OK");
                    });
                else if (newTile.IsEntitledForAccess)
                {
                    DisplayedTile = newTile;
                    await Initialize();
                }
                else
                    Device.BeginInvokeOnMainThread(() => {
                        this.DisplayAlert("Expired", "Your access to this article has expired and will no longer be available after leaving the page.", "OK");
                    });
            }
        }

        protected PullToRefreshLayout BuildRefreshLayout(ITileView view = null)
        {
            var newLayout = new PullToRefreshLayout();
            newLayout.BackgroundColor = App.model.Colors.DefaultBackground;
            newLayout.RefreshColor = App.model.Colors.RefreshSpinner;
            newLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            newLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            newLayout.Content = view as View;


            // Each layout replaces the page's BindingContext with a new model whose IsBusy and
            // RefreshCommand drive the spinner and the pull. Only tiles with a negative ID get a
            // RefreshAction, and that action blocks on Refresh with Wait.
            PullToRefreshModel pullToRefreshModel = new PullToRefreshModel();
            if (DisplayedTile.ID < 0)
                pullToRefreshModel.RefreshAction = () => {
                    this.Refresh().Wait();
                };
            this.BindingContext = pullToRefreshModel;
            newLayout.SetBinding(PullToRefreshLayout.IsRefreshingProperty, "IsBusy");
            newLayout.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");

            newLayout.RefreshColor = App.model.Colors.RefreshSpinner;
            newLayout.BackgroundColor = App.model.Colors.DefaultBackground;
            // Taken from RefreshEnabled, which SetControlStates has just set from the new view.
            newLayout.IsPullToRefreshEnabled = this.RefreshEnabled;
            newLayout.IsEnabled = this.RefreshEnabled;
            
            return newLayout;
        }

        private void SetControlStates()
        {
            // When DisplayedTile is set, InternalContent must not be null here, since its flags
            // are read directly.
            if (DisplayedTile != null)
            {
                this.SetTitle();
                this.RefreshEnabled = InternalContent.RefreshEnabled;
                this.ShowFavouriteIcon = InternalContent.ShowFavouriteTool;
                this.ShowNavBar = InternalContent.ShowNavBar;
            }
        }

        protected void SetNavBarIcons()
        {
            // Runs on the main thread. Both items are removed and rebuilt each time, so the heart
            // icon and text follow the current IsFavourite, and the share item appears only while
            // ShareableUrl is non-null.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ToolbarItems.Remove(FavouriteTool);
                if (ShowFavouriteIcon)
                {
                    FavouriteTool = new ToolbarItem() {
                        IconImageSource = AppSettings.AssetPath + (DisplayedTile.IsFavourite ? "hearton.png" : "heartoff.png"),
                        Text = (DisplayedTile.IsFavourite ? "favOn" : "favOff"),
                        Order = ToolbarItemOrder.Primary,
                        Priority = 1,
                        Command = new Command(TriggerFavourite)
                    };
                    this.ToolbarItems.Add(FavouriteTool);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToolbarButtons"));
                }
                this.ToolbarItems.Remove(ShareTool);
                if (this.ShareableUrl != null)
                {
                    ShareTool = new ToolbarItem() {
                        IconImageSource = AppSettings.AssetPath + "share.png",
                        Text = "",
                        Order = ToolbarItemOrder.Primary,
                        Priority = 1,
                        Command = new Command(this.Share)
                    };
                    this.ToolbarItems.Add(ShareTool);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToolbarButtons"));
                }
            });
        }

        public void ClearToolbar(ToolbarSide side = ToolbarSide.All)
        {
            var toolbarContainedRemovedTools = false;
            // Count() is re-evaluated on every pass, and i steps back after RemoveAt so the next
            // item, now at the same index, is not skipped. For example, two matching items at 0
            // and 1 are both removed at index 0.
            for (var i = 0; i < this.ToolbarItems.Count(); i++)
            {
                // A side matches by comparing its integer value with the item's Priority.
                if (side == ToolbarSide.All || this.ToolbarItems[i].Priority == (int)side)
                {
                    toolbarContainedRemovedTools = true;
                    this.ToolbarItems.RemoveAt(i);
                    i--;
                }
            }

            if (toolbarContainedRemovedTools)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToolbarButtons"));
        }

        public void SetTitle(Tile tile = null)
        {
            // With no tile argument the displayed tile's title is used; either way, a tile with
            // hideTitleFromNavbar gets an empty title.
            var title = tile == null ?
                (DisplayedTile.hideTitleFromNavbar ? "" : DisplayedTile.DisplayTitle) :
                (tile.hideTitleFromNavbar ? "" : tile.DisplayTitle);
            this.SetTitle(title);
        }
        public void SetTitle(string title)
        {
            Device.BeginInvokeOnMainThread(() => {
                this.Title = title;
            });
        }
        public void ResetTitle()
        {
            // The cast picks the Tile overload, which falls back to the displayed tile.
            this.SetTitle((Tile)null);
        }

        protected void SetNavBar()
        {
            // Posts to the main thread only when the page's bar state differs from ShowNavBar.
            if (NavigationPage.GetHasNavigationBar(this) != this.ShowNavBar)
                Device.BeginInvokeOnMainThread(() => {
                    NavigationPage.SetHasNavigationBar(this, this.ShowNavBar);
                });
        }

        protected void SetRefreshControl()
        {
            // With no layout yet nothing happens; BuildRefreshLayout applies RefreshEnabled when
            // the layout is made.
            if (this.RefreshLayout != null)
                Device.BeginInvokeOnMainThread(() => {
                    try
                    {
                        this.RefreshLayout.IsPullToRefreshEnabled = this.RefreshEnabled;
                        this.RefreshLayout.IsEnabled = this.RefreshEnabled;
                    }
                    catch (ObjectDisposedException e)
                    {
                        Logger.Error(e, $"TilePage -> SetRefreshControl(): RefreshLayout has been disposed");
                    }
                });
        }

        private void TriggerFavourite()
        {
            // A toggle failure shows an alert; on success the toolbar is rebuilt to show the new
            // state.
            try
            {
                DisplayedTile.ToggleFavourite();
                this.SetNavBarIcons();
            }
            catch (Exception)
            {
                NavHelper.DisplayAlert("Sorry", "We were unable to change your Favourites!", "OK");
            }
        }

        private string ShareableUrl
        {
            get
            {
                if (AppSettings.ShareableRegexes == null)
                {
                    return null;
                }

                string url = null;

                var filePath = DisplayedTile.LinkedContent?.FilePath;
                if (filePath != null)
                {
                    url = "file://" + filePath;
                }

                if (url == null)
                {
                    var linkedUrl = DisplayedTile.linkedUrl;
                    if (linkedUrl != null)
                    {
                        url = linkedUrl;
                    }
                }

                if (url == null)
                {
                    return null;
                }

                foreach (var regex in AppSettings.ShareableRegexes)
                {
                    if (new Regex(regex).IsMatch(url))
                    {
                        return url;
                    }
                }

                return null;
            }
        }

        private void Share()
        {
            // ShareableUrl is computed again at the moment of sharing.
            DependencyService.Get<IShare>()
                .Show("Share PDF",
                      "Share the PDF file",
                      ShareableUrl);
        }

        public void GoBack()
        {
            // Acts only when this page is on screen, directly or as the current page of the
            // displayed NavigationPage, and only if there is a page to go back to. A set
            // BackAction replaces the default back navigation.
            if (NavHelper.CurrentDisplayedPage() == this
                || (NavHelper.CurrentDisplayedPage() as NavigationPage)?.CurrentPage == this)
            {
                if (NavHelper.CanGoBack)
                {
                    if (this.BackAction == null)
                        NavHelper.GoBack();
                    else
                        this.BackAction();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Full-screen mode follows IsFullScreen each time the page appears.
            if (IsFullScreen)
                ApplicationAPI.Device.Screen.EnterFullScreen();
            else
                ApplicationAPI.Device.Screen.ExitFullScreen();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears the loader when the page leaves.
            this.IsLoading = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Always reports the press as handled. On the root page it asks to quit and, on Yes,
            // exits the process through Java's system exit.
            if (NavHelper.CanGoBack)
                this.GoBack();
            else
                Task.Run(async () => {
                    if (await NavHelper.DisplayBlockingAlert("Quit", "Really quit?", "Yes", "No") == true)
                        Java.Lang.JavaSystem.Exit(0);
                });
            return true;
        }
    }
}
