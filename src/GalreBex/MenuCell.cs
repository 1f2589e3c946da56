/*
 * Builds a tappable side-menu row from one SideMenu entry and, on tap, runs the action chosen by
 * matching the entry's enumText string. The constructor lays out the icon and the label side by
 * side. OnTapped awaits hiding the menu and then awaits Run. Any exception from either is logged
 * and shown as an alert, because nothing can await an async void handler. A new kind of entry
 * needs its own case in Run; without one, a tap only logs an error.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    /// <summary>
    /// One side-menu entry: its icon and text, and on tap the action its enumText names. The menu
    /// closes before the action runs.
    /// </summary>
    public class MenuCell : ViewCell
    {
        /// <summary>
        /// The entry this cell was built from; Run reads its enumText, Tile and displayText again
        /// on every tap.
        /// </summary>
        public SideMenu Item { get; }

        public MenuCell(SideMenu item)
        {
            Item = item;
            // The icon prefers the entry's resource file path; only when IconResource or its
            // FilePath is null is AppSettings.AssetPath joined with iconName.
            var icon = new Image
            {
                Source = item.IconResource?.FilePath ?? AppSettings.AssetPath + item.iconName,
                HeightRequest = 24,
                WidthRequest = 24
            };
            var text = new Label
            {
                Text = item.displayText,
                TextColor = App.model.Colors.MenuText,
                FontFamily = AppSettings.defaultFont,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center
            };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(17, 12),
                Spacing = 15,
                Children = { icon, text }
            };
        }

        /// <summary>
        /// Being async void, this method cannot be awaited by its caller, so the try/catch below is
        /// the only handler for failures in closing the menu or navigating.
        /// </summary>
        protected override async void OnTapped()
        {
            // Raises the cell's Tapped event before any of the menu work starts.
            base.OnTapped();
            try
            {
                // The menu is fully hidden before Run starts, so the navigation happens with the
                // menu closed.
                await NavHelper.HideSideMenu();
                await Run();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"MenuCell: the menu entry {Item.enumText} failed.");
                NavHelper.DisplayAlert("Sorry", "This menu entry could not be opened.", "OK");
            }
        }

        private async Task Run()
        {
            // Matching is exact and case-sensitive; "home" would not match "HOME", and it would
            // fall to the default branch, which logs but shows no alert.
            switch (Item.enumText)
            {
                case "HOME":
                    await NavHelper.NavigateHome();
                    break;
                case "NAVTO":
                    // NAVTO opens the entry's own Tile rather than a fixed page.
                    NavHelper.NavTo(Item.Tile);
                    break;
                case "SEARCH":
                    NavHelper.NavTo(new SearchListPage());
                    break;
                case "NEWEST":
                    NavHelper.NavTo(new NewestListPage());
                    break;
                case "RECENT":
                    NavHelper.NavTo(new RecentListPage());
                    break;
                case "NOTES":
                    NavHelper.NavTo(new NotesListPage());
                    break;
                case "DOWNLOADS":
                    NavHelper.NavTo(new DownloadListPage());
                    break;
                case "SETTINGS":
                    NavHelper.NavTo(new SettingsPage());
                    break;
                case "ACCOUNT":
                    NavHelper.NavTo(new AccountPage());
                    break;
                case "PURCHASES":
                    NavHelper.NavTo(new PurchasesListPage(Item.displayText));
                    break;
                case "SIGN_IN":
                    // An instruction tile gives no page, which NavToModal ignores.
                    NavHelper.NavToModal(await WebLoginPage.Create(Item));
                    break;
                case "SIGN_OUT":
                    await ApplicationAPI.Account.SignOut();
                    break;
                case "PREFLIGHT_LOGIN":
                    // This entry works as a toggle: inside a preview it restores the base app, and
                    // otherwise it asks for an app to preview.
                    if (App.InPreflight)
                    {
                        await App.RestoreBaseApp();
                    }
                    else
                    {
                        // The prompt is shown through the main thread. A cancelled prompt returns
                        // null, and a blank answer is treated the same way, so neither loads
                        // anything.
                        string server = await Device.GetResultFromMainThread(() => NavHelper.CurrentDisplayedPage().DisplayPromptAsync("Preview App", "Enter the name of the app to preview."));
                        if (!string.IsNullOrWhiteSpace(server))
                        {
                            try
                            {
                                // The name is trimmed, so " demo " is loaded as "demo".
                                await App.LoadNewApp(server.Trim());
                            }
                            catch
                            {
                                // The base app was put aside for the preview; it comes back
                                // before the alert.
                                await App.RestoreBaseApp();
                                // Rethrown after the restore so that OnTapped still logs the
                                // failure and shows the alert.
                                throw;
                            }
                        }
                    }
                    break;
                default:
                    Logger.Error($"MenuCell: no action for the menu entry {Item.enumText}.");
                    break;
            }
        }
    }
}
