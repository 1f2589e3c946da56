/*
 * Builds the sign-in page. Create takes a tile, or, when none is given, uses the tile of the side
 * menu item whose enumText is SIGN_IN. A tile with a positive ID either runs its app instruction
 * and yields null, or is wrapped as a TilePage whose content this page shows. Without such a tile
 * the page shows a HybridWebView loaded from LoginView's generated string.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace GalreBex
{
    public class WebLoginPage : ContentPage
    {
        public static Task<ContentPage> Create(SideMenu menuItem)
        {
            // A null menu item passes a null tile, which falls back to the SIGN_IN lookup.
            return Create(menuItem?.Tile);
        }

        public static async Task<ContentPage> Create(Tile loginTile = null)
        {
            if (loginTile == null)
            {
                SideMenu sideMenu = App.model.SideMenuItems.GetAllObjects().FirstOrDefault(sm => sm.enumText == "SIGN_IN");
                loginTile = sideMenu?.Tile;
            }

            if (loginTile != null && loginTile.tileID > 0)
            {
                if (loginTile.tileAction == "APPINSTRUCTION")
                {
                    await ApplicationAPI.ExecuteAppInstruction(loginTile);
                    // Callers must handle null: no page is built for an app-instruction tile.
                    return null;
                }

                return new WebLoginPage(TilePage.Create(loginTile));
            }

            return new WebLoginPage();
        }

        private WebLoginPage(TilePage tilePage = null)
        {
            // The title is empty when there is no tile page or its tile hides the title from the
            // navbar.
            Title = tilePage == null || tilePage.DisplayedTile.hideTitleFromNavbar ? "" : tilePage.DisplayedTile.DisplayTitle;
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasNavigationBar(this, true);

            if (tilePage == null)
            {
                Content = new HybridWebView
                {
                    Bounces = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    Uri = new GalreBex.ViewModels.CSHTML.LoginView().GenerateString()
                };
            }
            else
            {
                // The tile page's content is shown inside this page, from when the tile page
                // sets it after loading.
                Content = tilePage.Content;
                ((BindableObject)tilePage).PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Content))
                        Content = tilePage.Content;
                };
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavHelper.TrackNavigation(this);
        }
    }
}
