/*
 * Builds the side menu as a table. A logo cell comes first, then one cell for each side-menu item
 * from App.model in ascending sortOrder, kept only when its feature flag or entitlement allows it.
 * ResetMenu rebuilds the whole table and replaces Content, so it can be called again after the
 * model or the sign-in state changes.
 */
using Xamarin.Forms;
using System.Linq;

namespace GalreBex
{
    public class MenuTableView : TableView { }

    public class MenuPage : ContentPage
    {
        TableSection MenuCells;

        public MenuPage()
        {
            IconImageSource = AppSettings.AssetPath + "menu.png";
            Title = "Menu";

            ResetMenu();
        }

        public void ResetMenu()
        {
            BackgroundColor = App.model.Colors.MenuBackground;

            // The logo cell is created first, so item cells are appended below it.
            MenuCells = new TableSection
            {
                new LogoCell()
            };

            foreach (var item in App.model.SideMenuItems.GetAllObjects().OrderBy(s => s.sortOrder))
            {
                bool shouldShow = false;
                switch (item.enumText)
                {
                    case "NOTES":
                        shouldShow = AppSettings.NotesEnabled;
                        break;
                    case "DOWNLOADS":
                        shouldShow = AppSettings.DownloadsEnabled;
                        break;
                    case "PURCHASES":
                        // Purchases are shown only to a signed-in user; when signed out, the
                        // purchase flag is not consulted.
                        shouldShow = Authentication.Authenticated ? AppSettings.PurchaseEnabled : false;
                        break;
                    case "PREFLIGHT_LOGIN":
                        shouldShow = AppSettings.PreFlightModeEnabled;
                        break;
                    case "NAVTO":
                        // A NAVTO item with no tile is hidden.
                        shouldShow = item.Tile != null ? item.Tile.IsEntitledForVisibility : false;
                        break;
                    // Any enumText not listed above is shown without a check.
                    default:
                        shouldShow = true;
                        break;
                }

                if (shouldShow)
                {
                    MenuCells.Add(new MenuCell(item));
                }
            }

            var tableRoot = new TableRoot { MenuCells };

            var menu = new MenuTableView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Intent = TableIntent.Data,
                HasUnevenRows = true,
                BackgroundColor = App.model.Colors.MenuBackground
        };

            menu.Root.Add(tableRoot);

            Content = menu;
        }
    }
}
