using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    public static class NavHelper
    {
        /// <summary>
		/// Returns true if we can go back
		/// </summary>
		/// <value><c>true</c> if this instance can go back; otherwise, <c>false</c>.</value>
		public static bool CanGoBack
        {
            // Counts modal pages too, so a single root page under an open modal still reports that
            // going back is possible.
            get { return App.Navigation != null && StackCount() > 1; }
        }

        /// <summary>
        /// Returns an item source list of NavigationPages in the current navigation stack
        /// </summary>
        /// <value>The navigation stack.</value>
        public static IReadOnlyList<Page> NavigationStack
        {
            get { return App.Navigation?.NavigationStack; }
        }

        /// <summary>
        /// Navigates back to the first navigation page (home page)
        /// </summary>
        public static async Task NavigateHome()
        {
            await InitializeMainPage();

            // Indexes element 0 directly, so NavigationStack must be non-null and non-empty here.
            if (NavigationStack[0] is TilePage)
                await ((TilePage)NavigationStack[0]).Refresh();

            // PopToRootAsync is queued and not awaited, so this method returns before the pop
            // finishes.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Navigation.PopToRootAsync(true);
            });
        }

        /// <summary>
        /// Initialize the main page of the app.
        /// </summary>
        public static async Task InitializeMainPage()
        {
            // Captured before waiting on the splash loader so the later branch still knows the app
            // came from the splash screen.
            var currentPage = CurrentDisplayedPage();

            // If we are still on the splash loading page meaning we have not finished
            // trying to contact the server, wait until we do
            if (currentPage is SplashLoader)
                await (currentPage as SplashLoader);

            // If somehow the root level page didn't get unfixed in some way
            // try it here as a fail safe
            if (App.RootPage == null)
                App.RootPage = new RootPage();

            // The MainPage change or pop must happen on the UI thread; exceptions there are only
            // logged, never rethrown to the caller.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The root goes in first, also under a loading page shown while it was rebuilt,
                    // so its navigation sees that page.
                    if (Application.Current.MainPage != App.RootPage)
                        Application.Current.MainPage = App.RootPage;
                    // If we came from the Splash screen, we must go back to the home screen,
                    //   Technically this is reached sometimes when navigating back since the root is always fixed
                    if (CanGoBack
                       && (currentPage is SplashLoader))
                        NavHelper.GoBack(false);
                        
                }
                catch(Exception e)
                {
                    Logger.Debug(e);
                }
            });
        }

        /// <summary>
        /// Shows a loading page.
        /// </summary>
        public static void DisplayLoadPage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Application.Current == null)
                    return;
                // A loader already shown, as the main page or over it, is not shown again.
                if (Application.Current.MainPage is SplashLoader || Application.Current.MainPage?.Navigation.ModalStack.LastOrDefault() is SplashLoader)
                    return;
                // With no main page yet the loader becomes the main page itself; otherwise it is
                // pushed modally without animation and without a wrapping navigation bar, at once,
                // so it is on screen before anything the app queues after it.
                if (Application.Current.MainPage == null)
                    Application.Current.MainPage = new SplashLoader();
                else
                    Application.Current.MainPage.Navigation.PushModalAsync(new SplashLoader(), false);
            });
        }

        /// <summary>
        /// Blocking Alert version of DisplayAlert, shows a native popup that stops app activity
        /// </summary>
        /// <param name="header">Header.</param>
        /// <param name="detail">Detail.</param>
        public static Task<bool> DisplayBlockingAlert(string header, string detail, string positiveText = "OK", string negativeText = null)
        {
            // Runs on the main thread and returns its result; any exception, including a null
            // displayed page, yields false.
            return Device.GetResultFromMainThread(async () =>
            {
                try
                {
                    // If there is a load screen active, pause that thing
                    if (Application.Current.MainPage is SplashLoader)
                        SplashLoader.Pause();
                    // Without a negative button there is no choice to report, so a dismissal
                    // always counts as true.
                    if (negativeText == null)
                    {
                        await CurrentDisplayedPage().DisplayAlert(header, detail, positiveText);
                        return true;
                    }
                    else
                    {
                        return await CurrentDisplayedPage().DisplayAlert(header, detail, positiveText, negativeText);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Nonblocking Alert version of DisplayAlert, Sometimes you just can't use the display alert because it fires too fast or there is a navigation animation
        /// going on behind the scenes, this just fires off a thread to safely try to get the popup to appear on screen at least once.
        /// </summary>
        /// <param name="header">Header.</param>
        /// <param name="detail">Detail.</param>
        /// <param name="buttonText">Button text.</param>
        public static void DisplayAlert(string header, string detail, string buttonText = "OK")
        {
            // Retries every second until a displayed page is found; the loop has no limit and only
            // ends once a page exists, regardless of whether the alert then shows.
            Task.Run(async () =>
            {
                bool success = false;
                do
                {
                    try
                    {
                        Page topPage = CurrentDisplayedPage();

                        // No alert showing currently, we are displaying the top layer of the stack
                        if (topPage != null)
                        {
                            // Because everything in the app needs to do this
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    topPage.DisplayAlert(header, detail, buttonText);
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e);
                                }
                            });
                            // Set once the alert is queued, not once it appears; failures on the
                            // main thread are only logged and not retried.
                            success = true;
                        }
                        // There is a popup active already, displaying ours will cause a double alert, just wait until its done
                        else
                            await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                        // NOTE The Firebase crash reporting apparently can cause exceptions to be thrown excessively, so this totally slams the message loop,
                        // After an hour or so, apparently the CurrentDisplayedPage() function worked then trying to show a popup
                        // This Task.Delay needs to be here.
                        Logger.Debug("Waiting to display popup! - " + e.Message);
                        // Without this delay a repeatedly throwing lookup would spin the loop
                        // without pause.
                        await Task.Delay(1000);
                    }
                } while (!success); // Keep trying to find a safe page
            });
        }

        public static Tile CurrentDisplayedTile()
        {
            // Calls CurrentDisplayedPage twice; if the top page changes between calls the cast can
            // fail.
            if (CurrentDisplayedPage() is TilePage)
                return ((TilePage)CurrentDisplayedPage()).DisplayedTile;
            else
                return null;
        }

        /// <summary>
        /// Gets the top page of the current navigation stack or the top page of a modal stack if it is displayed instead
        /// </summary>
        /// <returns>The currently displayed page on the navigation or modal stack.</returns>
        public static Page CurrentDisplayedPage()
        {
            // For modal navigation, like popups, we use pushmodal and then remove pages after them if needed.
            // This comes first, so a loading page shown modally while the root is rebuilt is found.
            if (App.Navigation?.ModalStack?.Count != 0
                && App.Navigation?.ModalStack?.Count > 0)
                return App.Navigation?.ModalStack[App.Navigation.ModalStack.Count - 1];

            // If for some reason the main page hasn't even been set yet,
            if (App.RootPage == null && Application.Current.MainPage != null)
                return Application.Current.MainPage;

            // Otherwise
            if (NavigationStack != null)
                return NavigationStack[StackCount() - 1];

            return null;
        }

        /// <summary>
        /// Goes back one page in the navigation stack
        /// </summary>
        public static void GoBack(bool animated = true)
        {
            if (CanGoBack)
            {
                // Modal pages are popped first, so back always leaves the top modal before
                // touching the navigation stack.
                if (App.Navigation?.ModalStack?.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Navigation.PopModalAsync(animated);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Navigation.PopAsync(animated);
                    });
                }
            }
        }

        public static TilePage GetTilePageForAPI(MimetraAPI api)
        {
            if (api != null)
            {
                // Throws if NavigationStack is null; only pages on the navigation stack are
                // searched, not modal pages.
                foreach (Page page in NavigationStack)
                    if ((page is TilePage)
                        && api.BoundWebView != null
                        && api.BoundWebView == (page as TilePage).WebView)
                        return (page as TilePage);
            }

            return null;
        }

        public static bool IsTopPage(Page page)
        {
            return (page == CurrentDisplayedPage());
        }

        public static bool IsTopPage(MimetraAPI api)
        {
            // If no page matches, this compares null with the displayed page and is true only when
            // nothing is displayed.
            return (GetTilePageForAPI(api) == CurrentDisplayedPage());
        }

        /// <summary>
        /// Shortcuts and redirects to app navigate when navigating to a new tile, as a tile isn't a normal navigation page an extra step must be done to ensure it
        /// gets treated the same as a normal page, without this, the menu won't update and we can't log when a user has navigated to.. 
        /// </summary>
        /// <param name="newPage">New page.</param>
        public static void TrackNavigation(Page newPage)
        {
            // Nothing is recorded before the root page exists, such as during the splash screen.
            if (App.RootPage != null)
            {
                if (newPage is TilePage)
                {
                    AnalyticsService.TrackEvent(EventCategory.TileNavigation, ((TilePage)newPage).DisplayedTile);
                }
                else
                {
                    AnalyticsService.TrackEvent(EventCategory.UnknownNavigation, newPage);
                }
            }
        }

        /// <summary>
        /// Navigates to another NavigationPage available
        /// </summary>
        /// <param name="newPage">New page to go to.</param>
        public static void NavTo(Page newPage, bool overwrite = false, bool animate = true)
        {
            if (newPage != null)
            {
                // Just because you have a list in the menu doesn't mean we want to show it here if it's disabled.
                if ((newPage is NotesListPage && !AppSettings.NotesEnabled)
                    || (newPage is DownloadListPage && !AppSettings.DownloadsEnabled))
                {
                    DisplayAlert("Disabled", "Sorry but this feature is currently disabled in " + AppSettings.AppName + ".", "OK");
                    return;
                }

                // Opens the page in the same place no matter what.
                else if (overwrite)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        int modalCount = App.Navigation?.ModalStack?.Count ?? 0;

                        // A modal page is showing, so close it and open the new one modally in its place
                        if (modalCount > 0)
                        {
                            await App.Navigation.PopModalAsync(false);
                            NavToModal(newPage);
                        }
                        else
                        {
                            await App.Navigation.PushAsync(newPage, false);
                            // StackCount adds modal pages, so the index StackCount() - 2 only
                            // points at the page below the new one because this branch runs when
                            // the modal stack is empty; with 3 stacked pages after the push, index
                            // 1 is removed.
                            App.Navigation.RemovePage(NavigationStack[StackCount() - 2]);
                        }
                    });
                }

                // If this is the same page type as the one that is currently loaded, but is not the page itself
                // we just do nothing, less of an annoying experience.
                else if (CurrentDisplayedPage().GetType() == newPage.GetType())
                    return;

                // When opening a list from a list, just replace the current item with the next.
                else if (CurrentDisplayedPage() is ListPage)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.Navigation.PushAsync(newPage, animate);
                        // Unlike the overwrite branches, the modal stack is not checked here, so
                        // StackCount() - 2 matches the navigation stack only while no modal is
                        // open.
                        App.Navigation.RemovePage(NavigationStack[StackCount() - 2]);
                    });
                }

                // Default behavior, just push it on the page
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A modal page is showing, so keep the new page on the modal stack
                        if ((App.Navigation?.ModalStack?.Count ?? 0) > 0)
                            NavToModal(newPage);
                        else
                            await App.Navigation.PushAsync(newPage, animate);
                    });
                }
            }
        }

        // Shortcut Navigation functions
        public static void NavToModal(object tileID)
        {
            // An unknown ID throws instead of navigating silently.
            Tile tile = App.model.Tiles.GetObjectByID(tileID);

            if (tile != null)
            {
                NavToModal(TilePage.Create(tile));
            }
            else
                throw new ArgumentException("ERROR: No tile with ID = " + tileID);
        }

        // Shortcut Navigation functions
        public static void NavToModal(Page newPage, bool animate = true, bool hasBackButton = true)
        {
            // Tile pages that open no page, such as instructions, come as null.
            if (newPage == null)
                return;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Wrap it in a nav page if it doesn't have one
                if (hasBackButton)
                {
                    // The NavigationPage wrapper supplies the bar and back button that a bare
                    // modal page would not have.
                    var nav = new NavigationPage(newPage);
                    App.Navigation.PushModalAsync(nav, animate);

                    // Need to do this after pushing it so it initializes to null
                    NavigationPage.SetHasNavigationBar(newPage, true);
                    NavigationPage.SetHasBackButton(newPage, true);
                }
                else
                {
                    // Pushed bare, so the page gets no navigation bar or back button from here.
                    App.Navigation.PushModalAsync(newPage, animate);
                }
            });
        }

        /// <summary>
        /// NavToModal the specified newUrl.
        /// This function has been made to handle a double-tapped link onpage. no arguments necessary
        /// </summary>
        /// <param name="newUrl">New Url.</param>
        public static void NavToModal(string newUrl)
        {
            Tile newTile = new Tile();
            // Starts from the displayed tile's settings; when no tile page is showing the value
            // passed is null.
            newTile.MergeUpdate(NavHelper.CurrentDisplayedTile());

            newTile.tileAction = "APPBROWSER";
            newTile.linkedUrl = newUrl;
            // Forces a negative ID so this copy can never collide with a real tile and so
            // NavTo(Tile) allows switching to it even from the same tile; an ID of 0 stays 0.
            newTile.tileID = 0 - Math.Abs(newTile.tileID);
            newTile.enableFavouriteTool = false;
            newTile.enableNavBar = true;

            NavToModal(TilePage.Create(newTile));
        }

        // Shortcut Navigation functions
        public static void NavTo(object tileID, bool overwrite = false, bool animate = true)
        {
            Tile tile = App.model.Tiles.GetObjectByID(tileID);

            if (tile != null)
            {
                NavTo(newTile: tile, overwrite: overwrite, animate: animate);
            }
            else
                throw new ArgumentException("ERROR: No tile with ID = " + tileID);
        }

        /// <summary>
        /// NavTo the specified newUrl.
        /// This function has been made to handle a double-tapped link onpage. no arguments necessary
        /// </summary>
        /// <param name="newUrl">New Url.</param>
        public static void NavTo(string newUrl)
        {
            Tile newTile = new Tile();
            newTile.MergeUpdate(NavHelper.CurrentDisplayedTile());

            newTile.tileAction = "APPBROWSER";
            newTile.linkedUrl = newUrl;
            // Forces a negative ID so the browser tile is distinct from the tile it was copied
            // from; the same-tile check in NavTo(Tile) skips tiles whose current ID is negative.
            newTile.tileID = 0 - Math.Abs(newTile.tileID);
            newTile.enableFavouriteTool = false;
            newTile.enableNavBar = true;

            NavTo(newTile: newTile, overwrite: false, animate: false);
        }

        /// <summary>
        /// Navigate to the tile that has the specified ID.
        /// </summary>
        /// <param name="newTile">New tile.</param>
        public static void NavTo(Tile newTile, bool overwrite = false, bool animate = true)
        {
            // In this case, we cannot switch from a tile to the same tile,
            // unless the current one is a negatively id'ed browser window
            if (!(CurrentDisplayedTile()?.tileID < 0)
               && CurrentDisplayedTile()?.tileID == newTile.ID)
                return;

            TilePage page = TilePage.Create(newTile);

            if (page != null)
            {
                if (overwrite)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        int modalCount = App.Navigation?.ModalStack?.Count ?? 0;

                        // A modal page is showing, so close it and open the new one modally in its place
                        if (modalCount > 0)
                        {
                            await App.Navigation.PopModalAsync(false);
                            NavToModal(page);
                        }
                        else
                        {
                            // This allows animations to stay the same, but when we replace the tile the nav will never look messy
                            await App.Navigation.PushAsync(page, false);
                            // Same index rule as above: valid only because no modal is open here,
                            // so StackCount equals the navigation stack count and index Count - 2
                            // is the page just replaced.
                            App.Navigation.RemovePage(NavigationStack[StackCount() - 2]);
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A modal page is showing, so keep the new page on the modal stack
                        if ((App.Navigation?.ModalStack?.Count ?? 0) > 0)
                            NavToModal(page);
                        else
                            await App.Navigation.PushAsync(page, animate);
                    });
                }
            }
        }

        /// <summary>
        /// Refreshs the tiles currently in the list.
        /// </summary>
        public static async Task RefreshNavStack(bool modelUpdate = true)
        {
            // In case this lags behind, it's the freshest reference possible 
            if (modelUpdate)
            {
                try
                {
                    // Sync runs before the model update; a failure in either is logged and the
                    // refresh still runs with the current data.
                    await Authentication.Sync();
                    await AppModel.UpdateModel();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "NavHelper -> RefreshNavStack(" + modelUpdate + "): Failed Syncing with the server...");
                }
            }

            List<Task> refreshTasks = new List<Task>();

            // We don't change the navigation stack, just the stuff inside of it, the grid items
            foreach (TilePage page in NavigationStack.OfType<TilePage>())
            {
                // Refreshes start together and are awaited below, so the root page refresh runs
                // while they are still in progress.
                refreshTasks.Add(page.Refresh());
            }

            // Refresh the home page, most other crap was done
            App.RootPage.Refresh(null, null);

            // Wait for the tiles to refresh themselves
            await Task.WhenAll(refreshTasks.ToArray());

            AnalyticsService.TrackEvent(EventCategory.Refresh);
        }

        /// <summary>
        /// Refreshes the home page.
        /// </summary>
        public static async Task RefreshHome(bool modelUpdate = true)
        {
            // In case this lags behind, it's the freshest reference possible 
            if (modelUpdate)
            {
                try
                {
                    await Authentication.Sync();
                    await AppModel.UpdateModel();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "NavHelper -> RefreshNavStack(" + modelUpdate + "): Failed Syncing with the server...");
                }
            }

            // Only refreshes when the root is a tile page; the event is tracked in either case.
            if (NavigationStack[0] is TilePage)
            {
                // Because the stack doesn't change, just its contents
                // don't do this for the root
                await ((TilePage)NavigationStack[0]).Refresh();
                App.RootPage.Refresh(null, null);
            }
            AnalyticsService.TrackEvent(EventCategory.Refresh);
        }

        /// <summary>
        /// Counts the pages on the navigation and modal stacks.
        /// </summary>
        public static int StackCount()
        {
            // Sums both stacks, so with one navigation page and one modal this returns 2 and
            // CanGoBack is true even though the navigation stack alone has nothing to pop.
            return (App.Navigation?.NavigationStack?.Count ?? 0) + (App.Navigation?.ModalStack?.Count ?? 0);
        }

        public static async Task ToggleSideMenu()
        {
            await App.RootPage.ToggleSideMenu();
        }

        public static async Task ShowSideMenu()
        {
            await App.RootPage.SetSideMenuVisibility(true);
        }

        public static async Task HideSideMenu()
        {
            await App.RootPage.SetSideMenuVisibility(false);
        }

        /// <summary>
        /// Toggles the nav bar on the current page
        /// </summary>
        public static void ToggleNavBar()
        {
            Page currentPage = CurrentDisplayedPage();
            // The status is read from the attached property even for tile pages, which are then
            // set through ShowNavBar, so both must stay in step for toggling to flip correctly.
            bool currentStatus = NavigationPage.GetHasNavigationBar(currentPage);

            if (currentPage is TilePage)
            {
                (currentPage as TilePage).ShowNavBar = !currentStatus;
            }
            else
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationPage.SetHasNavigationBar(currentPage, !currentStatus);
                });
        }

        /// <summary>
        /// Displays the nav bar
        /// </summary>
        public static void ShowNavBar()
        {
            // Show and hide only toggle when the attached property disagrees, so calling either
            // twice has no further effect.
            if (NavigationPage.GetHasNavigationBar(CurrentDisplayedPage()) == false)
                ToggleNavBar();
        }

        public static void HideNavBar()
        {
            if (NavigationPage.GetHasNavigationBar(CurrentDisplayedPage()) == true)
                ToggleNavBar();
        }
    }
}
