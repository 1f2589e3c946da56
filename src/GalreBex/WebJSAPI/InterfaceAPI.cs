/*
 * Gives JavaScript callers control over the native shell, mostly by forwarding to NavHelper: side
 * menu, pull-to-refresh, page refreshes, a dark-mode query, alerts and prompts. HandleRequest
 * dequeues one member name and dispatches on it. The name "navBar" hands the rest of the queue to
 * the NavBarAPI built in the constructor, so nested paths resolve one level at a time. Actions
 * with no return value leave the result null.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace GalreBex.WebJSAPI
{
    public class InterfaceAPI : IJSInvokeable
    {
        public readonly NavBarAPI NavBar;

        /// <summary>
        /// Read from the app model on each access; the value is not cached.
        /// </summary>
        public bool IsDarkMode => App.model.Colors.InDarkMode;

        public InterfaceAPI()
        {
            NavBar = new NavBarAPI();
        }

        public async Task ToggleSideMenu()
        {
            // Toggles the side menu
            await NavHelper.ToggleSideMenu();
        }

        public async Task ShowSideMenu()
        {
            // Shows the side menu
            await NavHelper.ShowSideMenu();
        }

        public async Task HideSideMenu()
        {
            // Hides the side menu
            await NavHelper.HideSideMenu();
        }

        /// <summary>
        /// Only a TilePage has a refresh toggle. If the displayed page is any other kind, this
        /// method and DisablePullToRefresh do nothing.
        /// </summary>
        public void EnablePullToRefresh()
        {
            // Enables pull to refresh
            if (NavHelper.CurrentDisplayedPage() is TilePage tilePage)
            {
                tilePage.RefreshEnabled = true;
            }
        }

        public void DisablePullToRefresh()
        {
            // Disables pull to refresh
            if (NavHelper.CurrentDisplayedPage() is TilePage tilePage)
            {
                tilePage.RefreshEnabled = false;
            }
        }

        public async Task Refresh()
        {
            // Refreshes the parsed HTML of every page (reloads attributes)
            await NavHelper.RefreshNavStack(false);
        }

        public async Task RefreshHome(bool doSync)
        {
            // Refreshes home in navstack, if one was available
            await NavHelper.RefreshHome(doSync);
        }

        /// <summary>
        /// A null page falls back to the page currently on screen. A TilePage reparses its content
        /// through Refresh, while any other page is only laid out again with ForceLayout.
        /// </summary>
        public async Task RefreshPage(Page page)
        {
            // Refreshes the parsed HTML of this page (reloads attributes)
            page = page ?? NavHelper.CurrentDisplayedPage();

            switch (page)
            {
                case TilePage t:
                    await t.Refresh();
                    break;
                default:
                    page.ForceLayout();
                    break;
            }
        }

        /// <summary>
        /// Pages are compared by reference and refreshed one at a time, each awaited before the
        /// next. A null pageToAvoid skips nothing.
        /// </summary>
        public async Task RefreshOtherPages(Page pageToAvoid)
        {
            // Refreshes the parsed HTML of all pages except for the page specified (reloads attributes)
            foreach (var page in NavHelper.NavigationStack)
            {
                if (page != pageToAvoid)
                {
                    await RefreshPage(page);
                }
            }
        }

        public void DisplayAlert(string title, string message, string buttonText)
        {
            // Shows a native alert popup
            NavHelper.DisplayAlert(title, message, buttonText);
        }

        public async Task<bool> DisplayPrompt(string title, string message, string buttonTextTrue, string buttonTextFalse)
        {
            // Shows a native blocking prompt, returns true if user selects truthiness, false if user selects falsiness.
            return await NavHelper.DisplayBlockingAlert(title, message, buttonTextTrue, buttonTextFalse);
        }

        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            // Stores final result
            JSResult result = null;

            // Gets invoked function to parse match
            invocationList.TryDequeue(out var invoked);

            switch (invoked)
            {
                case "navBar":
                    result = await NavBar.HandleRequest(invocationList, args, caller);
                    break;
                case "refresh":
                    await Refresh();
                    break;
                case "refreshHome":
                    // Only the exact lowercase string "true" enables syncing; "True", "1" or a
                    // missing value all pass false.
                    await RefreshHome(args["doSync"] == "true");
                    break;
                case "refreshCurrentPage":
                    // The calling API's own TilePage is looked up first. If that lookup yields
                    // null, RefreshPage falls back to the displayed page.
                    await RefreshPage(NavHelper.GetTilePageForAPI(caller));
                    break;
                case "refreshOtherPages":
                    await RefreshOtherPages(NavHelper.GetTilePageForAPI(caller));
                    break;
                case "isInDarkMode":
                    result = IsDarkMode.ToJSResult();
                    break;
                case "toggleSideMenu":
                    await ToggleSideMenu();
                    break;
                case "showSideMenu":
                    await ShowSideMenu();
                    break;
                case "hideSideMenu":
                    await HideSideMenu();
                    break;
                // The deprecated names still perform the action and then throw to point the caller
                // to the replacement path. The throw does not undo the effect.
                case "toggleNavBar":
                    NavBar.Toggle();
                    throw new JSDeprecatedException("Mimetra.interface.navBar.Toggle()");
                case "showNavBar":
                    NavBar.Show();
                    throw new JSDeprecatedException("Mimetra.interface.navBar.Show()");
                case "hideNavBar":
                    NavBar.Hide();
                    throw new JSDeprecatedException("Mimetra.interface.navBar.Hide()");
                case "disablePullToRefresh":
                    DisablePullToRefresh();
                    break;
                case "enablePullToRefresh":
                    EnablePullToRefresh();
                    break;
                case "displayAlert":
                    DisplayAlert(args["title"], args["message"], args["buttonText"]);
                    break;
                case "displayPrompt":
                    // True when the user chooses the buttonTextTrue button, false for the other
                    // button.
                    result = (await DisplayPrompt(args["title"], args["message"], args["buttonTextTrue"], args["buttonTextFalse"])).ToJSResult();
                    break;
                default:
                    throw new MissingMemberException("InterfaceAPI does not contain member: " + invoked);
            }
            return result;
        }
    }
}
